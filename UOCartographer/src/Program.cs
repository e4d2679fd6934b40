using System;
using System.Windows.Forms;

static class Program {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main() {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // ThrowException lets UI-thread errors reach the AppDomain handler below instead of the
        // default Windows Forms dialog.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        AppDomain.CurrentDomain.UnhandledException += CrashHandler;
        // Installed before Run so the filter sees messages from the first loop iteration.
        Application.AddMessageFilter(new MessageLogger());
        Application.Run(new MainForm());
    }

    static void CrashHandler(object sender, UnhandledExceptionEventArgs e) {
        // Under a debugger the exception is left to the debugger.
        if (System.Diagnostics.Debugger.IsAttached)
            return;
        Exception ex = (Exception)e.ExceptionObject;
        ErrorDialog cd = new ErrorDialog();
        cd.SetReport(ex.ToString());
        cd.ShowDialog();
        // Exits after the dialog closes, since the domain cannot continue after an unhandled
        // exception.
        Environment.Exit(1);
    }
}
