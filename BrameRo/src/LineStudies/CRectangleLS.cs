/*
 * Draws a rectangle study between two control points, either on the price chart or in an indicator
 * area, and provides a property page to edit it. The constructor adds two control points with no
 * value, so Draw shows nothing until both values are set. Create builds the page controls,
 * ShowProperties copies the fields into them, and OnApplyProperties parses them back, moves the
 * points and redraws. Create must run before the other two, because only Create makes the controls
 * they use. Draw converts each point's bar index and value to pixels using the price range of the
 * chart or of the indicator, then draws the rectangle clipped to that area.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace BrameRo.LineStudies
{
    /// <summary>
    /// Класс инкапсулирует прямоугольник поинтера
    /// </summary>
    public class CRectangleLS : CLineStudy
    {
        private Label ColorLabel;
        private Label LineWidthLabel;
        private Label TimeLabel1;
        private Label ValueLabel1;
        private Label TimeLabel2;
        private Label ValueLabel2;

        private NumericUpDown oLineWidthUpDown;
        private PictureBox oColorBox;

        private DateTimePicker oCPDateTime1;
        private TextBox oCPValueTextBox1;

        private DateTimePicker oCPDateTime2;
        private TextBox oCPValueTextBox2;

        /// <summary>
        /// Static, so the count is shared by every rectangle through the instance Count property.
        /// </summary>
        private static int m_nCount;

        /// <summary>
        /// Exposes the static counter through an instance, so setting it on any rectangle changes
        /// the numbering for every rectangle created after it.
        /// </summary>
        public int Count
        {
            get { return CRectangleLS.m_nCount; }
            set { CRectangleLS.m_nCount = value; }
        }
        /// <summary>
        /// The pre-increment numbers names from 1. After two rectangles have been made, the third
        /// is named with " 3".
        /// </summary>
        public CRectangleLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sRectangleLS + " " + (++m_nCount), oGraphic, 0)
        {
            // Both points start at value float.MinValue and index 0. Setting the index also sets
            // each point's DateTime to the time of bar 0.
            for (int i = 0; i < 2; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        /// <summary>
        /// Leaves the counter alone and adds no control points. Draw reads m_arControlPoints[0] and
        /// [1], so both must be filled before this object is drawn.
        /// </summary>
        public CRectangleLS()
        {
        }

        /// <summary>
        /// Builds the property page controls; base.Create must run first so that Page exists.
        /// </summary>
        public override void  Create()
        {
 	        base.Create();

            // New controls are made on every call, so the fields always refer to the controls on
            // the current Page.
            ColorLabel = new Label();
            LineWidthLabel = new Label();
            TimeLabel1 = new Label();
            ValueLabel1 = new Label();
            TimeLabel2 = new Label();
            ValueLabel2 = new Label();

            oLineWidthUpDown = new NumericUpDown();
            oColorBox = new PictureBox();
            oCPDateTime1 = new DateTimePicker();
            oCPDateTime2 = new DateTimePicker();
            oCPValueTextBox1 = new TextBox();
            oCPValueTextBox2 = new TextBox();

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

            // Labels sit at x 17 and editors at x 93 or 133, with rows about 25 px apart; the
            // labels match the editors row by row.
            TimeLabel1.Location = new Point(17, 26);
            TimeLabel1.Size = new Size(50, 20);
            TimeLabel1.Text = Program.m_oLocalization.sTime + " 1";

            ValueLabel1.Location = new Point(17, 51);
            ValueLabel1.Size = new Size(110, 20);
            ValueLabel1.Text = Program.m_oLocalization.sValue + " 1";

            TimeLabel2.Location = new Point(17, 76);
            TimeLabel2.Size = new Size(50, 20);
            TimeLabel2.Text = Program.m_oLocalization.sTime + " 2";

            ValueLabel2.Location = new Point(17, 101);
            ValueLabel2.Size = new Size(110, 20);
            ValueLabel2.Text = Program.m_oLocalization.sValue + " 2";

            ColorLabel.Location = new Point(17, 126);
            ColorLabel.Size = new Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;

            LineWidthLabel.Location = new Point(17, 155);
            LineWidthLabel.Size = new Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;

            oCPDateTime1.Location = new Point(93, 25);
            oCPDateTime1.Size = new Size(121, 22);
            oCPDateTime1.Format = DateTimePickerFormat.Custom;
            oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";

            // Stays empty until ShowProperties writes the current value into it.
            oCPValueTextBox1.Location = new Point(133, 50);
            oCPValueTextBox1.Size = new Size(81, 22);
            

            oCPDateTime2.Location = new Point(93, 75);
            oCPDateTime2.Size = new Size(121, 22);
            oCPDateTime2.Format = DateTimePickerFormat.Custom;
            oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox2.Location = new Point(133, 100);
            oCPValueTextBox2.Size = new Size(81, 22);

            oLineWidthUpDown.Location = new Point(133, 153);
            oLineWidthUpDown.Size = new Size(81, 22);
            oLineWidthUpDown.Minimum = 1;
            // Limits the line width the user can apply to 1 through 5.
            oLineWidthUpDown.Maximum = 5;



             oColorBox.Location = new Point(134, 124);
             oColorBox.Size = new Size(80, 22);
             oColorBox.Click += new EventHandler(oColorBox_Click);

              // Resumes layout without forcing an immediate layout pass.
              m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        /// <summary>
        /// Вызов диалога выбора цвета
        /// </summary>
        private void oColorBox_Click(object sender, EventArgs e)
        {
            // The dialog starts from the box's current colour. The choice only changes the box; it
            // reaches m_nColor when OnApplyProperties copies it.
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = oColorBox.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                oColorBox.BackColor = oColorDialog.Color;
            }
        }

        /// <summary>
        /// Отображение линии поинтера
        /// </summary>
        /// <param name="g"></param>
        /// <param name="r"></param>
        public override void Draw(Graphics g, Rectangle r)
        {
            // Reduces the width only after the base drawing has used the full rectangle.
            base.Draw(g, r);
       
            // Keeps the right edge of the rectangle inside the drawing area.
            r.Width -= 3;
            float fLocalMax, fLocalMin;
            // With no indicator, the rectangle belongs to the symbol area and uses the chart's
            // shared range.
            if (m_oIndicator == null)
            {
                fLocalMax = m_oGraphic.m_fLocalMax;
                fLocalMin = m_oGraphic.m_fLocalMin;
            }
            else
            {
                fLocalMax = m_oIndicator.m_fLocalMax;
                fLocalMin = m_oIndicator.m_fLocalMin;

                // Indicator areas include the side scales, so the plot area is narrowed and
                // shifted past the left scale.
                r.Width -= m_oGraphic.m_nRightScaleWidth + m_oGraphic.m_nLeftScaleWidth;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }

            // No guard for equal bounds, unlike CIndicatorLine.Draw.
            float fScale = ((float)r.Height) / (fLocalMax - fLocalMin);
            // Example: r.X 0, width 900, 100 points, start index 50. A point at index 60 gives x =
            // 4 + 900 * 10 / 100 = 94.
            float fDataSize = 0.9f * ((float)r.Width) / m_oGraphic.m_nScreenDataPoints;

            CControlPoint oControlPoint1 = m_arControlPoints[0];
            CControlPoint oControlPoint2 = m_arControlPoints[1];
            // A value of float.MinValue means the point was never placed. Returning here also
            // avoids reading m_nIndex, which is only looked up for points that have a value.
            if (oControlPoint1.m_fValue == float.MinValue || oControlPoint2.m_fValue == float.MinValue)//потому что линия начинается из-за пределов экрана
            {
                return;
            }
            // Drawn if either corner is on screen; the clip below trims the parts that fall
            // outside.
            if (oControlPoint1.m_nIndex >= m_oGraphic.m_nStartIndex &&
                oControlPoint1.m_nIndex < (m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints) ||
                oControlPoint2.m_nIndex >= m_oGraphic.m_nStartIndex &&
                oControlPoint2.m_nIndex < (m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints))
            {
                // Both points use the same slot width and offset, so the corners line up with the
                // bar centres of the indicator lines.
                int nX = ((int)(fDataSize / 2f)) + r.X + r.Width*(oControlPoint1.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                int nX2 = ((int)(fDataSize / 2f)) + r.X + r.Width * (oControlPoint2.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                // The y axis is inverted: fLocalMin maps to r.Bottom and fLocalMax to r.Top.
                // Example: height 200 and a range of 10 to 20 give a scale of 20, so a value of 15
                // lands 100 px above the bottom.
                int nY = r.Bottom - (int)(fScale * (oControlPoint1.m_fValue - fLocalMin));
                int nY2 = r.Bottom - (int)(fScale * (oControlPoint2.m_fValue - fLocalMin));
                // The old clip is kept and restored so later drawing is not limited to this
                // rectangle.
                Region oSaveClip = g.Clip;
                // The clip is the plot rectangle after the width and offset changes above, so a
                // corner that lies off screen is trimmed at the edge.
                using (Region oClip = new Region(r))
                    g.Clip = oClip;
                // The corners can come in any order, so the top-left is taken with Min and the
                // size with Abs to keep the width and height non-negative.
                using (Pen oPen = new Pen(m_nColor, m_nWidth))
                    g.DrawRectangle(oPen, Math.Min(nX, nX2), Math.Min(nY, nY2), Math.Abs(nX2-nX), Math.Abs(nY2-nY));
                g.Clip = oSaveClip;
                oSaveClip.Dispose();
            }            
        }

        /// <summary>
        /// Сохраняет свойства в соответствующих полях
        /// </summary>
        public override void ShowProperties()
        {
            // Fills the controls from the current fields; Create must have made them first.
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;

            oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            // Formatted with the same culture that OnApplyProperties uses to parse, so the text
            // round-trips.
            oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);

            oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // A parse failure is reported, and the fields assigned before it keep their new
            // values.
            try
            {
                // The colour comes from the box, which oColorBox_Click updates when the user picks
                // one.
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;

                // Setting DateTime also recomputes the cached bar index through GetIndexByTime, so
                // Draw uses the new position at once.
                m_arControlPoints[0].DateTime = oCPDateTime1.Value;
                // The text is parsed with m_oCulture, so the decimal separator must match that
                // culture. If the second value fails to parse, the width, colour and first point
                // have already changed, but no redraw or base handler runs.
                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox1.Text, m_oCulture);

                m_arControlPoints[1].DateTime = oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = float.Parse(oCPValueTextBox2.Text, m_oCulture);

                // Redraws before the base handler runs.
                m_oGraphic.m_oForm.UpdateGraphic();

                // Runs only after both values have parsed and the chart has been redrawn.
                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }
    }
}
