/*
 * Computes and shows a volume histogram. The constructor sets up one blue histogram line with a
 * horizontal line at zero. CalculateData fills it with one value per candle of the chart's symbol,
 * and CalculateLastValue keeps the last value in step as the newest candle changes or a new one
 * arrives. Create builds colour and width controls on the properties page, ShowProperties loads
 * them from the line, and OnApplyProperties writes them back.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
	public class CVolumeIndicator : CIndicator
	{
		public CVolumeIndicator():base()
		{
		}
		public CVolumeIndicator(CGraphic oGraphic):base("Volume", oGraphic, false)
		{
			m_arIndicatorLines.Add(new CIndicatorLine(true));
			m_arIndicatorLines[0].m_nColor = Color.Blue;
			m_arIndicatorLines[0].m_nLineType = LINE_TYPE.HISTOGRAM;
			m_arIndicatorLines[0].AddHorisontalLine(0);
			m_arIndicatorLines[0].m_nHorisontalLinesColor = Color.Blue;
			// Volumes are whole numbers, so they are shown with no decimals.
			m_nPrecisionDigits = 0;
		}

		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown oLineWidthUpDown;
		private System.Windows.Forms.PictureBox oColorBox;
		
		/// <summary>
		/// Controls are added to Page and then positioned; ResumeLayout(false) lets the form lay
		/// out again without forcing a layout pass right away.
		/// </summary>
		public override void Create()
		{
			base.Create();
			
			this.label4			= new Label();
			this.label5			= new Label();

			oLineWidthUpDown	= new NumericUpDown();
			oColorBox			= new PictureBox();

			Page.Controls.Add(this.label4);
			Page.Controls.Add(this.label5);
			
			Page.Controls.Add(this.oLineWidthUpDown);
			Page.Controls.Add(this.oColorBox);

			

			this.label4.Location = new System.Drawing.Point(17, 10);
			this.label4.Size = new System.Drawing.Size(110, 20);
			this.label4.Text = Program.m_oLocalization.sColor;
			
			this.label5.Location = new System.Drawing.Point(17, 39);
			this.label5.Size = new System.Drawing.Size(110, 20);
			this.label5.Text = Program.m_oLocalization.sLineWidth;
			
			oLineWidthUpDown.Location	= new Point(133, 37);
			oLineWidthUpDown.Size		= new Size(81, 22);
			oLineWidthUpDown.Minimum	= 1;
			oLineWidthUpDown.Maximum	= 5;
			
			oColorBox.Location			= new Point(134, 8);
			oColorBox.Size				= new Size(80, 22);
			
			// The picked colour lives only in the box's BackColor until OnApplyProperties copies
			// it to the line.
			oColorBox.Click				+=new EventHandler(oColorBox_Click);

			m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}

		private void oColorBox_Click(object sender, EventArgs e)
		{
			ColorDialog colorDlg = new ColorDialog();
			colorDlg.Color = this.oColorBox.BackColor;

			if (colorDlg.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
			{
				this.oColorBox.BackColor = colorDlg.Color;
			}
		}
		/// <summary>
		/// Only candles with a real open (not Single.MinValue) add a volume; the others add
		/// Single.MinValue, so the indicator indexes match candle indexes.
		/// </summary>
		public override void CalculateData()
		{
			base.CalculateData();
			for (int i=0; i<m_oGraphic.m_oSymbol.m_arData.Count; i++)
			{
				CCandle candle = (CCandle)m_oGraphic.m_oSymbol.m_arData[i];
				if(((CCandle)m_oGraphic.m_oSymbol.m_arData[i]).fOpen != Single.MinValue)
					m_arIndicatorLines[0].m_arData.Add((float)candle.nVolume);
				else
					m_arIndicatorLines[0].m_arData.Add(Single.MinValue);
			}

		}
		public override void CalculateLastValue()
		{
			base.CalculateLastValue ();
			
			try
			{
				// Equal counts mean the newest candle is being updated, so its old volume is
				// removed first; otherwise a new candle has arrived and its volume is simply
				// appended. Unlike CalculateData, this path adds the volume without checking
				// fOpen.
				if(m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
				{
					m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count -1);
				}

				// An empty candle list makes the index -1, which throws and is logged below, as is
				// a failed cast.
				CCandle candle = (CCandle)m_oGraphic.m_oSymbol.m_arData[m_oGraphic.m_oSymbol.m_arData.Count -1];
				m_arIndicatorLines[0].m_arData.Add((float)candle.nVolume);
			}
			catch(Exception ex)
			{
                Program.Log("Ошибка обновления Volome " + ex.Message.ToString());
			}
		}

		public override void ShowProperties()
		{
			this.oColorBox.BackColor = m_arIndicatorLines[0].m_nColor;
			// NumericUpDown throws if the stored width lies outside its 1..5 range.
			this.oLineWidthUpDown.Value = m_arIndicatorLines[0].m_nWidth;
		}
		public override void OnApplyProperties(object sender, EventArgs e)
		{
			this.m_arIndicatorLines[0].m_nColor = this.oColorBox.BackColor;
			this.m_arIndicatorLines[0].m_nWidth = (int)this.oLineWidthUpDown.Value;
			// The zero line takes the same colour as the histogram.
			m_arIndicatorLines[0].m_nHorisontalLinesColor = oColorBox.BackColor;

			base.OnApplyProperties(sender, e);
		}
	}
}
