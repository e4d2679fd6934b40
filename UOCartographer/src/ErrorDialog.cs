using System;
using System.Windows.Forms;

/// <summary>
/// Shows the crash report that Program.CrashHandler passes; closing it returns from ShowDialog.
/// </summary>
internal sealed class ErrorDialog : Form
{
    private System.ComponentModel.IContainer components;
    private TextBox report;
    private Button close;

    internal ErrorDialog()
    {
        InitializeComponent();
    }

    internal void SetReport(string text)
    {
        report.Text = text;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.report = new TextBox();
        this.close = new Button();
        this.SuspendLayout();
        this.report.Location = new System.Drawing.Point(12, 12);
        this.report.Multiline = true;
        this.report.Name = "report";
        this.report.ReadOnly = true;
        this.report.ScrollBars = ScrollBars.Both;
        this.report.Size = new System.Drawing.Size(460, 200);
        this.report.TabIndex = 1;
        this.report.WordWrap = false;
        this.close.DialogResult = DialogResult.OK;
        this.close.Location = new System.Drawing.Point(397, 224);
        this.close.Name = "Close";
        this.close.Size = new System.Drawing.Size(75, 23);
        this.close.TabIndex = 0;
        this.close.Text = "Close";
        this.close.UseVisualStyleBackColor = true;
        this.AcceptButton = this.close;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(484, 259);
        this.Controls.Add(this.report);
        this.Controls.Add(this.close);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ErrorDialog";
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Unexpected error";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
