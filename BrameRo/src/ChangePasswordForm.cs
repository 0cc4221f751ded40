/*
 * Asks for a new password twice and sends it, with the current account password, to the data
 * server. The OK button stays disabled until both boxes hold the same non-empty text. Clicking it
 * sends the change, sets sOkPwdFlag and closes the window. Any other way out, including Cancel or
 * a close without that flag, calls Program.Exit to end the program.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo
{
	/// <summary>
	/// Password change dialog
	/// </summary>
	public class ChangePasswordForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// False until a change request has been sent; OnClosing reads it to choose between a
		/// normal close and Program.Exit.
		/// </summary>
		private bool						sOkPwdFlag;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label sAlert;
		private System.Windows.Forms.Label sComent;
		private System.Windows.Forms.Label sPassword;
		private System.Windows.Forms.Label sPasswordConfim;
		private System.Windows.Forms.TextBox textBoxPwd;
		private System.Windows.Forms.TextBox textBoxPwdCnfrm;
		private System.Windows.Forms.Button sOkPwd;
		private System.Windows.Forms.Button sCancel;
		//---------------------------------------------------------
		public ChangePasswordForm()
		{
			// Must run before the assignments below, because the labels and buttons they set are
			// created here.
			InitializeComponent();
			// The window title and the password label use the same localized string.
			Text		= CLocalization.Instance.sPasswordNote;

			sAlert.Text	= CLocalization.Instance.sAlert;
			sComent.Text	= CLocalization.Instance.sComent;
			sPassword.Text	= CLocalization.Instance.sPasswordNote;
			sPasswordConfim.Text	= CLocalization.Instance.sPasswordConfim;
			sOkPwd.Text		= CLocalization.Instance.sOkPwd;
			sCancel.Text				= CLocalization.Instance.sCancelPwdChange;
		}
		//---------------------------------------------------------
		/// <summary>
		/// Event handler. Called by .NET BCL when the window is being closed.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{

			// Only a successful change lets the window close normally; any other close, such as
			// the window's own close button, ends the program.
			if (sOkPwdFlag) 	base.OnClosing(e);
			else Program.Exit();
		}


		private void sOkPwd_Click(object sender, System.EventArgs e)
		{
			// An empty password does nothing, though OK is already disabled until both boxes match
			// and are non-empty.
			if (textBoxPwd.Text != "")
			{
				// Checked again at click time, so a mismatch shows an error and sends nothing.
				if(textBoxPwd.Text != textBoxPwdCnfrm.Text) 
				{
					MessageBox.Show(Program.m_oLocalization.sErrorChangePassword);
					return;
				}
				String lNewPassword	= textBoxPwd.Text;
				// The current account password is sent as the old one together with the new
				// password.
				String lsOldPassword= Program.m_oClient.oAccount.sPassword;
				// The window closes right after this call, and the code reads no result from it.
				Program.m_oDataServer.ChangePassword(lsOldPassword, lNewPassword,
						PACKET_ID.ntChangePWDinUserSpecalCondition);
				// Cancel is disabled and the flag set before Close so OnClosing allows the close
				// and does not exit.
				sCancel.Enabled = false;
				sOkPwdFlag		= true;
				//-----------
				this.Close();
			}
		}

		/// <summary>
		/// Cancel ends the program directly rather than closing the dialog, so the user cannot go
		/// on with the old password.
		/// </summary>
		private void sCancel_Click(object sender, System.EventArgs e)
		{
			Program.Exit();
		}

		/// <summary>
		/// Also called from the confirmation box's handler, so the check sees both boxes' current
		/// text whichever one changed.
		/// </summary>
		private void textBoxPwd_TextChanged(object sender, System.EventArgs e)
		{
			// OK is enabled only when both boxes match and the confirmation is non-empty.
			if (textBoxPwd.Text == textBoxPwdCnfrm.Text && textBoxPwdCnfrm.Text.Length !=0) 
			{
				sOkPwd.Enabled	= true;
			}
			else
			{
				sOkPwd.Enabled	= false;
			}
		}

		private void textBoxPwdCnfrm_TextChanged(object sender, System.EventArgs e)
		{
			// Both boxes share one check so editing either updates the OK button.
			textBoxPwd_TextChanged(sender,e);
		}
		//---------------------------------------------------------
		/// <summary>
		/// Releases the resources used by the Form.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources</param>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only on explicit disposal; the base form is
			// disposed in both cases.
			if( disposing )
				if (components != null)
					components.Dispose();
			base.Dispose( disposing );
		}
		//---------------------------------------------------------
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangePasswordForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.sAlert = new System.Windows.Forms.Label();
			this.sComent = new System.Windows.Forms.Label();
			this.sPassword = new System.Windows.Forms.Label();
			this.sPasswordConfim = new System.Windows.Forms.Label();
			this.textBoxPwd = new System.Windows.Forms.TextBox();
			this.textBoxPwdCnfrm = new System.Windows.Forms.TextBox();
			this.sOkPwd = new System.Windows.Forms.Button();
			this.sCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(3, 3);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(62, 57);
			// 
			// sAlert
			// 
			this.sAlert.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.sAlert.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.sAlert.Location = new System.Drawing.Point(67, 3);
			this.sAlert.Name = "sAlert";
			this.sAlert.Size = new System.Drawing.Size(170, 57);
			this.sAlert.Text = "<sAlert>";
			// 
			// sComent
			// 
			this.sComent.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.sComent.BackColor = System.Drawing.SystemColors.Info;
			this.sComent.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.sComent.Location = new System.Drawing.Point(3, 63);
			this.sComent.Name = "sComent";
			this.sComent.Size = new System.Drawing.Size(234, 59);
			this.sComent.Text = "<sComent>";
			// 
			// sPassword
			// 
			this.sPassword.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.sPassword.Location = new System.Drawing.Point(3, 122);
			this.sPassword.Name = "sPassword";
			this.sPassword.Size = new System.Drawing.Size(234, 30);
			this.sPassword.Text = "<sPassword>";
			// 
			// sPasswordConfim
			// 
			this.sPasswordConfim.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.sPasswordConfim.Location = new System.Drawing.Point(3, 182);
			this.sPasswordConfim.Name = "sPasswordConfim";
			this.sPasswordConfim.Size = new System.Drawing.Size(234, 21);
			this.sPasswordConfim.Text = "<sPasswordConfim>";
			// 
			// textBoxPwd
			// 
			this.textBoxPwd.Location = new System.Drawing.Point(4, 155);
			this.textBoxPwd.MaxLength = 20;
			this.textBoxPwd.Name = "textBoxPwd";
			this.textBoxPwd.PasswordChar = '*';
			this.textBoxPwd.Size = new System.Drawing.Size(233, 21);
			this.textBoxPwd.TabIndex = 6;
			this.textBoxPwd.TextChanged += new System.EventHandler(this.textBoxPwd_TextChanged);
			// 
			// textBoxPwdCnfrm
			// 
			this.textBoxPwdCnfrm.Location = new System.Drawing.Point(4, 205);
			this.textBoxPwdCnfrm.MaxLength = 20;
			this.textBoxPwdCnfrm.Name = "textBoxPwdCnfrm";
			this.textBoxPwdCnfrm.PasswordChar = '*';
			this.textBoxPwdCnfrm.Size = new System.Drawing.Size(233, 21);
			this.textBoxPwdCnfrm.TabIndex = 7;
			this.textBoxPwdCnfrm.TextChanged += new System.EventHandler(this.textBoxPwdCnfrm_TextChanged);
			// 
			// sOkPwd
			// 
			this.sOkPwd.Enabled = false;
			this.sOkPwd.Location = new System.Drawing.Point(4, 231);
			this.sOkPwd.Name = "sOkPwd";
			this.sOkPwd.Size = new System.Drawing.Size(155, 37);
			this.sOkPwd.TabIndex = 8;
			this.sOkPwd.Text = "<Penmanent Pwd>";
			this.sOkPwd.Click += new System.EventHandler(this.sOkPwd_Click);
			// 
			// sCancel
			// 
			this.sCancel.Location = new System.Drawing.Point(165, 231);
			this.sCancel.Name = "sCancel";
			this.sCancel.Size = new System.Drawing.Size(72, 37);
			this.sCancel.TabIndex = 9;
			this.sCancel.Text = "<Cancel>";
			this.sCancel.Click += new System.EventHandler(this.sCancel_Click);
			// 
			// ChangePasswordForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.sCancel);
			this.Controls.Add(this.sOkPwd);
			this.Controls.Add(this.textBoxPwdCnfrm);
			this.Controls.Add(this.textBoxPwd);
			this.Controls.Add(this.sPasswordConfim);
			this.Controls.Add(this.sPassword);
			this.Controls.Add(this.sComent);
			this.Controls.Add(this.sAlert);
			this.Controls.Add(this.pictureBox1);
			this.Menu = this.mainMenu1;
			this.Name = "ChangePasswordForm";
			this.Text = "<ChangePasswordForm>";
			this.ResumeLayout(false);

		}
		//---------------------------------------------------------
	}
}
