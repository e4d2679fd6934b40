using System;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// Asks for a target as X and Y, or as degrees.minutes latitude and longitude; accepted tells
/// whether gotoX and gotoY hold it.
/// </summary>
internal sealed class GoToDialog : Form
{
    internal static int gotoX;
    internal static int gotoY;
    internal static int gotoF;
    internal static bool accepted;
    private System.ComponentModel.IContainer components;
    private RadioButton tileMode;
    private RadioButton degreeMode;
    private Label xLabel;
    private TextBox xTxt;
    private Label yLabel;
    private TextBox yTxt;
    private Label latLabel;
    private TextBox latTxt;
    private ComboBox latDir;
    private Label lonLabel;
    private TextBox lonTxt;
    private ComboBox lonDir;
    private Button ok;
    private Button cancel;

    internal GoToDialog()
    {
        InitializeComponent();
        accepted = false;
        xTxt.Text = gotoX.ToString();
        yTxt.Text = gotoY.ToString();
        latDir.Items.Add(StringDecryptor.DecodeString(-1095771707));
        latDir.Items.Add(StringDecryptor.DecodeString(-1095771683));
        lonDir.Items.Add(StringDecryptor.DecodeString(-1095771675));
        lonDir.Items.Add(StringDecryptor.DecodeString(-1095771651));
        latDir.SelectedIndex = 0;
        lonDir.SelectedIndex = 0;
    }

    private void okClick(object sender, EventArgs e)
    {
        if (tileMode.Checked)
        {
            gotoX = Convert.ToInt32(xTxt.Text);
            gotoY = Convert.ToInt32(yTxt.Text);
        }
        else
        {
            double lat = Convert.ToDouble(latTxt.Text, CultureInfo.InvariantCulture);
            double lon = Convert.ToDouble(lonTxt.Text, CultureInfo.InvariantCulture);
            gotoX = MainForm.ToTileX(lat, lon, (string)latDir.SelectedItem, (string)lonDir.SelectedItem);
            gotoY = MainForm.ToTileY(lat, lon, (string)latDir.SelectedItem, (string)lonDir.SelectedItem);
        }
        accepted = true;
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
        this.tileMode = new RadioButton();
        this.degreeMode = new RadioButton();
        this.xLabel = new Label();
        this.xTxt = new TextBox();
        this.yLabel = new Label();
        this.yTxt = new TextBox();
        this.latLabel = new Label();
        this.latTxt = new TextBox();
        this.latDir = new ComboBox();
        this.lonLabel = new Label();
        this.lonTxt = new TextBox();
        this.lonDir = new ComboBox();
        this.ok = new Button();
        this.cancel = new Button();
        this.SuspendLayout();
        this.tileMode.AutoSize = true;
        this.tileMode.Checked = true;
        this.tileMode.Location = new System.Drawing.Point(12, 12);
        this.tileMode.Name = "tileMode";
        this.tileMode.Size = new System.Drawing.Size(54, 17);
        this.tileMode.TabIndex = 0;
        this.tileMode.TabStop = true;
        this.tileMode.Text = "X / Y";
        this.tileMode.UseVisualStyleBackColor = true;
        this.xLabel.AutoSize = true;
        this.xLabel.Location = new System.Drawing.Point(30, 38);
        this.xLabel.Name = "xLabel";
        this.xLabel.Size = new System.Drawing.Size(17, 13);
        this.xLabel.TabIndex = 10;
        this.xLabel.Text = "X:";
        this.xTxt.Location = new System.Drawing.Point(100, 35);
        this.xTxt.Name = "xTxt";
        this.xTxt.Size = new System.Drawing.Size(70, 20);
        this.xTxt.TabIndex = 1;
        this.yLabel.AutoSize = true;
        this.yLabel.Location = new System.Drawing.Point(30, 64);
        this.yLabel.Name = "yLabel";
        this.yLabel.Size = new System.Drawing.Size(17, 13);
        this.yLabel.TabIndex = 11;
        this.yLabel.Text = "Y:";
        this.yTxt.Location = new System.Drawing.Point(100, 61);
        this.yTxt.Name = "yTxt";
        this.yTxt.Size = new System.Drawing.Size(70, 20);
        this.yTxt.TabIndex = 2;
        this.degreeMode.AutoSize = true;
        this.degreeMode.Location = new System.Drawing.Point(12, 92);
        this.degreeMode.Name = "degreeMode";
        this.degreeMode.Size = new System.Drawing.Size(131, 17);
        this.degreeMode.TabIndex = 3;
        this.degreeMode.Text = "Degrees.minutes";
        this.degreeMode.UseVisualStyleBackColor = true;
        this.latLabel.AutoSize = true;
        this.latLabel.Location = new System.Drawing.Point(30, 118);
        this.latLabel.Name = "latLabel";
        this.latLabel.Size = new System.Drawing.Size(48, 13);
        this.latLabel.TabIndex = 12;
        this.latLabel.Text = "Latitude:";
        this.latTxt.Location = new System.Drawing.Point(100, 115);
        this.latTxt.Name = "latTxt";
        this.latTxt.Size = new System.Drawing.Size(70, 20);
        this.latTxt.TabIndex = 4;
        this.latDir.DropDownStyle = ComboBoxStyle.DropDownList;
        this.latDir.Location = new System.Drawing.Point(176, 115);
        this.latDir.Name = "latDir";
        this.latDir.Size = new System.Drawing.Size(50, 21);
        this.latDir.TabIndex = 5;
        this.lonLabel.AutoSize = true;
        this.lonLabel.Location = new System.Drawing.Point(30, 144);
        this.lonLabel.Name = "lonLabel";
        this.lonLabel.Size = new System.Drawing.Size(57, 13);
        this.lonLabel.TabIndex = 13;
        this.lonLabel.Text = "Longitude:";
        this.lonTxt.Location = new System.Drawing.Point(100, 141);
        this.lonTxt.Name = "lonTxt";
        this.lonTxt.Size = new System.Drawing.Size(70, 20);
        this.lonTxt.TabIndex = 6;
        this.lonDir.DropDownStyle = ComboBoxStyle.DropDownList;
        this.lonDir.Location = new System.Drawing.Point(176, 141);
        this.lonDir.Name = "lonDir";
        this.lonDir.Size = new System.Drawing.Size(50, 21);
        this.lonDir.TabIndex = 7;
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(70, 176);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 8;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler(this.okClick);
        this.cancel.DialogResult = DialogResult.Cancel;
        this.cancel.Location = new System.Drawing.Point(151, 176);
        this.cancel.Name = "Cancel";
        this.cancel.Size = new System.Drawing.Size(75, 23);
        this.cancel.TabIndex = 9;
        this.cancel.Text = "Cancel";
        this.cancel.UseVisualStyleBackColor = true;
        this.AcceptButton = this.ok;
        this.CancelButton = this.cancel;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(238, 211);
        this.Controls.Add(this.tileMode);
        this.Controls.Add(this.xLabel);
        this.Controls.Add(this.xTxt);
        this.Controls.Add(this.yLabel);
        this.Controls.Add(this.yTxt);
        this.Controls.Add(this.degreeMode);
        this.Controls.Add(this.latLabel);
        this.Controls.Add(this.latTxt);
        this.Controls.Add(this.latDir);
        this.Controls.Add(this.lonLabel);
        this.Controls.Add(this.lonTxt);
        this.Controls.Add(this.lonDir);
        this.Controls.Add(this.ok);
        this.Controls.Add(this.cancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "GoToDialog";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Go to";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
