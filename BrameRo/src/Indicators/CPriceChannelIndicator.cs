using System;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
	public class CPriceChannelIndicator : CIndicator
	{
		/// <summary>
		/// Number of bars in the window; the properties page allows 0 to 9999.
		/// </summary>
		public int m_nAverangingPeriod = 3;

		private Label label2;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private NumericUpDown oAverangingPeriodUpDown;
		private NumericUpDown oLineWidthUpDown1;
		private PictureBox oColorBox1;
		private NumericUpDown oLineWidthUpDown2;
		private PictureBox oColorBox2;

		public CPriceChannelIndicator ()
		{
		}

		/// <summary>
		/// Adds exactly two lines: index 0 is the upper band and index 1 is the lower band.
		/// </summary>
		public CPriceChannelIndicator (CGraphic oGraphic)
			: base("Price channel", oGraphic, true)
		{
			m_arIndicatorLines.Add(new CIndicatorLine(true));
			m_arIndicatorLines.Add(new CIndicatorLine(true));
		}

		public override void Create()
		{
			base.Create();

			label2 = new Label();
			label4 = new Label();
			label5 = new Label();
			label6 = new Label();
			label7 = new Label();
			oAverangingPeriodUpDown = new NumericUpDown();
			oLineWidthUpDown1 = new NumericUpDown();
			oColorBox1 = new PictureBox();
			oLineWidthUpDown2 = new NumericUpDown();
			oColorBox2 = new PictureBox();
			Page.Controls.Add(label2);
			Page.Controls.Add(label4);
			Page.Controls.Add(label5);
			Page.Controls.Add(label6);
			Page.Controls.Add(label7);
			Page.Controls.Add(oAverangingPeriodUpDown);
			Page.Controls.Add(oLineWidthUpDown1);
			Page.Controls.Add(oColorBox1);
			Page.Controls.Add(oLineWidthUpDown2);
			Page.Controls.Add(oColorBox2);
			//
			// m_oAverangingPeriodLabel
			// 
			label2.Location = new System.Drawing.Point(17, 20);
			label2.Size = new System.Drawing.Size(110, 20);
			label2.Text = Program.m_oLocalization.sAverangingPeriod;
			// 
			// m_oColor1Label
			// 
			label4.Location = new System.Drawing.Point(17, 50);
			label4.Size = new System.Drawing.Size(110, 20);
			label4.Text = Program.m_oLocalization.sColor + " 1";
			// 
			// m_oWidth1Label
			// 
			label5.Location = new System.Drawing.Point(17, 80);
			label5.Size = new System.Drawing.Size(110, 20);
			label5.Text = Program.m_oLocalization.sLineWidth + " 1";
			// 
			// m_oColor2Label
			// 
			label6.Location = new System.Drawing.Point(17, 110);
			label6.Size = new System.Drawing.Size(110, 20);
			label6.Text = Program.m_oLocalization.sColor + " 2";
			// 
			// m_oWidth2Label
			// 
			label7.Location = new System.Drawing.Point(17, 140);
			label7.Size = new System.Drawing.Size(110, 20);
			label7.Text = Program.m_oLocalization.sLineWidth +" 2";
			// 
			// m_oAverangingPeriodUpDown
			// 
			oAverangingPeriodUpDown.Location = new System.Drawing.Point(133, 17);
			oAverangingPeriodUpDown.Size = new System.Drawing.Size(81, 22);
			oAverangingPeriodUpDown.Minimum = 0;
			oAverangingPeriodUpDown.Maximum = 9999;
			// 
			// m_oColorBox1
			// 
			oColorBox1.Location = new System.Drawing.Point(134, 47);
			oColorBox1.Size = new System.Drawing.Size(80, 22);
			oColorBox1.Click += new System.EventHandler(oColorBox1_Click);
			// 
			// m_oLineWidthUpDown1
			// 
			oLineWidthUpDown1.Location = new System.Drawing.Point(133, 77);
			oLineWidthUpDown1.Size = new System.Drawing.Size(81, 22);
			oLineWidthUpDown1.Minimum = 1;
			oLineWidthUpDown1.Maximum = 5;
			// 
			// m_oColorBox2
			// 
			oColorBox2.Location = new System.Drawing.Point(134,107);
			oColorBox2.Size = new System.Drawing.Size(80, 22);
			oColorBox2.Click += new System.EventHandler(oColorBox2_Click);
			// 
			// m_oLineWidthUpDown2
			// 
			oLineWidthUpDown2.Location = new System.Drawing.Point(133, 137);
			oLineWidthUpDown2.Size = new System.Drawing.Size(81, 22);
			oLineWidthUpDown2.Minimum = 1;
			oLineWidthUpDown2.Maximum = 5;
			// Resumes layout on the shared properties form once all controls are placed, without
			// forcing an immediate layout pass.
			m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}

		/// <summary>
		/// The box's BackColor stores the colour. The dialog opens on the current colour, and a
		/// cancelled dialog leaves it unchanged.
		/// </summary>
		private void oColorBox1_Click (object sender, System.EventArgs e)
		{
			ColorDialog oColorDialog = new ColorDialog();
			oColorDialog.Color = oColorBox1.BackColor;
			if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
			{
				oColorBox1.BackColor = oColorDialog.Color;
			}
		}

		/// <summary>
		/// Same as the first box, for the lower line.
		/// </summary>
		private void oColorBox2_Click (object sender, System.EventArgs e)
		{
			ColorDialog oColorDialog = new ColorDialog();
			oColorDialog.Color = oColorBox2.BackColor;
			if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
			{
				oColorBox2.BackColor = oColorDialog.Color;
			}
		}

		public override void CalculateData ()
		{
			base.CalculateData();

			// если кол-во записей в котировках меньше чем период усреднения
			if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod) return;

			// Every quote index gets exactly one point on each line, so line indexes stay aligned
			// with quote indexes.
			for (int nCounter = 0; nCounter < m_oGraphic.m_oSymbol.m_arData.Count; nCounter++)
			{
				// Bars whose OPEN is float.MinValue get float.MinValue on both lines, so each line
				// keeps one point per quote.
				if (m_oGraphic.m_oSymbol.GetFieldData(nCounter, SOURCE_FIELD.OPEN) != float.MinValue)
				{
					// float.MinValue marks a bar with no channel value.
					float fHigh = float.MinValue;
					float fLow = float.MinValue;

					float max_high = float.MinValue;
					float min_low = float.MaxValue;


					// Only bars whose index is above the period get a value; with period 3, bars 0
					// to 3 keep float.MinValue on both lines.
					if (nCounter > m_nAverangingPeriod)
					{
						// The window is the current bar plus the period-1 bars before it: with
						// period 3 at bar 5 it reads bars 5, 4 and 3. With period 0 the loop does
						// not run, so the upper value stays float.MinValue and the lower value
						// becomes float.MaxValue.
						for (int i = 0; i < m_nAverangingPeriod; i++)
						{
							float fh = m_oGraphic.m_oSymbol.GetFieldData(nCounter - i, SOURCE_FIELD.HIGH); // цена максимума
							float fl = m_oGraphic.m_oSymbol.GetFieldData(nCounter - i, SOURCE_FIELD.LOW); // цена минимума

							if (fh > max_high) max_high = fh;
							if (fl < min_low) min_low = fl;
						}

						fHigh = max_high;
						fLow = min_low;
					}
						m_arIndicatorLines[0].m_arData.Add(fHigh);
						m_arIndicatorLines[1].m_arData.Add(fLow);
				}
				else
				{
					m_arIndicatorLines[0].m_arData.Add(float.MinValue);
					m_arIndicatorLines[1].m_arData.Add(float.MinValue);
				}
			}
		}

		public override void CalculateLastValue ()
		{
			base.CalculateLastValue();
			try
			{
				// если кол-во записей в котировках меньше чем период усреднения
				if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod) return;

				// при добавлении в котировки новой записи есть риск, что подстройка точек с значениями этого индикатора на
				// агрегацию/дезагрегацию обгонит расчет этого индикатора по времени. и тогда у индикатора будет на 1 точку
				// больше, чем этом у котировок. это срабатывает только на последней записи котировок. даже если очень сильна разница
				// в представлениях, то на глубоких точках индикатор и котировки все равно будут синхронизированы за счет дальнейших
				// подстроек на агрегацию/дезагрегацию. поэтому этот код:
				if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
				{
					// Dropping one point from each line makes the loop below recompute the last
					// quote. With 100 quotes and 100 points, point 99 is rebuilt; with 101 quotes
					// and 100 points, only point 100 is added.
					m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
					m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
				}

				// Starts at the first quote index the lines lack and uses the same window rule as
				// CalculateData.
				for (int nCounter = m_arIndicatorLines[0].m_arData.Count; nCounter < m_oGraphic.m_oSymbol.m_arData.Count; nCounter++)
				{
					float fHigh = float.MinValue;
					float fLow = float.MinValue;

					float max_high = float.MinValue;
					float min_low = float.MaxValue;


					if (nCounter > m_nAverangingPeriod)
					{
						for (int i = 0; i < m_nAverangingPeriod; i++)
						{
							float fh = m_oGraphic.m_oSymbol.GetFieldData(nCounter - i, SOURCE_FIELD.HIGH); // цена максимума
							float fl = m_oGraphic.m_oSymbol.GetFieldData(nCounter - i, SOURCE_FIELD.LOW); // цена минимума

							if (fh > max_high) max_high = fh;
							if (fl < min_low) min_low = fl;
						}

						fHigh = max_high;
						fLow = min_low;
					}
					m_arIndicatorLines[0].m_arData.Add(fHigh);
					m_arIndicatorLines[1].m_arData.Add(fLow);
				}
			}
			catch(Exception e)
			{
				// Errors are only logged, so the lines may stay shorter than the quotes until the
				// next call.
				Program.Log("Ошибка при попытке обновления PriceChannal " + e.Message);
			}
		}

		/// <summary>
		/// NumericUpDown.Value rejects values outside Minimum..Maximum, so here the period must lie
		/// in 0..9999 and each width in 1..5.
		/// </summary>
		public override void ShowProperties ()
		{
			// значения параметров индикатора отображаемые в окне свойств
			oAverangingPeriodUpDown.Value = m_nAverangingPeriod;
			oColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
			oLineWidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
			oColorBox2.BackColor = m_arIndicatorLines[1].m_nColor;
			oLineWidthUpDown2.Value = m_arIndicatorLines[1].m_nWidth;
		}

		public override void OnApplyProperties (object sender, System.EventArgs e)
		{
			// запись значения в атрибуты индикатора при нажатии в окне свойств кнопки Ок
			m_nAverangingPeriod = (int)oAverangingPeriodUpDown.Value;
			m_arIndicatorLines[0].m_nWidth = (int)oLineWidthUpDown1.Value;
			m_arIndicatorLines[0].m_nColor = oColorBox1.BackColor;
			m_arIndicatorLines[1].m_nWidth = (int)oLineWidthUpDown2.Value;
			m_arIndicatorLines[1].m_nColor = oColorBox2.BackColor;

			// The new period and line settings are already in the fields when the base handler
			// runs.
			base.OnApplyProperties(sender, e);
		}
	}
}
