/*
 * A modal settings dialog that copies MainForm.settings into its controls on Load and writes them
 * back only in okClick. OK first checks the port; if it does not parse, the dialog stays open. The
 * password box is filled with a fixed placeholder, so the salt and hash are recomputed only when
 * the user types something else. Changing the EC map set or map scale, or pressing Reset Config,
 * shows a restart notice and sets MainForm.cacheInvalid. Cancel writes nothing because its handler
 * is empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class OptionsForm : Form
{
    private System.ComponentModel.IContainer components;
    private Button ok;
    private Button cancel;
    private GroupBox configGroup;
    private TextBox classicPath;
    private TextBox savPath;
    private CheckBox useEC;
    private GroupBox lConfGroup;
    private Label serverLabel;
    private Label portLabel;
    private Button classicBtn;
    private Button sadBtn;
    private Label accountLabel;
    private Label pwdWarningLabel;
    private Label pwdLabel;
    private TextBox passTxt;
    private TextBox userTxt;
    private TextBox portTxt;
    private TextBox hostTxt;
    private Label buttonLabel;
    private CheckBox showServer;
    private GroupBox gameConf;
    private Label posRateLabel;
    private Label guiRateLabel;
    private CheckBox serverTilt;
    private CheckBox serverOnTopX;
    private NumericUpDown posRate;
    private NumericUpDown guiRate;
    private CheckBox serverOnTop;
    private FolderBrowserDialog folder;
    private Label mapScaleLabel;
    private Label sizeLabel;
    private Label scaleLabel;
    private TrackBar mapScaleBar;
    private CheckBox ecMaps;
    private ToolTip tt;
    private Button resetCfg;
    private CheckBox showServerLines;

    /// <summary>
    /// Tooltips are attached after InitializeComponent because that is where tt and the controls
    /// are created.
    /// </summary>
    internal OptionsForm()
    {
        InitializeComponent();
        tt.SetToolTip(useEC, Strings.GetString("uo_data_encoding_help"));
        tt.SetToolTip(savPath, Strings.GetString("uo_data_help"));
        tt.SetToolTip(classicPath, Strings.GetString("uo_classic_data_help"));

        tt.SetToolTip(ecMaps, Strings.GetString("hs_encoding_help"));

        tt.SetToolTip(hostTxt, Strings.GetString("service_address_help"));
        tt.SetToolTip(portTxt, Strings.GetString("service_port_help"));
        tt.SetToolTip(userTxt, Strings.GetString("service_user_help"));
        tt.SetToolTip(passTxt, Strings.GetString("service_password_help"));
        tt.SetToolTip(showServer, Strings.GetString("service_show_help"));
        tt.SetToolTip(guiRate, Strings.GetString("perf_gui_help"));
        tt.SetToolTip(posRate, Strings.GetString("perf_pos_help"));
        tt.SetToolTip(serverOnTopX, Strings.GetString("perf_ontop_hidden_help"));
        tt.SetToolTip(serverTilt, Strings.GetString("perf_tilt_help"));
        tt.SetToolTip(serverOnTop, Strings.GetString("perf_ontop_help"));
        tt.SetToolTip(mapScaleBar, Strings.GetString("server_scale_help"));
    }

    private void okClick(object sender, EventArgs e)
    {
        int port;
        if (!int.TryParse(portTxt.Text, out port))
        {
            // Resetting DialogResult to None overrides the OK button's own result, so the form
            // stays open and nothing is saved; "80a" stops here, "8080" goes on.
            DialogResult = DialogResult.None;
            portTxt.Focus();
            return;
        }
        var crypt = System.Security.Cryptography.SHA1.Create();
        // The buffer holds 16 salt bytes plus one byte per character of user and password; user
        // "bob" with password "pw" needs 21 bytes.
        byte[] localBuf = new byte[16 + userTxt.Text.Length + passTxt.Text.Length];
        int count;
        bool mustRestart = false;

        MainForm.settings.UseEC = useEC.Checked;
        MainForm.settings.SAInstallPath = savPath.Text;
        MainForm.settings.ClassicInstallPath = classicPath.Text;

        // Compared before the assignment below, since afterwards the two values would always
        // match.
        if (MainForm.settings.UseECMaps != ecMaps.Checked)
        {
            mustRestart = true;
        }
        MainForm.settings.UseECMaps = ecMaps.Checked;

        MainForm.settings.Address = hostTxt.Text;
        MainForm.settings.port = port;
        MainForm.settings.UserName = userTxt.Text;

        // Load puts this placeholder in the box, so if it is unchanged the stored Salt and
        // PasswordHash are kept.
        if (passTxt.Text != "NotYours")
        {
            // The salt depends on a fixed prefix, the port text and the user name, so changing any
            // of them changes it.
            string salted = "<salt>" + portTxt.Text + MainForm.settings.UserName;
            byte[] saltBuf = crypt.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salted));
            // Only the first 16 of SHA-1's 20 bytes are used, giving a 24-character Base64 salt.
            MainForm.settings.Salt = Convert.ToBase64String(saltBuf, 0, 16);
            salted = String.Empty;

            count = 0;
            for (int i = 0; i < 16; i++, count++)
            {
                localBuf[count] = saltBuf[i];
            }

            for (int i = 0; i < userTxt.Text.Length; i++, count++)
            {
                // The cast keeps only the low 8 bits of each UTF-16 character.
                localBuf[count] = (byte)userTxt.Text[i];
            }

            for (int i = 0; i < passTxt.Text.Length; i++, count++)
            {
                localBuf[count] = (byte)passTxt.Text[i];
            }
            passTxt.Text = String.Empty;

            // count equals localBuf's length here, because the three loops fill every slot.
            byte[] hashBuf = crypt.ComputeHash(localBuf, 0, count);
            MainForm.settings.PasswordHash = Convert.ToBase64String(hashBuf);
        }
        // Disposed whether or not the password branch ran.
        crypt.Dispose();

        MainForm.settings.ShowServer = showServer.Checked;
        MainForm.settings.GuiUpdateRate = (int)guiRate.Value;
        MainForm.settings.PosUpdateRate = (int)posRate.Value;
        MainForm.settings.Tilt = serverTilt.Checked;
        MainForm.settings.OnTop = serverOnTop.Checked;

        if (MainForm.settings.MapScale != mapScaleBar.Value)
        {
            mustRestart = true;
        }
        MainForm.settings.MapScale = mapScaleBar.Value;
        MainForm.settings.ShowServerLines = showServerLines.Checked;

        // One notice is shown even when both the map set and the scale changed.
        if (mustRestart)
        {
            MessageBox.Show(Strings.GetString("restart_required"), Strings.GetString("restart_required_title"));
            MainForm.cacheInvalid = true;
        }
    }

    /// <summary>
    /// Closing and DialogResult.Cancel come from the button's DialogResult property, not from this
    /// handler.
    /// </summary>
    private void cancelClick(object sender, EventArgs e)
    {
    }

    private void selectSa(object sender, EventArgs e)
    {
        // The browser starts at the saved path, not the text box's current text, and the box
        // changes only on OK.
        folder.SelectedPath = MainForm.settings.SAInstallPath;
        if (folder.ShowDialog() == DialogResult.OK)
        {
            savPath.Text = folder.SelectedPath;
        }
    }

    private void selectClassic(object sender, EventArgs e)
    {
        folder.SelectedPath = MainForm.settings.ClassicInstallPath;
        if (folder.ShowDialog() == DialogResult.OK)
        {
            classicPath.Text = folder.SelectedPath;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Besides layout, this wires the Load handler that copies settings into the controls. guiRate
    /// accepts 1 to 60, posRate 1 to 10 and mapScaleBar 0 to 3, so a stored value outside those
    /// bounds makes Load throw ArgumentOutOfRangeException.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
        this.cancel = new Button();
        this.ok = new Button();
        this.configGroup = new GroupBox();
        showServerLines = new CheckBox();
        ecMaps = new CheckBox();
        this.serverLabel = new Label();
        this.portLabel = new Label();
        this.classicBtn = new Button();
        this.sadBtn = new Button();
        this.classicPath = new TextBox();
        this.savPath = new TextBox();
        this.useEC = new CheckBox();
        this.lConfGroup = new GroupBox();
        showServer = new CheckBox();
        buttonLabel = new Label();
        this.accountLabel = new Label();
        this.pwdWarningLabel = new Label();
        this.pwdLabel = new Label();
        this.passTxt = new TextBox();
        this.userTxt = new TextBox();
        this.portTxt = new TextBox();
        this.hostTxt = new TextBox();
        this.gameConf = new GroupBox();
        this.mapScaleLabel = new Label();
        this.sizeLabel = new Label();
        this.scaleLabel = new Label();
        this.mapScaleBar = new TrackBar();
        this.serverOnTop = new CheckBox();
        this.posRateLabel = new Label();
        this.guiRateLabel = new Label();
        this.serverTilt = new CheckBox();
        this.serverOnTopX = new CheckBox();
        this.posRate = new NumericUpDown();
        this.guiRate = new NumericUpDown();
        this.folder = new FolderBrowserDialog();
        this.tt = new ToolTip(components);
        resetCfg = new Button();
        this.configGroup.SuspendLayout();
        this.lConfGroup.SuspendLayout();
        this.gameConf.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.mapScaleBar)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.posRate)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.guiRate)).BeginInit();
        this.SuspendLayout();
        this.cancel.DialogResult = DialogResult.Cancel;
        this.cancel.Location = new System.Drawing.Point(428, 353);
        this.cancel.Name = "Cancel";
        this.cancel.Size = new System.Drawing.Size(75, 23);
        this.cancel.TabIndex = 0;
        this.cancel.Text = "Cancel";
        this.cancel.UseVisualStyleBackColor = true;
        this.cancel.Click += new System.EventHandler(this.cancelClick);
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(347, 353);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 1;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler(this.okClick);
        this.configGroup.Controls.Add(this.showServerLines);
        this.configGroup.Controls.Add(this.ecMaps);
        this.configGroup.Controls.Add(this.serverLabel);
        this.configGroup.Controls.Add(this.portLabel);
        this.configGroup.Controls.Add(this.classicBtn);
        this.configGroup.Controls.Add(this.sadBtn);
        this.configGroup.Controls.Add(this.classicPath);
        this.configGroup.Controls.Add(this.savPath);
        this.configGroup.Controls.Add(this.useEC);
        this.configGroup.Location = new System.Drawing.Point(12, 12);
        this.configGroup.Name = "configGroup";
        this.configGroup.Size = new System.Drawing.Size(492, 132);
        this.configGroup.TabIndex = 2;
        this.configGroup.TabStop = false;
        this.configGroup.Text = "Configuration:";
        this.showServerLines.AutoSize = true;
        this.showServerLines.Enabled = false;
        this.showServerLines.Location = new System.Drawing.Point(364, 42);
        this.showServerLines.Name = "showServerLines";
        this.showServerLines.Size = new System.Drawing.Size(115, 17);
        this.showServerLines.TabIndex = 8;
        this.showServerLines.Text = "Show server lines:";
        this.showServerLines.UseVisualStyleBackColor = true;
        this.showServerLines.Visible = false;
        this.ecMaps.AutoSize = true;
        this.ecMaps.Location = new System.Drawing.Point(18, 42);
        this.ecMaps.Name = "ecMaps";
        this.ecMaps.Size = new System.Drawing.Size(91, 17);
        this.ecMaps.TabIndex = 7;
        this.ecMaps.Text = "EC map set:";
        this.ecMaps.UseVisualStyleBackColor = true;
        this.serverLabel.AutoSize = true;
        this.serverLabel.Location = new System.Drawing.Point(15, 101);
        this.serverLabel.Name = "serverLabel";
        this.serverLabel.Size = new System.Drawing.Size(49, 13);
        this.serverLabel.TabIndex = 6;
        this.serverLabel.Text = "Classic:";
        this.portLabel.AutoSize = true;
        this.portLabel.Location = new System.Drawing.Point(15, 77);
        this.portLabel.Name = "portLabel";
        this.portLabel.Size = new System.Drawing.Size(49, 13);
        this.portLabel.TabIndex = 5;
        this.portLabel.Text = "Address:";
        this.classicBtn.Location = new System.Drawing.Point(452, 96);
        this.classicBtn.Name = "classicBtn";
        this.classicBtn.Size = new System.Drawing.Size(27, 23);
        this.classicBtn.TabIndex = 4;
        this.classicBtn.Text = "...";
        this.classicBtn.UseVisualStyleBackColor = true;
        this.classicBtn.Click += new System.EventHandler(this.selectClassic);
        this.sadBtn.Location = new System.Drawing.Point(452, 70);
        this.sadBtn.Name = "sadBtn";
        this.sadBtn.Size = new System.Drawing.Size(27, 23);
        this.sadBtn.TabIndex = 3;
        this.sadBtn.Text = "...";
        this.sadBtn.UseVisualStyleBackColor = true;
        this.sadBtn.Click += new System.EventHandler(this.selectSa);
        this.classicPath.Location = new System.Drawing.Point(66, 96);
        this.classicPath.Name = "devPath";
        this.classicPath.Size = new System.Drawing.Size(380, 20);
        this.classicPath.TabIndex = 2;
        this.savPath.Location = new System.Drawing.Point(66, 70);
        this.savPath.Name = "dataPath";
        this.savPath.Size = new System.Drawing.Size(380, 20);
        this.savPath.TabIndex = 1;
        this.useEC.AutoSize = true;
        this.useEC.Location = new System.Drawing.Point(18, 19);
        this.useEC.Name = "useEC";
        this.useEC.Size = new System.Drawing.Size(419, 17);
        this.useEC.TabIndex = 0;
        this.useEC.Text = "UO data encoding:";
        this.useEC.UseVisualStyleBackColor = true;
        this.lConfGroup.Controls.Add(showServer);
        this.lConfGroup.Controls.Add(buttonLabel);
        this.lConfGroup.Controls.Add(this.accountLabel);
        this.lConfGroup.Controls.Add(this.pwdWarningLabel);
        this.lConfGroup.Controls.Add(this.pwdLabel);
        this.lConfGroup.Controls.Add(this.passTxt);
        this.lConfGroup.Controls.Add(this.userTxt);
        this.lConfGroup.Controls.Add(this.portTxt);
        this.lConfGroup.Controls.Add(this.hostTxt);
        this.lConfGroup.Location = new System.Drawing.Point(15, 150);
        this.lConfGroup.Name = "cacheConf";
        this.lConfGroup.Size = new System.Drawing.Size(489, 78);
        this.lConfGroup.TabIndex = 3;
        this.lConfGroup.TabStop = false;
        this.lConfGroup.Text = "Cache:";
        showServer.AutoSize = true;
        showServer.Location = new System.Drawing.Point(397, 19);
        showServer.Name = "button";
        showServer.Size = new System.Drawing.Size(86, 17);
        showServer.TabIndex = 8;
        showServer.Text = "Reset Cache";
        showServer.UseVisualStyleBackColor = true;
        buttonLabel.AutoSize = true;
        buttonLabel.Location = new System.Drawing.Point(217, 48);
        buttonLabel.Name = "buttonLabel";
        buttonLabel.Size = new System.Drawing.Size(56, 13);
        buttonLabel.TabIndex = 7;
        buttonLabel.Text = "Anim count:";
        this.accountLabel.AutoSize = true;
        this.accountLabel.Location = new System.Drawing.Point(3, 48);
        this.accountLabel.Name = "accountLabel";
        this.accountLabel.Size = new System.Drawing.Size(63, 13);
        this.accountLabel.TabIndex = 6;
        this.accountLabel.Text = "Loaded Art:";
        this.pwdWarningLabel.AutoSize = true;
        this.pwdWarningLabel.Location = new System.Drawing.Point(282, 22);
        this.pwdWarningLabel.Name = "devPwdWarnLabel";
        this.pwdWarningLabel.Size = new System.Drawing.Size(29, 13);
        this.pwdWarningLabel.TabIndex = 5;
        this.pwdWarningLabel.Text = "Gumps";
        this.pwdLabel.AutoSize = true;
        this.pwdLabel.Location = new System.Drawing.Point(18, 22);
        this.pwdLabel.Name = "devPwdLabel";
        this.pwdLabel.Size = new System.Drawing.Size(48, 13);
        this.pwdLabel.TabIndex = 4;
        this.pwdLabel.Text = "Physical:";
        this.passTxt.Location = new System.Drawing.Point(279, 45);
        this.passTxt.Name = "lConfPwd";
        this.passTxt.PasswordChar = '*';
        this.passTxt.Size = new System.Drawing.Size(100, 20);
        this.passTxt.TabIndex = 3;
        this.userTxt.Location = new System.Drawing.Point(72, 45);
        this.userTxt.MaxLength = 14;
        this.userTxt.Name = "lConfUser";
        this.userTxt.Size = new System.Drawing.Size(126, 20);
        this.userTxt.TabIndex = 2;
        this.portTxt.Location = new System.Drawing.Point(317, 19);
        this.portTxt.Name = "lConfPort";
        this.portTxt.Size = new System.Drawing.Size(62, 20);
        this.portTxt.TabIndex = 1;
        this.hostTxt.Location = new System.Drawing.Point(72, 19);
        this.hostTxt.Name = "lConfAddr";
        this.hostTxt.Size = new System.Drawing.Size(201, 20);
        this.hostTxt.TabIndex = 0;
        this.gameConf.Controls.Add(this.mapScaleLabel);
        this.gameConf.Controls.Add(this.sizeLabel);
        this.gameConf.Controls.Add(this.scaleLabel);
        this.gameConf.Controls.Add(this.mapScaleBar);
        this.gameConf.Controls.Add(this.serverOnTop);
        this.gameConf.Controls.Add(this.posRateLabel);
        this.gameConf.Controls.Add(this.guiRateLabel);
        this.gameConf.Controls.Add(this.serverTilt);
        this.gameConf.Controls.Add(this.serverOnTopX);
        this.gameConf.Controls.Add(this.posRate);
        this.gameConf.Controls.Add(this.guiRate);
        this.gameConf.Enabled = false;
        this.gameConf.Location = new System.Drawing.Point(15, 234);
        this.gameConf.Name = "gameConf";
        this.gameConf.Size = new System.Drawing.Size(489, 113);
        this.gameConf.TabIndex = 4;
        this.gameConf.TabStop = false;
        this.gameConf.Text = "Map Compression:";
        this.mapScaleLabel.AutoSize = true;
        this.mapScaleLabel.Location = new System.Drawing.Point(127, 74);
        this.mapScaleLabel.Name = "mapScaleLabel";
        this.mapScaleLabel.Size = new System.Drawing.Size(101, 13);
        this.mapScaleLabel.TabIndex = 10;
        this.mapScaleLabel.Text = "Best for large scans";
        this.sizeLabel.AutoSize = true;
        this.sizeLabel.Location = new System.Drawing.Point(385, 74);
        this.sizeLabel.Name = "sizeLabel";
        this.sizeLabel.Size = new System.Drawing.Size(97, 13);
        this.sizeLabel.TabIndex = 9;
        this.sizeLabel.Text = "Best for map sets";
        this.scaleLabel.AutoSize = true;
        this.scaleLabel.Location = new System.Drawing.Point(12, 74);
        this.scaleLabel.Name = "scaleLabel";
        this.scaleLabel.Size = new System.Drawing.Size(105, 13);
        this.scaleLabel.TabIndex = 8;
        this.scaleLabel.Text = "Map scale:";
        this.mapScaleBar.Enabled = false;
        this.mapScaleBar.LargeChange = 2;
        this.mapScaleBar.Location = new System.Drawing.Point(230, 64);
        this.mapScaleBar.Maximum = 3;
        this.mapScaleBar.Name = "mapScaleX";
        this.mapScaleBar.Size = new System.Drawing.Size(149, 45);
        this.mapScaleBar.TabIndex = 7;
        this.serverOnTop.AutoSize = true;
        this.serverOnTop.Enabled = false;
        this.serverOnTop.Location = new System.Drawing.Point(111, 46);
        this.serverOnTop.Name = "ecMapsX";
        this.serverOnTop.Size = new System.Drawing.Size(98, 17);
        this.serverOnTop.TabIndex = 6;
        this.serverOnTop.Text = "Enable EC map:";
        this.serverOnTop.UseVisualStyleBackColor = true;
        this.posRateLabel.AutoSize = true;
        this.posRateLabel.Location = new System.Drawing.Point(200, 21);
        this.posRateLabel.Name = "posRateLabel";
        this.posRateLabel.Size = new System.Drawing.Size(111, 13);
        this.posRateLabel.TabIndex = 5;
        this.posRateLabel.Text = "PosUpdateRate(sec):";
        this.guiRateLabel.AutoSize = true;
        this.guiRateLabel.Location = new System.Drawing.Point(12, 21);
        this.guiRateLabel.Name = "guiRateLabel";
        this.guiRateLabel.Size = new System.Drawing.Size(116, 13);
        this.guiRateLabel.TabIndex = 4;
        this.guiRateLabel.Text = "GuiUpdateRate(sec):";
        this.serverTilt.AutoSize = true;
        this.serverTilt.Enabled = false;
        this.serverTilt.Location = new System.Drawing.Point(15, 46);
        this.serverTilt.Name = "serverTilt";
        this.serverTilt.Size = new System.Drawing.Size(64, 17);
        this.serverTilt.TabIndex = 3;
        this.serverTilt.Text = "Tilt 30deg";
        this.serverTilt.UseVisualStyleBackColor = true;
        this.serverOnTopX.AutoSize = true;
        this.serverOnTopX.Enabled = false;
        this.serverOnTopX.Location = new System.Drawing.Point(397, 19);
        this.serverOnTopX.Name = "serverOnTop";
        this.serverOnTopX.Size = new System.Drawing.Size(83, 17);
        this.serverOnTopX.TabIndex = 2;
        this.serverOnTopX.Text = "Always on top";
        this.serverOnTopX.UseVisualStyleBackColor = true;
        this.serverOnTopX.Visible = false;
        this.posRate.Enabled = false;
        this.posRate.Location = new System.Drawing.Point(317, 17);
        this.posRate.Maximum = new decimal(new int[] {
        10,
        0,
        0,
        0});
        this.posRate.Minimum = new decimal(new int[] {
        1,
        0,
        0,
        0});
        this.posRate.Name = "posRate";
        this.posRate.Size = new System.Drawing.Size(47, 20);
        this.posRate.TabIndex = 1;
        this.posRate.Value = new decimal(new int[] {
        4,
        0,
        0,
        0});
        this.guiRate.Enabled = false;
        this.guiRate.Location = new System.Drawing.Point(130, 17);
        this.guiRate.Maximum = new decimal(new int[] {
        60,
        0,
        0,
        0});
        this.guiRate.Minimum = new decimal(new int[] {
        1,
        0,
        0,
        0});
        this.guiRate.Name = "guiRate";
        this.guiRate.Size = new System.Drawing.Size(47, 20);
        this.guiRate.TabIndex = 0;
        this.guiRate.Value = new decimal(new int[] {
        30,
        0,
        0,
        0});
        resetCfg.Location = new System.Drawing.Point(15, 353);
        resetCfg.Name = "resetCfg";
        resetCfg.Size = new System.Drawing.Size(75, 23);
        resetCfg.TabIndex = 5;
        resetCfg.Text = "Reset Config";
        resetCfg.UseVisualStyleBackColor = true;
        resetCfg.Click += new System.EventHandler((object sender, EventArgs e) => {
            MessageBox.Show(Strings.GetString("reset_warning"), Strings.GetString("restart_required_title"));
            MainForm.cacheInvalid = true;
            Close();
        });
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(515, 384);
        this.Controls.Add(resetCfg);
        this.Controls.Add(this.gameConf);
        this.Controls.Add(this.lConfGroup);
        this.Controls.Add(this.configGroup);
        this.Controls.Add(this.ok);
        this.Controls.Add(this.cancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "Options";
        this.SizeGripStyle = SizeGripStyle.Hide;
        this.Text = "UOCartographer options";
        this.Load += new System.EventHandler((object sender, EventArgs e) => {
            useEC.Checked = MainForm.settings.UseEC;
            savPath.Text = MainForm.settings.SAInstallPath;
            classicPath.Text = MainForm.settings.ClassicInstallPath;
            ecMaps.Checked = MainForm.settings.UseECMaps;
            hostTxt.Text = MainForm.settings.Address;
            portTxt.Text = MainForm.settings.port.ToString();
            userTxt.Text = MainForm.settings.UserName;
            passTxt.Text = "NotYours";
            showServer.Checked = MainForm.settings.ShowServer;
            guiRate.Value = MainForm.settings.GuiUpdateRate;
            posRate.Value = MainForm.settings.PosUpdateRate;
            serverTilt.Checked = MainForm.settings.Tilt;
            serverOnTop.Checked = MainForm.settings.OnTop;
            mapScaleBar.Value = MainForm.settings.MapScale;
            showServerLines.Checked = MainForm.settings.ShowServerLines;
        });
        this.configGroup.ResumeLayout(false);
        this.configGroup.PerformLayout();
        this.lConfGroup.ResumeLayout(false);
        this.lConfGroup.PerformLayout();
        this.gameConf.ResumeLayout(false);
        this.gameConf.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.mapScaleBar)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.posRate)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.guiRate)).EndInit();
        this.ResumeLayout(false);
    }
}
