/*
 * Computes a Relative Strength Index line for the chart's symbol and edits its settings on a
 * properties page. Gains and losses of the chosen price field are averaged either over a plain
 * window of m_nAverangingPeriod changes (Simple) or recursively, each step keeping (n-1)/n of the
 * previous average (Exponent), and the RSI is then smoothed with SMA, WMA or EMA from
 * CMathematics. CalculateData builds the whole line and leaves running averages and the raw values
 * in fields that CalculateLastValue uses to redo only the last candle. Both calculations read
 * combo boxes made in Create, which must therefore have run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BrameRo.Indicators
{
	public class CRSIIndicator:CIndicator
	{
		/// <summary>
		/// Saved smoothing choice, used as the MetodsFieldCombo index. The calculations compare
		/// that index with MA_TYPE values, so SIMPLE, WEIGHTED and EXPONENTIAL need the values 0, 1
		/// and 2 to match the items SMA, WMA and EMA.
		/// </summary>
		public MA_TYPE m_Deafult_MA_TYPE = MA_TYPE.SMA;
		/// <summary>
		/// Values 0 and 1 are also the item indices of SourceFieldMetodCombo, Simple then Exponent.
		/// </summary>
		public enum ALGORITM_TYPE {
			Simple,
			Exponent
		};
		public ALGORITM_TYPE m_Deafult_ALGORITM_TYPE = ALGORITM_TYPE.Exponent;
		/// <summary>
		/// Smoothing length; the MetodsFieldLevel control accepts 1 to 50, so a saved value outside
		/// that range makes Create throw.
		/// </summary>
		public int m_Deafult_MA_TYPE_level = 1;
		public int m_nAverangingPeriod = 14;
		/// <summary>
		/// Cast to and from the SourceFieldCombo index, whose items run Open, High, Low, Close.
		/// </summary>
		public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;

		/// <summary>
		/// Average gain and loss of the Exponent method after the last candle processed;
		/// CalculateData seeds them and both calculations step them forward.
		/// </summary>
		float fSummUpBack = 0;
		float fSummDownBack = 0;
		/// <summary>
		/// The same averages one candle earlier, kept so the last candle can be recomputed or a new
		/// one started; see the swap at the end of CalculateData.
		/// </summary>
		float fSummDownBackLast = 0;
		float fSummUpBackLast = 0;
		// The RSI values before smoothing, one per value of the line.
		List<float> m_arRSI = new List<float>();

		/// <summary>
		/// The page controls are made in Create and are null until then; the serializer skips them.
		/// </summary>
		[XmlIgnore]
		private Label Signallabel;
		[XmlIgnore]
		private Label Periodlabel;
		[XmlIgnore]
		private Label WidthLabel1;
		[XmlIgnore]
		private Label ColorLabel1;

		[XmlIgnore]
		private PictureBox ColorBox2;
		[XmlIgnore]
		private PictureBox ColorBox1;

		[XmlIgnore]
		private NumericUpDown PeriodUpDown;
		[XmlIgnore]
		private NumericUpDown WidthUpDown2;
		[XmlIgnore]
		private NumericUpDown WidthUpDown1;

		[XmlIgnore]
		private Label WidthLabel2;
		[XmlIgnore]
		private Label ColorLabel2;
		[XmlIgnore]
		private ComboBox SourceFieldCombo;
		[XmlIgnore]
		private Label SourceFieldLabel;
		[XmlIgnore]
		private ComboBox SourceFieldMetodCombo;
		[XmlIgnore]
		private ComboBox MetodsFieldCombo;
		[XmlIgnore]
		private NumericUpDown MetodsFieldLevel;
		[XmlIgnore]
		private Label MetodsFieldLabel;

		/// <summary>
		/// Takes no chart, and this constructor adds no indicator line itself, unlike the one
		/// below.
		/// </summary>
		public CRSIIndicator()
			: base()
		{
			
		}

		/// <summary>
		/// Sets up the single line the calculations fill, with horizontal reference lines at 30 and
		/// 70 drawn in blue, and shows values with two decimal digits.
		/// </summary>
		public CRSIIndicator(CGraphic oGraphic)
			: base("RSI", oGraphic, false)
		{
			m_arIndicatorLines.Add(new CIndicatorLine(true));
			m_arIndicatorLines[0].AddHorisontalLine(30);
			m_arIndicatorLines[0].AddHorisontalLine(70);
			m_arIndicatorLines[0].m_nHorisontalLinesColor = Color.Blue;
			m_nPrecisionDigits = 2;
		}

		/// <summary>
		/// Builds the page controls, positions them, fills the combos and selects the saved
		/// smoothing and method. The period, field, colors and widths are loaded later by
		/// ShowProperties. It ends by resuming layout on the properties form without forcing an
		/// immediate layout pass.
		/// </summary>
		public override void Create()
		{
			base.Create();
			ColorBox2 = new PictureBox();
			ColorBox1 = new PictureBox();
			PeriodUpDown = new NumericUpDown();
			WidthUpDown2 = new NumericUpDown();
			WidthUpDown1 = new NumericUpDown();
			Signallabel = new Label();
			Periodlabel = new Label();
			WidthLabel2 = new Label();
			ColorLabel2 = new Label();
			WidthLabel1 = new Label();
			ColorLabel1 = new Label();
			SourceFieldLabel = new Label();
			SourceFieldCombo = new ComboBox();
			MetodsFieldCombo = new ComboBox();
			MetodsFieldLevel = new NumericUpDown();
			MetodsFieldLabel = new Label();
			SourceFieldMetodCombo = new ComboBox();

			Page.Controls.Add(ColorBox2);
			Page.Controls.Add(ColorBox1);
			Page.Controls.Add(PeriodUpDown);
			Page.Controls.Add(WidthUpDown2);
			Page.Controls.Add(WidthUpDown1);
			Page.Controls.Add(Signallabel);
			Page.Controls.Add(Periodlabel);
			Page.Controls.Add(WidthLabel2);
			Page.Controls.Add(ColorLabel2);
			Page.Controls.Add(WidthLabel1);
			Page.Controls.Add(ColorLabel1);
			Page.Controls.Add(SourceFieldLabel);
			Page.Controls.Add(SourceFieldCombo);
			Page.Controls.Add(MetodsFieldCombo);
			Page.Controls.Add(MetodsFieldLevel);
			Page.Controls.Add(SourceFieldMetodCombo);

			MetodsFieldCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			MetodsFieldCombo.Items.Add("SMA");
			MetodsFieldCombo.Items.Add("WMA");
			MetodsFieldCombo.Items.Add("EMA");
			MetodsFieldCombo.Location = new System.Drawing.Point(118, 164);
			MetodsFieldCombo.Name = "MetodsFieldCombo";
			MetodsFieldCombo.Size = new System.Drawing.Size(100, 22);
			// Setting SelectedIndex from the saved enum throws if the value is outside the three
			// items.
			MetodsFieldCombo.SelectedIndex = (int)m_Deafult_MA_TYPE;

			MetodsFieldLevel.Location = new System.Drawing.Point(219, 164);
			MetodsFieldLevel.Name = "MetodsFieldLevel";
			MetodsFieldLevel.Size = new System.Drawing.Size(49, 22);
			// Minimum and Maximum are set before Value because NumericUpDown rejects a Value
			// outside its range.
			MetodsFieldLevel.Minimum = 1;
			MetodsFieldLevel.Maximum = 50;
			MetodsFieldLevel.Value = m_Deafult_MA_TYPE_level;

			MetodsFieldLabel.Location = new System.Drawing.Point(1, 164);
			MetodsFieldLabel.Name = "MetodsFieldLabel";
			MetodsFieldLabel.Size = new System.Drawing.Size(159, 22);
			MetodsFieldLabel.Text = "Metods";
			MetodsFieldLabel.Visible = true;

			SourceFieldMetodCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			SourceFieldMetodCombo.Items.Add("Simple");
			SourceFieldMetodCombo.Items.Add("Exponent");
			SourceFieldMetodCombo.Location = new System.Drawing.Point(118, 187);
			SourceFieldMetodCombo.Name = "SourceFieldMetodCombo";
			SourceFieldMetodCombo.Size = new System.Drawing.Size(100, 22);
			// This combo is the live algorithm setting: both calculations read it, and
			// CalculateData switches it during its run.
			SourceFieldMetodCombo.SelectedIndex = (int)m_Deafult_ALGORITM_TYPE;

			//
			// ColorBox2
			// 
			ColorBox2.Location = new System.Drawing.Point(49, 133);
			ColorBox2.Name = "ColorBox2";
			ColorBox2.Size = new System.Drawing.Size(61, 20);
			//
			// ColorBox1
			// 
			ColorBox1.Location = new System.Drawing.Point(49, 75);
			ColorBox1.Name = "ColorBox1";
			ColorBox1.Size = new System.Drawing.Size(61, 20);
			//
			// PeriodUpDown
			// 
			PeriodUpDown.Location = new System.Drawing.Point(133, 16);
			PeriodUpDown.Name = "PeriodUpDown";
			PeriodUpDown.Size = new System.Drawing.Size(85, 22);
			PeriodUpDown.TabIndex = 9;
			// Maximum is raised above the NumericUpDown default of 100 so ShowProperties can show
			// longer periods.
			PeriodUpDown.Minimum = 0;
			PeriodUpDown.Maximum = 9999;
			//
			// WidthUpDown2
			// 
			WidthUpDown2.Location = new System.Drawing.Point(179, 132);
			WidthUpDown2.Name = "WidthUpDown2";
			WidthUpDown2.Size = new System.Drawing.Size(49, 22);
			WidthUpDown2.TabIndex = 9;
			//
			// WidthUpDown1
			// 
			WidthUpDown1.Location = new System.Drawing.Point(179, 75);
			WidthUpDown1.Name = "WidthUpDown1";
			WidthUpDown1.Size = new System.Drawing.Size(49, 22);
			WidthUpDown1.TabIndex = 9;
			//
			// Signallabel
			// 
			Signallabel.Location = new System.Drawing.Point(7, 111);
			Signallabel.Name = "Signallabel";
			Signallabel.Size = new System.Drawing.Size(159, 17);
			Signallabel.Text = Program.m_oLocalization.sSignalLine;
			//
			// Periodlabel
			// 
			Periodlabel.Location = new System.Drawing.Point(14, 18);
			Periodlabel.Name = "Periodlabel";
			Periodlabel.Size = new System.Drawing.Size(110, 16);
			Periodlabel.Text = Program.m_oLocalization.sPeriod;
			//
			// WidthLabel2
			// 
			WidthLabel2.Location = new System.Drawing.Point(115, 136);
			WidthLabel2.Name = "WidthLabel2";
			WidthLabel2.Size = new System.Drawing.Size(58, 17);
			WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
			//
			// ColorLabel2
			// 
			ColorLabel2.Location = new System.Drawing.Point(11, 136);
			ColorLabel2.Name = "ColorLabel2";
			ColorLabel2.Size = new System.Drawing.Size(34, 17);
			ColorLabel2.Text = Program.m_oLocalization.sColor;
			//
			// WidthLabel1
			// 
			WidthLabel1.Location = new System.Drawing.Point(115, 77);
			WidthLabel1.Name = "WidthLabel1";
			WidthLabel1.Size = new System.Drawing.Size(58, 17);
			WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
			//
			// ColorLabel1
			// 
			ColorLabel1.Location = new System.Drawing.Point(11, 76);
			ColorLabel1.Name = "ColorLabel1";
			ColorLabel1.Size = new System.Drawing.Size(34, 17);
			ColorLabel1.Text = Program.m_oLocalization.sColor;
			//
			// SourceFieldLabel
			// 
			SourceFieldLabel.Location = new System.Drawing.Point(14, 44);
			SourceFieldLabel.Name = "SourceFieldLabel";
			SourceFieldLabel.Size = new System.Drawing.Size(51, 22);
			SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;
			//
			// SourceFieldCombo
			// 
			SourceFieldCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			SourceFieldCombo.Items.Add("Open");
			SourceFieldCombo.Items.Add("High");
			SourceFieldCombo.Items.Add("Low");
			SourceFieldCombo.Items.Add("Close");
			SourceFieldCombo.Location = new System.Drawing.Point(118, 44);
			SourceFieldCombo.Name = "SourceFieldCombo";
			SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
			SourceFieldCombo.TabIndex = 19;
			//
			// CRSIIndicator
			//
			ColorBox1.Click += new EventHandler(ColorBox1_Click);
			ColorBox2.Click += new EventHandler(ColorBox2_Click);

			m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}

		/// <summary>
		/// Opens a color dialog owned by the properties form, starting at the box's current color;
		/// cancelling leaves the box unchanged.
		/// </summary>
		void ColorBox1_Click(object sender, EventArgs e)
		{
			ColorDialog oColorDialog = new ColorDialog();
			oColorDialog.Color = ColorBox1.BackColor;
			if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
			{
				ColorBox1.BackColor = oColorDialog.Color;
			}
		}
		/// <summary>
		/// Works like ColorBox1_Click, for the horizontal lines' color box.
		/// </summary>
		void ColorBox2_Click(object sender, EventArgs e)
		{
			ColorDialog oColorDialog = new ColorDialog();
			oColorDialog.Color = ColorBox2.BackColor;
			if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
			{
				ColorBox2.BackColor = oColorDialog.Color;
			}
		}

		override public void CalculateData()
		{
			base.CalculateData();

			float fSummUp = 0, fSummDown = 0;
			List<float> arTemp = new List<float>();

			int i, k;

			// The first m_nAverangingPeriod candles have no RSI; float.MinValue holds their places
			// so index j of arTemp stays the value for candle j.
			for (i = 0; i < m_nAverangingPeriod; i++)
				arTemp.Add(float.MinValue);

			float fSourceDataLast = 0;
			float fSourceData = 0;

			// The user's method is saved here because the loop sets the combo to Simple for its
			// first step.
			int nCurMetod = SourceFieldMetodCombo.SelectedIndex;

			fSummUpBack = 0;
			fSummDownBack = 0;

			bool bFirstBack = true;

			// In the Simple branch i is one past the window: at i = n + 1 the changes of candles
			// 1..n against their predecessors are summed, and the result lands at index n. With n
			// = 14 and 100 candles, none free, Simple gives 14 placeholders and 85 values, 99 in
			// all; Exponent gives 100, since its step back processes one more candle.
			for (i = m_nAverangingPeriod + 1; i < m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles; i++)
			{
				// The first window always uses Simple, so in Exponent mode the averages start as
				// plain means of the first n gains and losses.
				if (i == m_nAverangingPeriod + 1) {
					SourceFieldMetodCombo.SelectedIndex = (int)ALGORITM_TYPE.Simple;
				} else {
					SourceFieldMetodCombo.SelectedIndex = nCurMetod;
				}
				switch (SourceFieldMetodCombo.SelectedIndex)
				{
					case (int)ALGORITM_TYPE.Simple:
						for (k = i - m_nAverangingPeriod; k < i; k++)
						{
							fSourceData = m_oGraphic.m_oSymbol.GetFieldData(k, m_nField);
							fSourceDataLast = m_oGraphic.m_oSymbol.GetFieldData(k - 1, m_nField);
							if (fSourceData > fSourceDataLast)
								fSummUp += fSourceData - fSourceDataLast;
							else
								fSummDown += fSourceDataLast - fSourceData;
						}

						// A zero down-sum gives 100 when the price rose and the neutral 50 when it
						// did not move, instead of dividing by zero.
						if (fSummDown == 0)
							arTemp.Add(fSummUp == 0 ? 50 : 100);
						else
							arTemp.Add(100 - (100 / (1 + fSummUp / fSummDown)));

						// Seeds the Exponent averages from the first window: a total gain of 7
						// over 14 changes gives 0.5.
						if (nCurMetod == (int)ALGORITM_TYPE.Exponent) {
							fSummUpBack = fSummUp / m_nAverangingPeriod;
							fSummDownBack = fSummDown / m_nAverangingPeriod;
						}
						break;
					case (int)ALGORITM_TYPE.Exponent:
						// The Exponent branch treats i as the current candle, so the first pass
						// steps i back to n + 1, the candle right after the seeding window; the
						// loop then moves one candle at a time.
						if(bFirstBack){
							i--;
							bFirstBack = false;
						}

						fSourceData = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
						fSourceDataLast = m_oGraphic.m_oSymbol.GetFieldData(i - 1, m_nField);
						if (fSourceData > fSourceDataLast)
						{
							// Each step keeps (n-1)/n of the previous average and adds 1/n of the
							// new change. With n = 14, averages of 0.5 and 0.25 and a rise of 1.0,
							// the gain becomes (0.5*13 + 1)/14, about 0.536, the loss 13/14*0.25,
							// about 0.232, and the RSI about 69.8.
							fSummUp = (fSummUpBack * (m_nAverangingPeriod - 1) + (fSourceData - fSourceDataLast)) / m_nAverangingPeriod;
							fSummDown = (1 - 1f / m_nAverangingPeriod) * fSummDownBack;
						}
						else
						{
							fSummUp = (1 - 1f / m_nAverangingPeriod) * fSummUpBack;
							fSummDown = (fSummDownBack * (m_nAverangingPeriod - 1) + (fSourceDataLast - fSourceData)) / m_nAverangingPeriod;
						}

						if (fSummDown == 0)
							arTemp.Add(fSummUp == 0 ? 50 : 100);
						else
							arTemp.Add(100 - (100 / (1 + fSummUp / fSummDown)));

						// The state before this candle moves to the Last fields before it is
						// overwritten.
						fSummUpBackLast = fSummUpBack;
						fSummDownBackLast = fSummDownBack;
						fSummUpBack = fSummUp;
						fSummDownBack = fSummDown;

						break;
				}

				// Reset because the Simple branch adds into these sums.
				fSummUp = 0;
				fSummDown = 0;
			}

			// A copy of the unsmoothed values, placeholders included, that CalculateLastValue
			// extends and smooths again.
			m_arRSI = new List<float>(arTemp);
			// Any other selected index leaves the values unsmoothed.
			switch (MetodsFieldCombo.SelectedIndex)
			{
				case (int)MA_TYPE.SIMPLE:
					arTemp = CMathematics.SMA(arTemp, (int)MetodsFieldLevel.Value);
					break;
				case (int)MA_TYPE.WEIGHTED:
					arTemp = CMathematics.WMA(arTemp, (int)MetodsFieldLevel.Value);
					break;
				case (int)MA_TYPE.EXPONENTIAL:
					arTemp = CMathematics.EMA(arTemp, (int)MetodsFieldLevel.Value);
					break;
			}

			for (i = 0; i < arTemp.Count; i++)
				m_arIndicatorLines[0].m_arData.Add(arTemp[i]);

			// CalculateLastValue recomputes the last candle from the state before it and starts a
			// new candle from the state after it, so the two are swapped.
			fSummUp = fSummUpBack; fSummUpBack = fSummUpBackLast; fSummUpBackLast = fSummUp;
			fSummDown = fSummDownBack; fSummDownBack = fSummDownBackLast; fSummDownBackLast = fSummDown;
		}

		override public void CalculateLastValue()
		{
			base.CalculateLastValue();

			try
			{
				if (m_arIndicatorLines[0].m_arData.Count == m_oGraphic.m_oSymbol.m_arData.Count)
					m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
				else {
					fSummUpBack = fSummUpBackLast;
					fSummDownBack = fSummDownBackLast;
				}

				float fSummUp = 0, fSummDown = 0;
				List<float> arTemp = new List<float>();

				float fSourceDataLast = 0;
				float fSourceData = 0;

				switch (SourceFieldMetodCombo.SelectedIndex)
				{
					case (int)ALGORITM_TYPE.Simple:
						// Sums the last n changes; with 100 candles and n = 14 it covers candles
						// 86..99, each against the one before.
						for (int i = m_oGraphic.m_oSymbol.m_arData.Count - m_nAverangingPeriod; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
						{
							fSourceData = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
							fSourceDataLast = m_oGraphic.m_oSymbol.GetFieldData(i - 1, m_nField);
							if (fSourceData > fSourceDataLast)
								fSummUp += fSourceData - fSourceDataLast;
							else
								fSummDown += fSourceDataLast - fSourceData;
						}

						// Sums of 6 up and 2 down give 100 - 100 / (1 + 3) = 75.
						if (fSummDown == 0)
							arTemp.Add(fSummUp == 0 ? 50 : 100);
						else
							arTemp.Add(100 - (100 / (1 + fSummUp / fSummDown)));

						break;
					case (int)ALGORITM_TYPE.Exponent:
						// One recursive step from the Back averages, using the change between the
						// last two candles.
						fSourceData = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1, m_nField);
						fSourceDataLast = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 2, m_nField);
						if (fSourceData > fSourceDataLast)
						{
							fSummUp = (fSummUpBack * (m_nAverangingPeriod - 1) + (fSourceData - fSourceDataLast)) / m_nAverangingPeriod;
							fSummDown = (1 - 1f / m_nAverangingPeriod) * fSummDownBack;
						}
						else
						{
							fSummUp = (1 - 1f / m_nAverangingPeriod) * fSummUpBack;
							fSummDown = (fSummDownBack * (m_nAverangingPeriod - 1) + (fSourceDataLast - fSourceData)) / m_nAverangingPeriod;
						}

						if (fSummDown == 0)
							arTemp.Add(fSummUp == 0 ? 50 : 100);
						else
							arTemp.Add(100 - (100 / (1 + fSummUp / fSummDown)));

						// The new averages go to the Last fields, ready as the start state if the
						// next call finds a new candle. The Back fields keep the state before this
						// candle for another update of the same one.
						fSummUpBackLast = fSummUp;
						fSummDownBackLast = fSummDown;
						break;
				}

				// The new raw value follows the raw values of the candles before it, and they are
				// smoothed as in CalculateData. Only the final result is appended to the line.
				m_arRSI.RemoveRange(m_arIndicatorLines[0].m_arData.Count, m_arRSI.Count - m_arIndicatorLines[0].m_arData.Count);
				m_arRSI.Add(arTemp[0]);

				// Passes the whole raw list, the chosen MA type and level, and the indices 0 and
				// the last one; only the last element returned is kept.
				arTemp = CMathematics.CalculateMA(m_arRSI, (MA_TYPE)MetodsFieldCombo.SelectedIndex, (int)MetodsFieldLevel.Value, 0, m_arRSI.Count - 1);
				
				m_arIndicatorLines[0].m_arData.Add(arTemp[arTemp.Count - 1]);
			}
			catch (Exception ex)
			{
				Program.Log("Ошибка при попытке обновления RSI " + ex.Message.ToString());	
			}
		}

		/// <summary>
		/// Loads settings into the controls made by Create. The smoothing and method combos are not
		/// set here and keep their selection from Create or the last edit.
		/// </summary>
		public override void ShowProperties()
		{
			base.ShowProperties();

			SourceFieldCombo.SelectedIndex = (int)m_nField;
			PeriodUpDown.Value = m_nAverangingPeriod;
			ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
			ColorBox2.BackColor = m_arIndicatorLines[0].m_nHorisontalLinesColor;
			WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
			WidthUpDown2.Value = m_arIndicatorLines[0].m_nHorisontalLinesWidth;
		}

		/// <summary>
		/// Copies control values into the fields before calling the base handler, so whatever the
		/// base handler runs sees the new settings. The m_Deafult fields keep the combo choices so
		/// a later Create selects them again.
		/// </summary>
		public override void OnApplyProperties(object sender, EventArgs e)
		{
			m_nAverangingPeriod = (int)PeriodUpDown.Value;
			m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
			m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
			m_arIndicatorLines[0].m_nHorisontalLinesWidth = (int)WidthUpDown2.Value;
			m_arIndicatorLines[0].m_nHorisontalLinesColor = ColorBox2.BackColor;
			m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
			m_Deafult_MA_TYPE = (MA_TYPE)MetodsFieldCombo.SelectedIndex;
			m_Deafult_MA_TYPE_level = (int)MetodsFieldLevel.Value;
			m_Deafult_ALGORITM_TYPE = (ALGORITM_TYPE)SourceFieldMetodCombo.SelectedIndex;
			base.OnApplyProperties(sender, e);
		}
	}
}
