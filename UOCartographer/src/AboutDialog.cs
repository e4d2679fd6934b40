using System;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// The program's name and assembly version, opened from the About menu item.
/// </summary>
internal sealed class AboutDialog : Form
{
    private System.ComponentModel.IContainer components;
    private Label nameLabel;
    private Button ok;

    internal AboutDialog()
    {
        InitializeComponent();
        nameLabel.Text = Application.ProductName + " " + Assembly.GetExecutingAssembly().GetName().Version;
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
        this.nameLabel = new Label();
        this.ok = new Button();
        this.SuspendLayout();
        this.nameLabel.AutoSize = true;
        this.nameLabel.Location = new System.Drawing.Point(12, 15);
        this.nameLabel.Name = "nameLabel";
        this.nameLabel.Size = new System.Drawing.Size(35, 13);
        this.nameLabel.TabIndex = 1;
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(159, 42);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 0;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.AcceptButton = this.ok;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(246, 77);
        this.Controls.Add(this.nameLabel);
        this.Controls.Add(this.ok);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AboutDialog";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "About";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
