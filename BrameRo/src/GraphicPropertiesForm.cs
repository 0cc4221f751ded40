/*
 * Lays out a single candles page of chart settings whose public controls are filled and read from
 * outside. Colour swatches open a colour picker and keep the chosen colour in their BackColor.
 * Apply hands the work to the main form's graphic and hides the form only if that call returns
 * without an exception. Every time the form is shown, the candle limit box is reloaded from the
 * config. Until the program exits, closing becomes hiding, so the instance and any pages added to
 * its tab control survive between uses.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo
{
	/// <summary>
	/// Chart properties. CGraphic creates it once and fills it in ShowProperties; indicators and
	/// line studies add their own pages to tabControl1, so closing only hides it.
	/// </summary>
	public class GraphicPropertiesForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TabControl tabControl1;
		public System.Windows.Forms.TabPage CandlesPage;
		public System.Windows.Forms.CheckBox RightScaleCheckBox;
		public System.Windows.Forms.CheckBox LeftScaleCheckBox;
		public System.Windows.Forms.CheckBox LastCandleIndicatorCheckBox;
		public System.Windows.Forms.CheckBox LocatorCheckBox;
		public System.Windows.Forms.CheckBox LocatorTransparentCheckBox;
		public System.Windows.Forms.CheckBox TradingCheckBox;
		public System.Windows.Forms.ComboBox comboBox5;
		public System.Windows.Forms.ComboBox FontSizeComboBox;
		public System.Windows.Forms.DateTimePicker dateTimePicker1;
		public System.Windows.Forms.PictureBox pictureBox3;
		public System.Windows.Forms.PictureBox pictureBox4;
		public System.Windows.Forms.PictureBox GridColorPictureBox;
		public System.Windows.Forms.PictureBox FontColorPictureBox;
		public System.Windows.Forms.PictureBox BGColorPictureBox;
		public System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button ApplyButton;
		private System.Windows.Forms.MainMenu mainMenu1;

		public GraphicPropertiesForm()
		{
			InitializeComponent();
			Text = Program.m_oLocalization.sProperties;
			// Three chart variants, added in the order that sets their combo index.
			comboBox5.Items.Add(Program.m_oLocalization.arGraphicVariants1);
			comboBox5.Items.Add(Program.m_oLocalization.arGraphicVariants2);
			comboBox5.Items.Add(Program.m_oLocalization.arGraphicVariants3);
			ApplyButton.Text = Program.m_oLocalization.sApply;
		}

		/// <summary>
		/// Places a control on the candles page with its label from nLabelX up to it; a check
		/// box carries its own text.
		/// </summary>
		private void AddControl(Control oControl, string sText, int nLabelX, int nX, int nY, int nWidth, int nHeight)
		{
			// The label runs from nLabelX to 2 px short of the control and sits 3 px lower to line
			// up with its text. For example, 4 and 124 give a label 118 px wide. Check boxes carry
			// the text and get no label.
			oControl.Location = new Point(nX, nY);
			oControl.Size = new Size(nWidth, nHeight);
			if (oControl is CheckBox)
			{
				oControl.Text = sText;
			}
			else
			{
				Label oLabel = new Label();
				oLabel.Location = new Point(nLabelX, nY + 3);
				oLabel.Size = new Size(nX - nLabelX - 2, 15);
				oLabel.Text = sText;
				CandlesPage.Controls.Add(oLabel);
			}
			if (oControl is PictureBox)
			{
				((PictureBox)oControl).BorderStyle = BorderStyle.FixedSingle;
				oControl.Click += new EventHandler(ColorBox_Click);
			}
			CandlesPage.Controls.Add(oControl);
		}

		/// <summary>
		/// Input rows step 22 px from y 4. Colour swatches sit in two columns at y 95, 113 and 131.
		/// Check boxes sit every 15 px from y 150 to 195, all above the Apply button at y 211.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.CandlesPage = new System.Windows.Forms.TabPage();
			this.RightScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.LeftScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.LastCandleIndicatorCheckBox = new System.Windows.Forms.CheckBox();
			this.LocatorCheckBox = new System.Windows.Forms.CheckBox();
			this.LocatorTransparentCheckBox = new System.Windows.Forms.CheckBox();
			this.TradingCheckBox = new System.Windows.Forms.CheckBox();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.FontSizeComboBox = new System.Windows.Forms.ComboBox();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.GridColorPictureBox = new System.Windows.Forms.PictureBox();
			this.FontColorPictureBox = new System.Windows.Forms.PictureBox();
			this.BGColorPictureBox = new System.Windows.Forms.PictureBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.CandlesPage);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Size = new System.Drawing.Size(240, 268);
			// 
			// CandlesPage: the indicator pages keep rows above y 211, where their buttons are
			// 
			this.CandlesPage.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
			this.CandlesPage.Size = new System.Drawing.Size(240, 245);
			this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			AddControl(comboBox5, Program.m_oLocalization.sShowType, 4, 124, 4, 108, 21);
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			AddControl(dateTimePicker1, Program.m_oLocalization.sFirstDate, 4, 124, 26, 108, 21);
			AddControl(textBox1, Program.m_oLocalization.sMaxCandleCount, 4, 124, 48, 60, 21);
			for (int i = 6; i <= 12; i++)
				this.FontSizeComboBox.Items.Add(i.ToString());
			AddControl(FontSizeComboBox, Program.m_oLocalization.sFontSize, 4, 124, 70, 60, 21);
			AddControl(pictureBox3, Program.m_oLocalization.sColorUp, 4, 94, 95, 20, 16);
			AddControl(pictureBox4, Program.m_oLocalization.sColorDown, 120, 210, 95, 20, 16);
			AddControl(GridColorPictureBox, Program.m_oLocalization.sGridColor, 4, 94, 113, 20, 16);
			AddControl(FontColorPictureBox, Program.m_oLocalization.sFontColor, 120, 210, 113, 20, 16);
			AddControl(BGColorPictureBox, Program.m_oLocalization.sBGColor, 4, 210, 131, 20, 16);
			AddControl(RightScaleCheckBox, Program.m_oLocalization.sRightScale, 0, 4, 150, 112, 15);
			AddControl(LeftScaleCheckBox, Program.m_oLocalization.sLeftScale, 0, 120, 150, 112, 15);
			AddControl(LastCandleIndicatorCheckBox, Program.m_oLocalization.sLastCandleIndicator, 0, 4, 165, 228, 15);
			AddControl(LocatorCheckBox, Program.m_oLocalization.sLocator, 0, 4, 180, 112, 15);
			AddControl(TradingCheckBox, Program.m_oLocalization.sTrading, 0, 120, 180, 112, 15);
			AddControl(LocatorTransparentCheckBox, Program.m_oLocalization.sTransparentLocator, 0, 4, 195, 228, 15);
			// 
			// ApplyButton: where the indicator pages have theirs
			// 
			this.ApplyButton.Location = new System.Drawing.Point(130, 211);
			this.ApplyButton.Size = new System.Drawing.Size(78, 20);
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			this.CandlesPage.Controls.Add(this.ApplyButton);
			// 
			// GraphicPropertiesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "GraphicPropertiesForm";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The dialog opens on the swatch's current colour. The picked colour is kept only in the
		/// swatch's BackColor.
		/// </summary>
		private void ColorBox_Click(object sender, EventArgs e)
		{
			PictureBox oColorBox = (PictureBox)sender;
			ColorDialog oColorDialog = new ColorDialog();
			oColorDialog.Color = oColorBox.BackColor;
			if (oColorDialog.ShowDialog(this) == DialogResult.OK)
				oColorBox.BackColor = oColorDialog.Color;
		}

		/// <summary>
		/// ApplyProperties parses textBox1 and FontSizeComboBox; bad text is reported and the
		/// form stays open.
		/// </summary>
		private void ApplyButton_Click(object sender, EventArgs e)
		{
			// Hide runs after ApplyProperties, so an exception skips it and the form stays open
			// for correction.
			try
			{
				Program.m_oMainForm.m_oGraphic.ApplyProperties();
				Hide();
			}
			catch (Exception ex)
			{
				Program.ExceptionMessage(ex);
			}
		}

		/// <summary>
		/// ShowProperties fills every control but the candle limit, which is filled here.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Runs only when the form is being shown, so text typed before hiding is replaced from
			// the config.
			if (Visible)
				textBox1.Text = Program.m_config.GraphicsCurrentSymbolCandlesCount.ToString();
			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// The form is reused, so closing it hides it, except when the program exits.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Cancel is set before the base call raises Closing, so handlers of that event already
			// see it cancelled.
			if (!Program.m_bExit)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnClosing(e);
		}
	}
}
