/*
 * Settings dialog: the constructor copies Program.m_config into the controls, and OK copies them
 * back and saves. The deposit and update buttons act at once, without waiting for OK. The deposit
 * controls appear only for a logged-in virtual account.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Program settings: the components (read once at start), the news, the deposit of a
	/// virtual account and the update check. OK writes and saves Program.m_config.
	/// </summary>
	public class PropertiesForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The deposit is parsed with '.' as the decimal point, whatever the system culture is.
		/// </summary>
		private CultureInfo m_oCulture = new CultureInfo("en-US");

		private System.Windows.Forms.CheckBox DealingCheckBox;
		private System.Windows.Forms.CheckBox GraphicsCheckBox;
		private System.Windows.Forms.CheckBox AlertsCheckBox;
		private System.Windows.Forms.CheckBox NewsCheckBox;
		private System.Windows.Forms.CheckBox TickGraphicsCheckBox;
		private System.Windows.Forms.CheckBox RussianNewsCheckBox;
		private System.Windows.Forms.CheckBox EnglishNewsCheckBox;
		private System.Windows.Forms.Label NewsCountLabel;
		private System.Windows.Forms.TrackBar NewsCountTrackBar;
		private System.Windows.Forms.Label DepositLabel;
		private System.Windows.Forms.TextBox DepositTextBox;
		private System.Windows.Forms.Button DepositButton;
		private System.Windows.Forms.Button CheckUpdateButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CancelButton1;
		private System.Windows.Forms.MainMenu mainMenu1;

		public PropertiesForm()
		{
			InitializeComponent();
			Text = Program.m_oLocalization.sIDSMSettings;
			DealingCheckBox.Checked = Program.m_config.DealingEnable;
			GraphicsCheckBox.Checked = Program.m_config.GraphicsEnable;
			AlertsCheckBox.Checked = Program.m_config.AlertsEnable;
			NewsCheckBox.Checked = Program.m_config.NewsEnable;
			TickGraphicsCheckBox.Checked = Program.m_config.TickGraphicsEnable;
			RussianNewsCheckBox.Checked = Program.m_config.RussianNews;
			EnglishNewsCheckBox.Checked = Program.m_config.EnglishNews;
			// A stored length outside the track bar's 10 to 100 range would make the Value setter
			// throw, so it is clamped: 150 becomes 100 and 5 becomes 10.
			NewsCountTrackBar.Value = Math.Max(Math.Min(Program.m_config.NewsHistoryLenght, NewsCountTrackBar.Maximum), NewsCountTrackBar.Minimum);
			// Setting Minimum already moves the value to 10, so a stored 10 raises no
			// ValueChanged; the direct call fills the label in every case.
			NewsCountTrackBar_ValueChanged(null, null);
			// Only a virtual account may set its own deposit.
			bool bVirtual = Program.m_oClient != null && Program.m_oClient.oAccount.nType == ACCOUNT_TYPE.VIRTUAL;
			DepositLabel.Visible = bVirtual;
			DepositTextBox.Visible = bVirtual;
			DepositButton.Visible = bVirtual;
		}

		/// <summary>
		/// Returns the control so that callers can set its Font or attach Click on the same line.
		/// </summary>
		private Control AddControl(Control oControl, string sText, int nX, int nY, int nWidth, int nHeight)
		{
			oControl.Location = new Point(nX, nY);
			oControl.Size = new Size(nWidth, nHeight);
			oControl.Text = sText;
			Controls.Add(oControl);
			return oControl;
		}

		private void InitializeComponent()
		{
			this.DealingCheckBox = new System.Windows.Forms.CheckBox();
			this.GraphicsCheckBox = new System.Windows.Forms.CheckBox();
			this.AlertsCheckBox = new System.Windows.Forms.CheckBox();
			this.NewsCheckBox = new System.Windows.Forms.CheckBox();
			this.TickGraphicsCheckBox = new System.Windows.Forms.CheckBox();
			this.RussianNewsCheckBox = new System.Windows.Forms.CheckBox();
			this.EnglishNewsCheckBox = new System.Windows.Forms.CheckBox();
			this.NewsCountLabel = new System.Windows.Forms.Label();
			this.NewsCountTrackBar = new System.Windows.Forms.TrackBar();
			this.DepositLabel = new System.Windows.Forms.Label();
			this.DepositTextBox = new System.Windows.Forms.TextBox();
			this.DepositButton = new System.Windows.Forms.Button();
			this.CheckUpdateButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.CancelButton1 = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			Font oBold = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			AddControl(new Label(), Program.m_oLocalization.sComponents, 4, 2, 232, 16).Font = oBold;
			AddControl(DealingCheckBox, Program.m_oLocalization.sDealing, 8, 18, 110, 18);
			AddControl(GraphicsCheckBox, Program.m_oLocalization.sGraphics, 122, 18, 110, 18);
			AddControl(AlertsCheckBox, Program.m_oLocalization.sAlerts, 8, 36, 110, 18);
			AddControl(NewsCheckBox, Program.m_oLocalization.sNews, 122, 36, 110, 18);
			AddControl(TickGraphicsCheckBox, Program.m_oLocalization.sTicGraphics, 8, 54, 224, 18);
			AddControl(new Label(), Program.m_oLocalization.sNews, 4, 76, 232, 16).Font = oBold;
			// The language names are the ones AuthenticationForm shows.
			AddControl(RussianNewsCheckBox, "Russian", 8, 92, 110, 18);
			AddControl(EnglishNewsCheckBox, "English", 122, 92, 110, 18);
			AddControl(NewsCountLabel, "", 8, 112, 224, 16);
			AddControl(new Label(), Program.m_oLocalization.sMin, 4, 132, 42, 16);
			((Label)AddControl(new Label(), Program.m_oLocalization.sMax, 194, 132, 42, 16)).TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// NewsCountTrackBar: the length of the news history asked for at login
			// 
			this.NewsCountTrackBar.AutoSize = false;
			this.NewsCountTrackBar.Minimum = 10;
			this.NewsCountTrackBar.Maximum = 100;
			this.NewsCountTrackBar.SmallChange = 10;
			this.NewsCountTrackBar.LargeChange = 10;
			this.NewsCountTrackBar.TickFrequency = 10;
			this.NewsCountTrackBar.ValueChanged += new System.EventHandler(this.NewsCountTrackBar_ValueChanged);
			AddControl(NewsCountTrackBar, "", 46, 128, 148, 26);
			AddControl(DepositLabel, Program.m_oLocalization.sDepositChanging, 4, 158, 232, 16).Font = oBold;
			AddControl(DepositTextBox, "", 8, 176, 120, 22);
			AddControl(DepositButton, Program.m_oLocalization.sApply, 140, 176, 92, 22).Click += new System.EventHandler(this.DepositButton_Click);
			AddControl(CheckUpdateButton, Program.m_oLocalization.sCheckUpdate, 8, 206, 224, 22).Click += new System.EventHandler(this.CheckUpdateButton_Click);
			AddControl(OKButton, "OK", 40, 238, 72, 22).Click += new System.EventHandler(this.OKButton_Click);
			AddControl(CancelButton1, Program.m_oLocalization.sCancel, 128, 238, 72, 22);
			this.CancelButton1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// PropertiesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "PropertiesForm";
			this.ResumeLayout(false);
		}

		private void NewsCountTrackBar_ValueChanged(object sender, EventArgs e)
		{
			// For example, a value of 40 shows the localized text followed by ": 40".
			NewsCountLabel.Text = Program.m_oLocalization.sCountOfLoadedNews + ": " + NewsCountTrackBar.Value.ToString();
		}

		/// <summary>
		/// The server is asked for the new deposit only inside $100 to $100000; the reply comes
		/// as ntChangeDepoConfirm.
		/// </summary>
		private void DepositButton_Click(object sender, EventArgs e)
		{
			float fDeposit;
			// Float style allows no thousands separator, so "1,000" fails; "5000" passes, and "50"
			// fails the lower bound.
			if (!float.TryParse(DepositTextBox.Text, NumberStyles.Float, m_oCulture, out fDeposit) || fDeposit < 100 || fDeposit > 100000)
			{
				MessageBox.Show(Program.m_oLocalization.sErrorChangeDeposit);
				return;
			}
			// No reply is awaited here.
			Program.m_oDataServer.ChangeDeposit(fDeposit);
		}

		private void CheckUpdateButton_Click(object sender, EventArgs e)
		{
			try
			{
				// A failed check is only logged.
				Program.m_oMainForm.CheckUpdate();
			}
			catch (Exception ex)
			{
				Program.ExceptionMessage(ex);
			}
		}

		/// <summary>
		/// The components are read once, when the main window is built, so a change takes effect
		/// at the next start. A news change makes the running news server log in again with it.
		/// </summary>
		private void OKButton_Click(object sender, EventArgs e)
		{
			Config oConfig = Program.m_config;
			// The message is only a notice; the new values are still saved below.
			if (oConfig.DealingEnable != DealingCheckBox.Checked || oConfig.GraphicsEnable != GraphicsCheckBox.Checked ||
				oConfig.AlertsEnable != AlertsCheckBox.Checked || oConfig.NewsEnable != NewsCheckBox.Checked ||
				oConfig.TickGraphicsEnable != TickGraphicsCheckBox.Checked)
			{
				MessageBox.Show(Program.m_oLocalization.sNeedExitProgram);
			}
			// The comparison has to come before the assignments below, because afterwards it would
			// always be false.
			bool bNewsChanged = oConfig.RussianNews != RussianNewsCheckBox.Checked || oConfig.EnglishNews != EnglishNewsCheckBox.Checked ||
				oConfig.NewsHistoryLenght != NewsCountTrackBar.Value;
			oConfig.DealingEnable = DealingCheckBox.Checked;
			oConfig.GraphicsEnable = GraphicsCheckBox.Checked;
			oConfig.AlertsEnable = AlertsCheckBox.Checked;
			oConfig.NewsEnable = NewsCheckBox.Checked;
			oConfig.TickGraphicsEnable = TickGraphicsCheckBox.Checked;
			oConfig.RussianNews = RussianNewsCheckBox.Checked;
			oConfig.EnglishNews = EnglishNewsCheckBox.Checked;
			oConfig.NewsHistoryLenght = NewsCountTrackBar.Value;
			oConfig.Save();
			// The news server exists only when news was enabled at login.
			if (bNewsChanged && Program.m_oNewsServer != null)
				Program.m_oNewsServer.OnChangeProperties();
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}
	}
}
