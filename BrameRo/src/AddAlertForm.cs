/*
 * Collects a price alert's fields in a dialog. The caller reads the public controls and the three
 * Get methods once the dialog closes with OK. The parameterless constructor builds the rows, lists
 * the known quote instruments and selects the first item of every list. The CAlert constructor
 * runs it first, then overwrites each control with that alert's values. Prices are written with
 * en-US formatting, so the decimal separator is a dot whatever the device culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Adds or changes a price alert. MainForm.TryAddNewAlert reads the controls after OK.
	/// </summary>
	public class AddAlertForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Fixed culture for writing the alert price, so the text always uses a dot as the decimal
		/// separator.
		/// </summary>
		private CultureInfo m_oCulture = new CultureInfo("en-US");

		public System.Windows.Forms.ComboBox InstrumentCombo;
		/// <summary>
		/// The first letter of an item is the quote field: A, B, L or P.
		/// </summary>
		public System.Windows.Forms.ComboBox TypeCombo;
		public System.Windows.Forms.TextBox PriceTextBox;
		public System.Windows.Forms.TextBox SignalTextBox;
		private System.Windows.Forms.ComboBox RuleCombo;
		private System.Windows.Forms.ComboBox StateCombo;
		private System.Windows.Forms.CheckBox PlaySoundCheckBox;
		private System.Windows.Forms.ComboBox MusicCombo;
		private System.Windows.Forms.Button SignalButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Button CancelButton1;
		private System.Windows.Forms.MainMenu mainMenu1;

		public AddAlertForm()
		{
			InitializeComponent();
			Text = Program.m_oLocalization.sAddNewAlert;
			// The shared list is locked while it is walked. A name shared by several instruments
			// is added to the combo only once.
			lock (Program.m_arQuotesInstruments)
			{
				foreach (CQuotesInstrument oInstrument in Program.m_arQuotesInstruments)
				{
					if (!InstrumentCombo.Items.Contains(oInstrument.sName))
						InstrumentCombo.Items.Add(oInstrument.sName);
				}
			}
			// Defaults for a new alert: Ask, >= (More), Done after firing, sound on, played once.
			TypeCombo.SelectedIndex = 0;
			RuleCombo.SelectedIndex = 0;
			StateCombo.SelectedIndex = 0;
			MusicCombo.SelectedIndex = 0;
			PlaySoundCheckBox.Checked = true;
		}

		public AddAlertForm(CAlert oAlert) : this()
		{
			InstrumentCombo.Text = oAlert.m_sInstrumentName;
			// IndexOf gives the row of the field letter, e.g. 'L' gives 2. An unknown letter gives
			// -1, which Math.Max turns into row 0.
			TypeCombo.SelectedIndex = Math.Max("ABLP".IndexOf(oAlert.m_cInstrumentField), 0);
			PriceTextBox.Text = oAlert.m_fValue.ToString(m_oCulture);
			SignalTextBox.Text = oAlert.m_sSignalFileName;
			// The enum value is used directly as the row. GetRule reads row 1 back as Less and any
			// other row as More.
			RuleCombo.SelectedIndex = (int)oAlert.m_UpAlert;
			// Pause maps to row 1; every other state falls to row 0, Done.
			StateCombo.SelectedIndex = oAlert.m_GoingToState == CAlert.AlertState.Pause ? 1 : 0;
			PlaySoundCheckBox.Checked = oAlert.m_MusicState != CAlert.MusicState.PlayNone;
			// With PlayNone the combo stays on row 0, because only PlayAlways selects row 1.
			MusicCombo.SelectedIndex = oAlert.m_MusicState == CAlert.MusicState.PlayAlways ? 1 : 0;
		}

		/// <summary>
		/// More fires when the value reaches the price from below, Less from above.
		/// </summary>
		public CAlert.AlertRule GetRule()
		{
			return RuleCombo.SelectedIndex == 1 ? CAlert.AlertRule.Less : CAlert.AlertRule.More;
		}

		/// <summary>
		/// The state the alert takes after it fires.
		/// </summary>
		public CAlert.AlertState GetFutureState()
		{
			return StateCombo.SelectedIndex == 1 ? CAlert.AlertState.Pause : CAlert.AlertState.Done;
		}

		/// <summary>
		/// An unchecked box gives PlayNone whatever the combo shows. A checked box gives PlayAlways
		/// for row 1 and PlayOne otherwise.
		/// </summary>
		public CAlert.MusicState GetMusicCount()
		{
			if (!PlaySoundCheckBox.Checked)
				return CAlert.MusicState.PlayNone;
			return MusicCombo.SelectedIndex == 1 ? CAlert.MusicState.PlayAlways : CAlert.MusicState.PlayOne;
		}

		/// <summary>
		/// Puts a control in the right column at row nY, with oLeft (its label) on the left.
		/// </summary>
		private void AddRow(Control oLeft, string sText, Control oControl, int nY, int nWidth)
		{
			oLeft.Location = new Point(4, nY + 2);
			oLeft.Size = new Size(104, 18);
			oLeft.Text = sText;
			oControl.Location = new Point(108, nY);
			oControl.Size = new Size(nWidth, 22);
			Controls.Add(oLeft);
			Controls.Add(oControl);
		}

		/// <summary>
		/// Rows are 26 px apart from y 8. The sound check box takes the label's place on the music
		/// row. The signal box is only 92 px wide to leave room for the browse button at x 204.
		/// </summary>
		private void InitializeComponent()
		{
			this.InstrumentCombo = new System.Windows.Forms.ComboBox();
			this.TypeCombo = new System.Windows.Forms.ComboBox();
			this.PriceTextBox = new System.Windows.Forms.TextBox();
			this.SignalTextBox = new System.Windows.Forms.TextBox();
			this.RuleCombo = new System.Windows.Forms.ComboBox();
			this.StateCombo = new System.Windows.Forms.ComboBox();
			this.PlaySoundCheckBox = new System.Windows.Forms.CheckBox();
			this.MusicCombo = new System.Windows.Forms.ComboBox();
			this.SignalButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.CancelButton1 = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			AddRow(new Label(), Program.m_oLocalization.sInstrument, InstrumentCombo, 8, 126);
			this.TypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeCombo.Items.AddRange(new object[] { "Ask", "Bid", "Last", "Proc" });
			AddRow(new Label(), Program.m_oLocalization.sType, TypeCombo, 34, 126);
			AddRow(new Label(), Program.m_oLocalization.sPrice, PriceTextBox, 60, 126);
			this.RuleCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.RuleCombo.Items.AddRange(new object[] { ">=", "<=" });
			AddRow(new Label(), Program.m_oLocalization.sOnReaching, RuleCombo, 86, 126);
			this.StateCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.StateCombo.Items.AddRange(new object[] { Program.m_oLocalization.sDone, Program.m_oLocalization.sPause });
			AddRow(new Label(), Program.m_oLocalization.sStatus, StateCombo, 112, 126);
			this.MusicCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.MusicCombo.Items.AddRange(new object[] { Program.m_oLocalization.sOnce, Program.m_oLocalization.sContinually });
			AddRow(PlaySoundCheckBox, Program.m_oLocalization.sPlaySound, MusicCombo, 138, 126);
			AddRow(new Label(), Program.m_oLocalization.sSignal, SignalTextBox, 164, 92);
			this.PlaySoundCheckBox.CheckStateChanged += new System.EventHandler(this.PlaySoundCheckBox_CheckStateChanged);
			// 
			// SignalButton
			// 
			this.SignalButton.Location = new System.Drawing.Point(204, 164);
			this.SignalButton.Size = new System.Drawing.Size(30, 22);
			this.SignalButton.Text = "...";
			this.SignalButton.Click += new System.EventHandler(this.SignalButton_Click);
			this.Controls.Add(this.SignalButton);
			// 
			// OKButton, CancelButton1: they close the dialog with their DialogResult
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(40, 236);
			this.OKButton.Size = new System.Drawing.Size(72, 22);
			this.OKButton.Text = "OK";
			this.Controls.Add(this.OKButton);
			this.CancelButton1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton1.Location = new System.Drawing.Point(128, 236);
			this.CancelButton1.Size = new System.Drawing.Size(72, 22);
			this.CancelButton1.Text = Program.m_oLocalization.sCancel;
			this.Controls.Add(this.CancelButton1);
			// 
			// AddAlertForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "AddAlertForm";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The repeat choice can only be edited while sound is on.
		/// </summary>
		private void PlaySoundCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
			MusicCombo.Enabled = PlaySoundCheckBox.Checked;
		}

		/// <summary>
		/// Lets the user pick a .wav file. Cancelling the dialog leaves the current path unchanged.
		/// </summary>
		private void SignalButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog oDialog = new OpenFileDialog();
			oDialog.Filter = "*.wav|*.wav";
			if (oDialog.ShowDialog() == DialogResult.OK)
				SignalTextBox.Text = oDialog.FileName;
		}
	}
}
