/*
 * A chart line study that draws Fibonacci levels between two control points, with a properties
 * page to edit them. The main constructor names each instance from a shared counter and adds two
 * control points. Create must run before ShowProperties or OnApplyProperties, because it builds
 * the controls those methods read and write. Draw turns each percentage in arFiboLevels into a
 * price between the two points, draws a labelled horizontal line for it and joins the points with
 * a black line. OnApplyProperties copies the edited values back and redraws the chart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BrameRo.LineStudies
{
    public class CFibonacciLevelsLS : CLineStudy
    {
        /// <summary>
        /// Percentages of the distance between the two point values; 0 and 100 fall on the points,
        /// and negative values and values above 100 reach past them. The array is shared by every
        /// instance.
        /// </summary>
        [XmlIgnore]
        public static float[] arFiboLevels = { -38.2f, -23.6f, -14.6f, 0f, 14.6f, 23.6f, 38.2f, 50.0f, 61.8f, 76.4f, 86.4f, 100.0f, 161.8f, 261.8f, 323.6f };
        /// <summary>
        /// Static, so all instances share one counter, and the Count property reads and writes that
        /// same shared value.
        /// </summary>
        private static int m_nCount = 0;
        public int Count
        {
            get { return m_nCount; }
            set { m_nCount = value; }
        }
        #region Controls
        private System.Windows.Forms.Label ColorLabel;
        private System.Windows.Forms.Label LineWidthLabel;
        private System.Windows.Forms.Label TimeLabel1;
        private System.Windows.Forms.Label ValueLabel1;
        private System.Windows.Forms.Label TimeLabel2;
        private System.Windows.Forms.Label ValueLabel2;
        private System.Windows.Forms.NumericUpDown oLineWidthUpDown;
        private System.Windows.Forms.PictureBox oColorBox;
        private System.Windows.Forms.DateTimePicker oCPDateTime1;
        private System.Windows.Forms.TextBox oCPValueTextBox1;
        private System.Windows.Forms.DateTimePicker oCPDateTime2;
        private System.Windows.Forms.TextBox oCPValueTextBox2;
        #endregion

        /// <summary>
        /// The name ends with the incremented counter: with two studies already made, the next one
        /// gets the suffix " 3". Draw and the property methods read points 0 and 1, so both must
        /// exist.
        /// </summary>
        public CFibonacciLevelsLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sFibonacciLevelsLS + " " + (++m_nCount), oGraphic, 0)
        {
            for (int i = 0; i < 2; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        /// <summary>
        /// Unlike the other constructor, this one neither advances m_nCount nor adds control
        /// points.
        /// </summary>
        public CFibonacciLevelsLS() :base()
        {
        }

        public override void Create()
        {
            base.Create();
            #region Controls Allocation

            ColorLabel = new System.Windows.Forms.Label();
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

            Page.Controls.Add(ColorLabel);
            Page.Controls.Add(LineWidthLabel);
            Page.Controls.Add(TimeLabel1);
            Page.Controls.Add(ValueLabel1);
            Page.Controls.Add(TimeLabel2);
            Page.Controls.Add(ValueLabel2);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);
            Page.Controls.Add(oCPDateTime1);
            Page.Controls.Add(oCPDateTime2);
            Page.Controls.Add(oCPValueTextBox1);
            Page.Controls.Add(oCPValueTextBox2);

            // Labels sit at x = 17 in rows 25 pixels apart, and each editor lies to the right of
            // its label.
            TimeLabel1.Location = new System.Drawing.Point(17, 26);
            TimeLabel1.Size = new System.Drawing.Size(50, 20);
            TimeLabel1.Text = Program.m_oLocalization.sTime+ " 1";

            ValueLabel1.Location = new System.Drawing.Point(17, 51);
            ValueLabel1.Size = new System.Drawing.Size(110, 20);
            ValueLabel1.Text = Program.m_oLocalization.sValue + " 1";

            TimeLabel2.Location = new System.Drawing.Point(17, 76);
            TimeLabel2.Size = new System.Drawing.Size(50, 20);
            TimeLabel2.Text = Program.m_oLocalization.sTime + " 2";

            ValueLabel2.Location = new System.Drawing.Point(17, 101);
            ValueLabel2.Size = new System.Drawing.Size(110, 20);
            ValueLabel2.Text = Program.m_oLocalization.sValue + " 2";

            ColorLabel.Location = new System.Drawing.Point(17, 126);
            ColorLabel.Size = new System.Drawing.Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;

            LineWidthLabel.Location = new System.Drawing.Point(17, 155);
            LineWidthLabel.Size = new System.Drawing.Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;

            oCPDateTime1.Location = new System.Drawing.Point(93, 25);
            oCPDateTime1.Size = new System.Drawing.Size(121, 22);
            oCPDateTime1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox1.Location = new System.Drawing.Point(133, 50);
            oCPValueTextBox1.Size = new System.Drawing.Size(81, 22);

            oCPDateTime2.Location = new System.Drawing.Point(93, 75);
            oCPDateTime2.Size = new System.Drawing.Size(121, 22);
            oCPDateTime2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox2.Location = new System.Drawing.Point(133, 100);
            oCPValueTextBox2.Size = new System.Drawing.Size(81, 22);

            oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            // NumericUpDown throws ArgumentOutOfRangeException when Value is set outside 1..5, so
            // ShowProperties needs m_nWidth in that range.
            oLineWidthUpDown.Minimum = 1;
            oLineWidthUpDown.Maximum = 5;

            oColorBox.Location = new System.Drawing.Point(134, 124);
            oColorBox.Size = new System.Drawing.Size(80, 22);
            // The box's BackColor holds the chosen color until OnApplyProperties copies it into
            // m_nColor.
            oColorBox.Click += oColorBox_Click;
            #endregion
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        private void oColorBox_Click(object sender, EventArgs e)
        {
            // The dialog opens on the box's current color; any result other than OK leaves the box
            // unchanged.
            ColorDialog oDialog = new ColorDialog();
            oDialog.Color = oColorBox.BackColor;
            if (oDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                oColorBox.BackColor = oDialog.Color;
            }
        }


        public override void Draw(Graphics g, Rectangle r)
        {
            base.Draw(g, r);
            r.Width -= 3;
            float fMin, fMax;
            // With an indicator, its local range is used and the rectangle is narrowed by both
            // scale widths and moved right by the left one, so positions start after the left
            // scale.
            if (m_oIndicator == null)
            {
                fMax = m_oGraphic.m_fLocalMax;
                fMin = m_oGraphic.m_fLocalMin;
            }
            else
            {
                fMax = m_oIndicator.m_fLocalMax;
                fMin = m_oIndicator.m_fLocalMin;
                r.Width -= m_oGraphic.m_nRightScaleWidth + m_oGraphic.m_nLeftScaleWidth;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }


            // Pixels per price unit: a height of 300 over a range of 90..120 gives 10.
            float fYScale = (float)r.Height / (fMax - fMin);
            // The width of one data slot is r.Width / m_nScreenDataPoints, and this is 90% of it.
            // Adding half of it to x centres a point in its slot: a width of 600 with 60 points
            // gives a slot of 10, fXCandle = 9 and an offset of 4.
            float fXCandle = 0.90f*(float)r.Width / (float)m_oGraphic.m_nScreenDataPoints;

            CControlPoint oCP1 = m_arControlPoints[0];
            CControlPoint oCP2 = m_arControlPoints[1];

            // Nothing is drawn until both points have a value.
            if (oCP1.m_fValue == float.MinValue || oCP2.m_fValue == float.MinValue) return;

            // The index is taken relative to the first visible one, using integer division.
            // Example: r.X = 0, width 600, 60 points, index 25 and start 10 give 600*15/60 = 150,
            // plus 4 gives 154.
            int x1 = (int)(fXCandle/2) + r.X + (r.Width*(oCP1.m_nIndex - m_oGraphic.m_nStartIndex)) / m_oGraphic.m_nScreenDataPoints;
            int x2 = (int)(fXCandle/2) + r.X + (r.Width*(oCP2.m_nIndex - m_oGraphic.m_nStartIndex)) / m_oGraphic.m_nScreenDataPoints;
            
            // Keeps the current clip so it can be restored after drawing; drawing is clipped to r.
            Region oSaveClip = g.Clip;
            using (Region oClip = new Region(r))
                g.Clip = oClip;
            Pen oPen = new Pen(m_nColor, m_nWidth);
            Font oFibFont = new Font("Tahoma", 7.0f, FontStyle.Regular);
            SolidBrush oBrush = new SolidBrush(m_nColor);
            float fPriceValue;
            int y;
            string sFibo;
            foreach (float fFiboLevel in arFiboLevels)
            {
                // The 0% and 100% lines are solid and all other levels are dashed.
                if (fFiboLevel == 100 || fFiboLevel == 0)
                {
                    oPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                }else{
                    oPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                }

                // Levels are measured from the right-hand point toward the left-hand one, so 0%
                // lies at the right point. Example: right point at 100 and left at 120 put 38.2%
                // at 100 + 38.2*20/100 = 107.64. When x1 equals x2, point 2 is the origin.
                if (x1 > x2)
                {
                    fPriceValue = oCP1.m_fValue + fFiboLevel * (oCP2.m_fValue - oCP1.m_fValue) / 100;
                }
                else
                {
                    fPriceValue = oCP2.m_fValue + fFiboLevel * (oCP1.m_fValue - oCP2.m_fValue) / 100;
                }
                // Measured up from the bottom: bottom 300, scale 10, price 107.64 and min 90 give
                // 300 - 176 = 124.
                y = r.Bottom - (int)(fYScale * (fPriceValue - fMin));
                // Gives labels such as "38.20%", with the decimal separator of m_oCulture.
                sFibo = fFiboLevel.ToString("F2", m_oCulture) + "%";
                // Each level runs from the leftmost point to the right edge, with its label 10
                // pixels above it.
                g.DrawLine(oPen, x1 > x2 ? x2 : x1, y, r.Right, y);
                g.DrawString(sFibo, oFibFont, oBrush, x1 > x2 ? x2 : x1, y - 10);
            }

            // The black segment joins the two control points at their own prices.
            Pen oBlackPen = new Pen(Color.Black);
            g.DrawLine(
                oBlackPen,
                x1,
                r.Bottom - (int)(fYScale * (oCP1.m_fValue - fMin)),
                x2,
                r.Bottom - (int)(fYScale * (oCP2.m_fValue - fMin)));
            // Restores the clip saved before drawing, then releases the drawing objects.
            g.Clip = oSaveClip;
            oPen.Dispose();
            oFibFont.Dispose();
            oBrush.Dispose();
            oBlackPen.Dispose();
            oSaveClip.Dispose();
        }

        public override void ShowProperties()
        {
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;
            oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            // Shown with nPrecisionDigits decimals, so 2 gives "107.64".
            oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits, m_oCulture);
            oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + nPrecisionDigits, m_oCulture);
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // Values are assigned in order, so a FormatException from float.Parse leaves the
            // width, color and any earlier point fields already changed. The chart is then not
            // redrawn, and the exception is reported instead.
            try
            {
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;
                m_arControlPoints[0].DateTime = oCPDateTime1.Value;
                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox1.Text, m_oCulture);
                m_arControlPoints[1].DateTime = oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = float.Parse(oCPValueTextBox2.Text, m_oCulture);
                // The chart is redrawn before the base handler runs.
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
