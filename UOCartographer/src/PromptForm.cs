using System;
using System.Windows.Forms;

/// <summary>
/// Asks for the password when the server's salt differs from the stored one; ClientLink hashes
/// EnteredValue and clears it.
/// </summary>
internal sealed class PromptForm : Form
{
    internal static string EnteredValue = String.Empty;
    private System.ComponentModel.IContainer components;
    private Label passLabel;
    private TextBox passTxt;
    private Button ok;

    internal PromptForm()
    {
        InitializeComponent();
    }

    private void okClick(object sender, EventArgs e)
    {
        EnteredValue = passTxt.Text;
        passTxt.Text = String.Empty;
        Close();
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
        this.passLabel = new Label();
        this.passTxt = new TextBox();
        this.ok = new Button();
        this.SuspendLayout();
        this.passLabel.AutoSize = true;
        this.passLabel.Location = new System.Drawing.Point(12, 15);
        this.passLabel.Name = "passLabel";
        this.passLabel.Size = new System.Drawing.Size(56, 13);
        this.passLabel.TabIndex = 2;
        this.passLabel.Text = "Password:";
        this.passTxt.Location = new System.Drawing.Point(74, 12);
        this.passTxt.Name = "password";
        this.passTxt.PasswordChar = '*';
        this.passTxt.Size = new System.Drawing.Size(160, 20);
        this.passTxt.TabIndex = 0;
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(159, 42);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 1;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler(this.okClick);
        this.AcceptButton = this.ok;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(246, 77);
        this.Controls.Add(this.passLabel);
        this.Controls.Add(this.passTxt);
        this.Controls.Add(this.ok);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "PromptForm";
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Password";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
