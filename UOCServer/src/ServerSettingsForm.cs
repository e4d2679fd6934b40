/*
 * A dialog for editing the server's address, port, global-password mode and per-account passwords.
 * On load it copies Server.Settings into the fields and fills the grid with one row per account,
 * each holding a placeholder password. OK checks the port, writes the fields back to
 * Server.Settings, saves accounts through Server.SaveAccount, then empties the rows and closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UOCServer;

public sealed class ServerSettingsForm : Form
{
	/// <summary>
	/// The Load handler fills this, so it stays null until the form is shown.
	/// </summary>
	private BindingList<UserEntry> users;

	private IContainer components;

	private TextBox addressTextBox;

	private TextBox portTextBox;

	private CheckBox globalCheckBox;

	private TextBox globalPasswordTextBox;

	private Label addressLabel;

	private Label portLabel;

	private Label globalPasswordLabel;

	private Button cancelButton;

	private Button okButton;

	private GroupBox usersGroupBox;

	private DataGridView usersGridView;

	public ServerSettingsForm()
	{
		InitializeComponent();
	}

	private void OkButton_Click(object sender, EventArgs e)
	{
		// A port that is not a number keeps the dialog open with nothing stored.
		int port;
		if (!int.TryParse(portTextBox.Text, out port))
		{
			portTextBox.Focus();
			return;
		}
		// All settings are stored before the loop, because the global branch reads
		// Server.Settings.globalpw.
		Server.Settings.address = addressTextBox.Text;
		Server.Settings.port = port;
		Server.Settings.global = globalCheckBox.Checked;
		Server.Settings.globalpw = globalPasswordTextBox.Text;
		foreach (UserEntry current in users)
		{
			if (!globalCheckBox.Checked)
			{
				// Rows still holding the placeholder set on load are skipped, so only passwords
				// typed into the grid are saved.
				if (current.Password != StringDecryptor.Decrypt(160628009))
				{
					Server.SaveAccount(current.Name, current.Password);
				}
			}
			else
			{
				// Global mode saves every account with the shared password and ignores grid edits.
				Server.SaveAccount(current.Name, Server.Settings.globalpw);
				// Clearing the box leaves the globalpw already stored before the loop unchanged.
				globalPasswordTextBox.Text = string.Empty;
			}
		}
		users.Clear();
		Close();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		addressTextBox = new TextBox();
		portTextBox = new TextBox();
		globalCheckBox = new CheckBox();
		globalPasswordTextBox = new TextBox();
		addressLabel = new Label();
		portLabel = new Label();
		globalPasswordLabel = new Label();
		cancelButton = new Button();
		okButton = new Button();
		usersGroupBox = new GroupBox();
		usersGridView = new DataGridView();
		usersGroupBox.SuspendLayout();
		((ISupportInitialize)usersGridView).BeginInit();
		SuspendLayout();
		addressTextBox.Location = new Point(70, 25);
		addressTextBox.Name = StringDecryptor.Decrypt(160627990);
		addressTextBox.Size = new Size(162, 20);
		addressTextBox.TabIndex = 0;
		portTextBox.Location = new Point(302, 25);
		portTextBox.Name = StringDecryptor.Decrypt(160627973);
		portTextBox.Size = new Size(74, 20);
		portTextBox.TabIndex = 1;
		globalCheckBox.AutoSize = true;
		globalCheckBox.Location = new Point(19, 70);
		globalCheckBox.Name = StringDecryptor.Decrypt(160628084);
		globalCheckBox.Size = new Size(127, 17);
		globalCheckBox.TabIndex = 2;
		globalCheckBox.Text = StringDecryptor.Decrypt(160628068);
		globalCheckBox.UseVisualStyleBackColor = true;
		globalPasswordTextBox.Location = new Point(302, 67);
		globalPasswordTextBox.Name = StringDecryptor.Decrypt(160628062);
		globalPasswordTextBox.Size = new Size(100, 20);
		globalPasswordTextBox.TabIndex = 3;
		addressLabel.AutoSize = true;
		addressLabel.Location = new Point(16, 28);
		addressLabel.Name = StringDecryptor.Decrypt(160628045);
		addressLabel.Size = new Size(48, 13);
		addressLabel.TabIndex = 4;
		addressLabel.Text = StringDecryptor.Decrypt(160627386);
		portLabel.AutoSize = true;
		portLabel.Location = new Point(267, 28);
		portLabel.Name = StringDecryptor.Decrypt(160627369);
		portLabel.Size = new Size(29, 13);
		portLabel.TabIndex = 5;
		portLabel.Text = StringDecryptor.Decrypt(160627350);
		globalPasswordLabel.AutoSize = true;
		globalPasswordLabel.Location = new Point(207, 71);
		globalPasswordLabel.Name = StringDecryptor.Decrypt(160627330);
		globalPasswordLabel.Size = new Size(89, 13);
		globalPasswordLabel.TabIndex = 6;
		globalPasswordLabel.Text = StringDecryptor.Decrypt(160627343);
		cancelButton.DialogResult = DialogResult.Cancel;
		cancelButton.Location = new Point(327, 337);
		cancelButton.Name = StringDecryptor.Decrypt(160628211);
		cancelButton.Size = new Size(75, 23);
		cancelButton.TabIndex = 7;
		cancelButton.Text = StringDecryptor.Decrypt(160627430);
		cancelButton.UseVisualStyleBackColor = true;
		okButton.Location = new Point(246, 338);
		okButton.Name = StringDecryptor.Decrypt(160628204);
		okButton.Size = new Size(75, 22);
		okButton.TabIndex = 8;
		okButton.Text = StringDecryptor.Decrypt(160627411);
		okButton.UseVisualStyleBackColor = true;
		okButton.Click += OkButton_Click;
		usersGroupBox.Controls.Add(usersGridView);
		usersGroupBox.Location = new Point(7, 98);
		usersGroupBox.Name = StringDecryptor.Decrypt(160627420);
		usersGroupBox.Size = new Size(395, 232);
		usersGroupBox.TabIndex = 9;
		usersGroupBox.TabStop = false;
		usersGroupBox.Text = StringDecryptor.Decrypt(160627404);
		usersGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		usersGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		usersGridView.Location = new Point(6, 17);
		usersGridView.Name = StringDecryptor.Decrypt(160627256);
		usersGridView.Size = new Size(383, 209);
		usersGridView.TabIndex = 3;
		AcceptButton = okButton;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = cancelButton;
		ClientSize = new Size(413, 371);
		Controls.Add(usersGroupBox);
		Controls.Add(okButton);
		Controls.Add(cancelButton);
		Controls.Add(globalPasswordLabel);
		Controls.Add(portLabel);
		Controls.Add(addressLabel);
		Controls.Add(globalPasswordTextBox);
		Controls.Add(globalCheckBox);
		Controls.Add(portTextBox);
		Controls.Add(addressTextBox);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		Name = StringDecryptor.Decrypt(160627244);
		Text = StringDecryptor.Decrypt(160627244);
		Load += delegate
		{
			users = new BindingList<UserEntry>();
			foreach (Server.Users account in Server.Accounts)
			{
				UserEntry item = new UserEntry();
				item.Name = account.name;
				item.Password = StringDecryptor.Decrypt(160628009);
				users.Add(item);
			}
			usersGridView.DataSource = users;
			addressTextBox.Text = Server.Settings.address;
			portTextBox.Text = Server.Settings.port.ToString();
			globalCheckBox.Checked = Server.Settings.global;
			globalPasswordTextBox.Text = Server.Settings.globalpw;
		};
		usersGroupBox.ResumeLayout(false);
		((ISupportInitialize)usersGridView).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
