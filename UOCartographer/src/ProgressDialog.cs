/*
 * Runs a progress window while long work runs on the calling UI thread. ShowProgress stores the
 * owner, puts a wait cursor on it and installs the form as a message filter. The work then calls
 * ReportProgress repeatedly, which updates the bar, shows the window and pumps messages.
 * EndProgress restores the cursor and removes the filter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class ProgressDialog : Form, IMessageFilter
{
	private IContainer components;
	
	private ProgressBar progressBar;
	
	private Label messageLabel;
	
	private Label statusLabel;
	
	
	private Form ownerForm;
	
	private DateTime showAfter;
	
	private bool cancellable;
	
	private bool cancelled = false;
	
	private Cursor previousCursor = Cursors.Default;
	
	
	public ProgressDialog()
	{
		this.InitializeComponent();
	}
	
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressDialog));
		this.progressBar = new ProgressBar();
		this.messageLabel = new Label();
		this.statusLabel = new Label();
		base.SuspendLayout();
		this.progressBar.Location = new Point(12, 67);
		this.progressBar.Name = StringDecryptor.DecodeString(-1095776576);
		this.progressBar.Size = new Size(290, 23);
		this.progressBar.TabIndex = 0;
		this.messageLabel.AutoSize = true;
		this.messageLabel.Location = new Point(12, 9);
		this.messageLabel.Name = StringDecryptor.DecodeString(-1095771459);
		this.messageLabel.Size = new Size(35, 13);
		this.messageLabel.TabIndex = 1;
		this.messageLabel.Text = StringDecryptor.DecodeString(-1095771459);
		this.statusLabel.AutoSize = true;
		this.statusLabel.Location = new Point(12, 38);
		this.statusLabel.Name = StringDecryptor.DecodeString(-1095771854);
		this.statusLabel.Size = new Size(35, 13);
		this.statusLabel.TabIndex = 2;
		this.statusLabel.Text = StringDecryptor.DecodeString(-1095771854);
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(314, 124);
		this.ControlBox = false;
		base.Controls.Add(this.statusLabel);
		base.Controls.Add(this.messageLabel);
		base.Controls.Add(this.progressBar);
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.Icon = (Icon)resources.GetObject(StringDecryptor.DecodeString(-1095772067));
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		this.Name = StringDecryptor.DecodeString(-1095776515);
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		this.Text = StringDecryptor.DecodeString(-1095772603);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	public void ShowProgress(Form owner, string message, bool delayed, bool cancellable)
	{
		if (owner == null)
		{
			// With no owner and no open forms, nothing is set up and no filter is installed.
			if (Application.OpenForms.Count == 0)
			{
				return;
			}
			owner = Application.OpenForms[0];
		}
		this.cancellable = cancellable;
		this.cancelled = false;
		this.messageLabel.Text = message;
		this.ownerForm = owner;
		this.progressBar.Value = 0;
		if (delayed)
		{
			// Delayed mode waits half a second, so the first ReportProgress after that shows the
			// window and short jobs never display it.
			this.showAfter = DateTime.UtcNow.AddSeconds(0.5);
		}
		else
		{
			this.showAfter = DateTime.MinValue;
			this.ReportProgress(0.0, null);
		}
		this.previousCursor = owner.Cursor;
		owner.Cursor = Cursors.WaitCursor;
		Application.AddMessageFilter(this);
	}

	public void ReportProgress(double fraction, string status)
	{
		if (fraction > 0.0)
		{
			try
			{
				// A fraction of 0.37 gives 37; any exception from the assignment is swallowed,
				// leaving the previous value.
				this.progressBar.Value = (int)(fraction * 100.0);
			}
			catch
			{
			}
		}
		if (status != null)
		{
			this.statusLabel.Text = status;
		}
		if (!base.Visible && this.showAfter < DateTime.UtcNow)
		{
			base.Show();
			base.Cursor = Cursors.WaitCursor;
		}
		Application.DoEvents();
		if (this.cancelled)
		{
			Application.RemoveMessageFilter(this);
			base.Hide();
			// Cancellation leaves the caller's work loop as an exception, after the filter is
			// removed.
			throw new Exception(StringDecryptor.DecodeString(-1095776534));
		}
	}

	public bool PreFilterMessage(ref Message m)
	{
		bool isPaint = m.Msg == 15;
		bool allow;
		if (isPaint)
		{
			allow = true;
		}
		else
		{
			bool ownMessage;
			if (base.Visible)
			{
				ownMessage = (m.HWnd == base.Handle);
			}
			else
			{
				ownMessage = false;
			}
			allow = ownMessage;
		}
		// Returning true discards the message: paint (15) always passes, and other messages pass
		// only when aimed at the visible dialog's own handle.
		return !allow;
	}

	public void EndProgress()
	{
		Application.DoEvents();
		base.Hide();
		Application.RemoveMessageFilter(this);
		base.Dispose();
		if (this.ownerForm != null)
		{
			this.ownerForm.Cursor = this.previousCursor;
		}
		base.Close();
	}
}
