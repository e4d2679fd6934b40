using System;
using System.Windows.Forms;

/// <summary>
/// Shown modally on the splash thread while the viewer starts; CloseSplash closes it from the UI
/// thread, with the cross-thread check turned off by the caller.
/// </summary>
internal sealed class SplashForm : Form
{
    private static SplashForm current;
    private System.ComponentModel.IContainer components;
    private Label title;

    internal SplashForm()
    {
        InitializeComponent();
        title.Text = Application.ProductName;
        current = this;
    }

    internal static void CloseSplash()
    {
        if (current != null)
        {
            current.Close();
        }
        current = null;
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
        this.title = new Label();
        this.SuspendLayout();
        this.title.Dock = DockStyle.Fill;
        this.title.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
        this.title.Name = "title";
        this.title.TabIndex = 0;
        this.title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(300, 120);
        this.Controls.Add(this.title);
        this.FormBorderStyle = FormBorderStyle.None;
        this.Name = "SplashForm";
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.ResumeLayout(false);
    }
}
