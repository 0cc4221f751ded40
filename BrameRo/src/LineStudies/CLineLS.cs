/*
 * Draws a straight line between two control points on the main chart or on an indicator pane, and
 * offers a properties page to edit both points' time and value plus the line's color and width. A
 * static counter numbers each new line in its name. Draw maps each point's bar index and value to
 * pixels, and draws only when both values are set and at least one end falls in the visible range.
 * ShowProperties and OnApplyProperties move values between the fields and the controls, using the
 * same culture for text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo.LineStudies
{
    public class CLineLS : CLineStudy
    {
        /// <summary>
        /// Shared by every instance and incremented before use in the constructor, so the first
        /// line is named with 1, the second with 2, and so on. The setter of Count can reset the
        /// numbering.
        /// </summary>
        static private int m_nCount = 0;

        #region Form control elements

        public int Count
        {
            get { return m_nCount ;}
            set { m_nCount = value; }
        }


        System.Windows.Forms.Label ColorLabel;
        System.Windows.Forms.Label LineWidthLabel;

        System.Windows.Forms.Label TimeLabel1;
        System.Windows.Forms.Label ValueLabel1;
        System.Windows.Forms.Label TimeLabel2;
        System.Windows.Forms.Label ValueLabel2;

        System.Windows.Forms.NumericUpDown oLineWidthUpDown;
        System.Windows.Forms.PictureBox oColorBox;

        System.Windows.Forms.DateTimePicker oCPDateTime1;
        System.Windows.Forms.TextBox oCPValueTextBox1;
        System.Windows.Forms.DateTimePicker oCPDateTime2;
        System.Windows.Forms.TextBox oCPValueTextBox2;

        #endregion

        /// <summary>
        /// Both control points start with float.MinValue, a value Draw checks in m_fValue; until
        /// each point gets a real value, nothing is drawn.
        /// </summary>
        public CLineLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sLineLS + " " + (++m_nCount), oGraphic, 0)
        {
            for (int i = 0; i < 2; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        public CLineLS()
        {
        }

        /// <summary>
        /// base.Create runs first, and the new controls are then added to Page and given their
        /// positions, texts and events.
        /// </summary>
        public override void Create()
        {
            base.Create();
 
            this.ColorLabel = new System.Windows.Forms.Label();
            LineWidthLabel = new System.Windows.Forms.Label();

 
            TimeLabel1 = new System.Windows.Forms.Label();
            ValueLabel1 = new System.Windows.Forms.Label();
            TimeLabel2 = new System.Windows.Forms.Label();
            ValueLabel2 = new System.Windows.Forms.Label();

            oLineWidthUpDown = new System.Windows.Forms.NumericUpDown();
            oColorBox = new System.Windows.Forms.PictureBox();

            oCPDateTime1 = new System.Windows.Forms.DateTimePicker();
            oCPDateTime2 = new System.Windows.Forms.DateTimePicker();
            oCPValueTextBox1 = new System.Windows.Forms.TextBox();
            oCPValueTextBox2 = new System.Windows.Forms.TextBox();

            this.Page.Controls.Add(this.ColorLabel);
            this.Page.Controls.Add(this.LineWidthLabel);
 
            this.Page.Controls.Add(this.TimeLabel1);
            this.Page.Controls.Add(this.ValueLabel1);
            this.Page.Controls.Add(this.TimeLabel2);
            this.Page.Controls.Add(this.ValueLabel2);
            this.Page.Controls.Add(this.oLineWidthUpDown);
            this.Page.Controls.Add(this.oColorBox);

            this.Page.Controls.Add(this.oCPDateTime1);
            this.Page.Controls.Add(this.oCPDateTime2);
            this.Page.Controls.Add(this.oCPValueTextBox1);
            this.Page.Controls.Add(this.oCPValueTextBox2);

            // 
            // TimeLabel
            // 
            this.TimeLabel1.Location = new System.Drawing.Point(17, 26);
            this.TimeLabel1.Size = new System.Drawing.Size(50, 20);
            this.TimeLabel1.Text = Program.m_oLocalization.sTime + " 1";

            // 
            // ValueLabel
            // 
            this.ValueLabel1.Location = new System.Drawing.Point(17, 51);
            this.ValueLabel1.Size = new System.Drawing.Size(110, 20);
            this.ValueLabel1.Text = Program.m_oLocalization.sValue + " 1";

            // 
            // TimeLabel
            // 
            this.TimeLabel2.Location = new System.Drawing.Point(17, 76);
            this.TimeLabel2.Size = new System.Drawing.Size(50, 20);
            this.TimeLabel2.Text = Program.m_oLocalization.sTime + " 2";

            // 
            // ValueLabel
            // 
            this.ValueLabel2.Location = new System.Drawing.Point(17, 101);
            this.ValueLabel2.Size = new System.Drawing.Size(110, 20);
            this.ValueLabel2.Text = Program.m_oLocalization.sValue + " 2";

            // 
            // ColorLabel
            // 
            ColorLabel.Location = new System.Drawing.Point(17, 126);
            ColorLabel.Size = new System.Drawing.Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;

            // 
            // LineWidth
            // 
            LineWidthLabel.Location = new System.Drawing.Point(17, 155);
            LineWidthLabel.Size = new System.Drawing.Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;

            // 
            // DateTimePickers

            oCPDateTime1.Location = new System.Drawing.Point(93, 25);
            oCPDateTime1.Size = new System.Drawing.Size(121, 22);
            oCPDateTime1.Format = DateTimePickerFormat.Custom;
            // Times are edited to the minute; seconds are not shown in this format.
            oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox1.Location = new System.Drawing.Point(133, 50);
            oCPValueTextBox1.Size = new System.Drawing.Size(81, 22);

            oCPDateTime2.Location = new System.Drawing.Point(93, 75);
            oCPDateTime2.Size = new System.Drawing.Size(121, 22);
            oCPDateTime2.Format = DateTimePickerFormat.Custom;
            oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox2.Location = new System.Drawing.Point(133, 100);
            oCPValueTextBox2.Size = new System.Drawing.Size(81, 22);
            
            // 
            // oLineWidthUpDown
            // 
            this.oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            this.oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            // Widths are limited to 1–5, so ShowProperties throws if m_nWidth lies outside this
            // range.
            this.oLineWidthUpDown.Minimum = 1;
            this.oLineWidthUpDown.Maximum = 5;

            // 
            // oColorBox

            oColorBox.Location = new System.Drawing.Point(134, 124);
            oColorBox.Size = new System.Drawing.Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Seeds the dialog with the box's color and changes it only on OK. m_nColor is updated in
        /// OnApplyProperties.
        /// </summary>
        void oColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = oColorBox.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == System.Windows.Forms.DialogResult.OK)
            {
                oColorBox.BackColor = oColorDialog.Color;
            }
        }

        /// <summary>
        /// Maps bar index to X and value to Y within r, using the price range of whichever pane the
        /// line belongs to.
        /// </summary>
        public override void Draw(Graphics g, Rectangle r)
        {
            base.Draw(g, r);

            r.Width -= 3; // border for candles
            
            float fLocalMin = 0;
            float fLocalMax = 0;

            // On an indicator pane, the indicator's own range is used, and the scale widths are
            // removed from r so the line stays between the scales.
            if (m_oIndicator != null)
            {
                fLocalMax = m_oIndicator.m_fLocalMax;
                fLocalMin = m_oIndicator.m_fLocalMin;
                r.Width -= m_oGraphic.m_nRightScaleWidth + m_oGraphic.m_nLeftScaleWidth;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }
            else
            {
                fLocalMax = m_oGraphic.m_fLocalMax;
                fLocalMin = m_oGraphic.m_fLocalMin;
            }

            // Pixels per value unit. For example, a height of 200 with a range of 100–110 gives
            // 20, so a value of 105 lands 100 px above r.Bottom. An empty range (max equal to min)
            // makes this infinite.
            float fVerticalFactor = r.Height / (fLocalMax - fLocalMin);

            // Each candle takes 90% of its slot. With a width of 500 and 50 points that is 9 px,
            // and the half width of 4.5 centres X on the candle.
            float fCandleWidth = r.Width * 0.9f / m_oGraphic.m_nScreenDataPoints;

            // ищем точки для отрисовки шумгирики
            CControlPoint oControlPoint_1 = m_arControlPoints[0];
            CControlPoint oControlPoint_2 = m_arControlPoints[1];

            if (oControlPoint_1.m_fValue == float.MinValue || oControlPoint_2.m_fValue == float.MinValue)
                return;

            // The line is drawn if either end is on screen, so a line that crosses the whole view
            // with both ends outside it is not drawn.
            if ((oControlPoint_1.m_nIndex >= m_oGraphic.m_nStartIndex && oControlPoint_1.m_nIndex < m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints) ||
                (oControlPoint_2.m_nIndex >= m_oGraphic.m_nStartIndex && oControlPoint_2.m_nIndex < m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints))
            {
                // The multiplication comes before the integer division. With r.X = 0, a width of
                // 500, 50 points and an index 10 past the start, this gives 4 + 500*10/50 = 104.
                int nX1 = (int)(fCandleWidth / 2) + r.X + r.Width * (oControlPoint_1.m_nIndex - m_oGraphic.m_nStartIndex) / (m_oGraphic.m_nScreenDataPoints);
                int nX2 = (int)(fCandleWidth / 2) + r.X + r.Width * (oControlPoint_2.m_nIndex - m_oGraphic.m_nStartIndex) / (m_oGraphic.m_nScreenDataPoints);

                int nY1 = r.Bottom - (int)(fVerticalFactor * (oControlPoint_1.m_fValue - fLocalMin));
                int nY2 = r.Bottom - (int)(fVerticalFactor * (oControlPoint_2.m_fValue - fLocalMin));
                
                // define main graphics clipping region               
                Region oClip = g.Clip;
                // Clipping to r keeps an end that is off screen, or outside the price range, from
                // drawing over the scales or a neighbouring pane. The previous clip is copied
                // first so it can be put back afterwards.
                using (Region oArea = new Region(r))
                    g.Clip = oArea;

                using (Pen oPen = new Pen(m_nColor, m_nWidth))
                    g.DrawLine(oPen, nX1, nY1, nX2, nY2);

                // restore clipping
                g.Clip = oClip;
                // The saved region is disposed once it has been put back on g.
                oClip.Dispose();
            }
        }

        /// <summary>
        /// Values are shown in fixed-point form with nPrecisionDigits decimals in m_oCulture, the
        /// same culture OnApplyProperties parses with, so the text round-trips.
        /// </summary>
        public override void ShowProperties()
        {
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;

            oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
            // 
            // DateTimePickers
            oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
        }

        /// <summary>
        /// The fields are assigned in order, so a failed parse of either value leaves the earlier
        /// assignments in place. The exception goes to ExceptionMessage, and both the redraw and
        /// the base call are skipped.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;

                m_arControlPoints[0].DateTime = oCPDateTime1.Value;
                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox1.Text, m_oCulture) ;
                
                m_arControlPoints[1].DateTime = oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = float.Parse(oCPValueTextBox2.Text, m_oCulture);

                // Redraws with the new points before the base class handles the apply.
                m_oGraphic.m_oForm.UpdateGraphic();

                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }
    }
}
