/*
 * Draws a channel from three control points. Points one and two give a solid trend line. Point
 * three's value shifts a parallel copy of that line up or down, and a dashed midline runs halfway
 * between the two. Create builds the property-page controls, so it must run before ShowProperties
 * or OnApplyProperties, which read and write those controls. ShowProperties copies the study's
 * state into the controls. OnApplyProperties parses the controls back into the study and asks the
 * form to redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace BrameRo.LineStudies
{
    public class CChannelLS : CLineStudy
    {
        Label ColorLabel;
        Label LineWidthLabel;
        Label TimeLabel1;
        Label ValueLabel1;
        Label TimeLabel2;
        Label ValueLabel2;
        Label TimeLabel3;
        Label ValueLabel3;
        NumericUpDown oLineWidthUpDown;
        PictureBox oColorBox;
        DateTimePicker oCPDateTime1;
        TextBox oCPValueTextBox1;
        DateTimePicker oCPDateTime2;
        TextBox oCPValueTextBox2;
        DateTimePicker oCPDateTime3;
        TextBox oCPValueTextBox3;

        /// <summary>
        /// The property is per instance, but it reads and writes the static counter, so setting it
        /// on any instance changes the numbering for all channels.
        /// </summary>
        public int Count
        {
            get { return m_nCount; }
            set { m_nCount = value; }
        }
        static int m_nCount = 0;

        /// <summary>
        /// The counter is pre-incremented, so the first channel created is named with 1, the second
        /// with 2.
        /// </summary>
        public CChannelLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sChannelLS + " " + (++m_nCount), oGraphic, 0)
        {
            // Draw reads exactly indexes 0, 1 and 2, so three points are added here; Draw does
            // nothing while any point's value is still float.MinValue.
            for (int i = 0; i < 3; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        /// <summary>
        /// This constructor adds no control points and leaves the counter unchanged.
        /// </summary>
        public CChannelLS()
        {
        }
        public override void Create()
        {
            // base.Create runs first because the controls below are added to this.Page.
            base.Create();

            ColorLabel = new Label();
            LineWidthLabel = new Label();
            TimeLabel1 = new Label();
            ValueLabel1 = new Label();
            TimeLabel2 = new Label();
            ValueLabel2 = new Label();
            TimeLabel3 = new Label();
            ValueLabel3 = new Label();
            oLineWidthUpDown = new NumericUpDown();
            oColorBox = new PictureBox();
            oCPDateTime1 = new DateTimePicker();
            oCPDateTime2 = new DateTimePicker();
            oCPDateTime3 = new DateTimePicker();
            oCPValueTextBox1 = new TextBox();
            oCPValueTextBox2 = new TextBox();
            oCPValueTextBox3 = new TextBox();
           
            this.Page.Controls.Add(ColorLabel);
            this.Page.Controls.Add(LineWidthLabel);
            this.Page.Controls.Add(TimeLabel1);
            this.Page.Controls.Add(ValueLabel1);
            this.Page.Controls.Add(TimeLabel2);
            this.Page.Controls.Add(ValueLabel2);
            this.Page.Controls.Add(TimeLabel3);
            this.Page.Controls.Add(ValueLabel3);
            this.Page.Controls.Add(oLineWidthUpDown);
            this.Page.Controls.Add(oColorBox);
            this.Page.Controls.Add(oCPDateTime1);
            this.Page.Controls.Add(oCPDateTime2);
            this.Page.Controls.Add(oCPDateTime3);
            this.Page.Controls.Add(oCPValueTextBox1);
            this.Page.Controls.Add(oCPValueTextBox2);
            this.Page.Controls.Add(oCPValueTextBox3);
            
            // Rows are spaced 25 pixels apart; labels sit at x 17, date pickers at x 93, and value
            // boxes at x 133.
            TimeLabel1.Location = new Point(17, 6);
            TimeLabel1.Size = new Size(50, 20);
            TimeLabel1.Text = Program.m_oLocalization.sTime + " 1";
            ValueLabel1.Location = new Point(17, 31);
            ValueLabel1.Size = new Size(110, 20);
            ValueLabel1.Text = Program.m_oLocalization.sValue + " 1";

            TimeLabel2.Location = new Point(17, 56);
            TimeLabel2.Size = new Size(50, 20);
            TimeLabel2.Text = Program.m_oLocalization.sTime + " 2";
            ValueLabel2.Location = new Point(17, 81);
            ValueLabel2.Size = new Size(110, 20);
            ValueLabel2.Text = Program.m_oLocalization.sValue + " 2";

            TimeLabel3.Location = new Point(17, 106);
            TimeLabel3.Size = new Size(50, 20);
            TimeLabel3.Text = Program.m_oLocalization.sTime + " 3";
            ValueLabel3.Location = new Point(17, 131);
            ValueLabel3.Size = new Size(110, 20);
            ValueLabel3.Text = Program.m_oLocalization.sValue + " 3";

            ColorLabel.Location = new Point(17, 156);
            ColorLabel.Size = new Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;
            LineWidthLabel.Location = new Point(17, 185);
            LineWidthLabel.Size = new Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;
           
            oCPDateTime1.Location = new Point(93, 5);
            oCPDateTime1.Size = new Size(121, 22);
            oCPDateTime1.Format = DateTimePickerFormat.Custom;
            oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";
            oCPValueTextBox1.Location = new Point(133, 30);
            oCPValueTextBox1.Size = new Size(81, 22);
            
            oCPDateTime2.Location = new Point(93, 55);
            oCPDateTime2.Size = new Size(121, 22);
            oCPDateTime2.Format = DateTimePickerFormat.Custom;
            oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";
            oCPValueTextBox2.Location = new Point(133, 80);
            oCPValueTextBox2.Size = new Size(81, 22);

            oCPDateTime3.Location = new Point(93, 105);
            oCPDateTime3.Size = new Size(121, 22);
            oCPDateTime3.Format = DateTimePickerFormat.Custom;
            oCPDateTime3.CustomFormat = "dd.MM.yyyy HH:mm";
            oCPValueTextBox3.Location = new Point(133, 130);
            oCPValueTextBox3.Size = new Size(81, 22);

            oLineWidthUpDown.Location = new Point(133, 183);
            oLineWidthUpDown.Size = new Size(81, 22);
            // Values outside 1 to 5 are rejected by NumericUpDown, so ShowProperties throws if
            // m_nWidth lies outside that range.
            oLineWidthUpDown.Minimum = 1;
            oLineWidthUpDown.Maximum = 5;
            
            oColorBox.Location = new Point(134, 154);
            oColorBox.Size = new Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        /// <summary>
        /// The dialog opens with the box's current color and changes the box only on OK; m_nColor
        /// takes the new color only when OnApplyProperties runs.
        /// </summary>
        private void oColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog oDialog = new ColorDialog();
            oDialog.Color = oColorBox.BackColor;

            if (oDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                oColorBox.BackColor = oDialog.Color;
            }
        }

        public override void Draw(Graphics g, System.Drawing.Rectangle r)
        {
            base.Draw(g, r);
            
            r.Width -= 3;
            float fLocalMin, fLocalMax;

            // With no indicator, the main graphic's value range is used. With an indicator, that
            // indicator's range is used, and r is narrowed by both scale widths and shifted right
            // past the left scale.
            if (m_oIndicator == null)
            {
                fLocalMax = m_oGraphic.m_fLocalMax;
                fLocalMin = m_oGraphic.m_fLocalMin;
            }
            else
            {
                fLocalMax = m_oIndicator.m_fLocalMax;
                fLocalMin = m_oIndicator.m_fLocalMin;
                r.Width -= (m_oGraphic.m_nRightScaleWidth + m_oGraphic.m_nLeftScaleWidth);
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }

            float fVertRatio = ((float)r.Height) / (fLocalMax - fLocalMin);
            // Each data point owns a slot of r.Width / m_nScreenDataPoints pixels. Adding half of
            // 90% of that slot centers x on the bar. For example, width 600 with 60 points gives a
            // slot of 10, fBoxW 9, and an offset of 4.
            float fBoxW = 0.9f * r.Width / m_oGraphic.m_nScreenDataPoints;

            CControlPoint oCP1 = m_arControlPoints[0];
            CControlPoint oCP2 = m_arControlPoints[1];
            CControlPoint oCP3 = m_arControlPoints[2];             
                     
            // The method returns before the clip is changed, so nothing needs restoring on this
            // path.
            if (oCP1.m_fValue == float.MinValue
                || oCP2.m_fValue == float.MinValue
                || oCP3.m_fValue == float.MinValue)
                return;

            int nX1, nY1, nX2, nY2;
            // Only points one and two set x; point three contributes just its value. The integer
            // math truncates: with r.Width 600, index 25, start 20 and 60 points, x is r.X + 4 +
            // 50.
            nX1 = (int)(fBoxW / 2) + r.X + r.Width * (oCP1.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
            nX2 = (int)(fBoxW / 2) + r.X + r.Width * (oCP2.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
            
            // Screen y grows downward, so the value's offset above fLocalMin is scaled and
            // subtracted from r.Bottom. For example, height 200 over range 10 to 20 gives a ratio
            // of 20, so value 15 sits 100 pixels above the bottom.
            nY1 = r.Bottom - (int)(fVertRatio * (oCP1.m_fValue - fLocalMin));
            nY2 = r.Bottom - (int)(fVertRatio * (oCP2.m_fValue - fLocalMin));
            int nY3 = r.Bottom - (int)(fVertRatio * (oCP3.m_fValue - fLocalMin));

            // Lines are clipped to r so segments reaching past the plot area are cut; the previous
            // clip is restored after drawing.
            Region oOldClip = g.Clip;
            using (Region oClip = new Region(r))
                g.Clip = oClip;

            Pen oPen = new Pen(m_nColor, m_nWidth);
            
            // dY is how far point three lies below point two in pixels. For example, nY2 100 and
            // nY3 140 give dY 40, so the parallel line is 40 pixels lower. The midline is offset
            // by dY / 2, an integer division that rounds toward zero, here 20.
            int dY = nY3 - nY2;     
            g.DrawLine(oPen, nX1, nY1, nX2, nY2);
            g.DrawLine(oPen, nX1, nY1 + dY, nX2, nY2 + dY);

            // The same pen is reused, so the dash style is set only after both solid lines are
            // drawn.
            oPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            g.DrawLine(oPen, nX1, nY1 + dY / 2, nX2, nY2 + dY / 2);

            g.Clip = oOldClip;
            oOldClip.Dispose();
            oPen.Dispose();
        }
        public override void ShowProperties()
        {
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;
            oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            // Values are formatted with m_oCulture, the same culture OnApplyProperties uses when
            // parsing, so the text reads back as the same number.
            oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
            oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
            oCPDateTime3.Value = m_arControlPoints[2].DateTime;
            oCPValueTextBox3.Text = m_arControlPoints[2].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
        }
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // Fields are assigned in order. If a parse fails, the earlier fields keep their new
            // values, the later ones are unchanged, and neither the redraw nor
            // base.OnApplyProperties runs. For example, "abc" in value box 2 leaves width, color,
            // point one and point two's time updated.
            try
            {
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;
                m_arControlPoints[0].DateTime = oCPDateTime1.Value;
                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox1.Text, m_oCulture);
                m_arControlPoints[1].DateTime = oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = float.Parse(oCPValueTextBox2.Text, m_oCulture);
                m_arControlPoints[2].DateTime = oCPDateTime3.Value;
                m_arControlPoints[2].m_fValue = float.Parse(oCPValueTextBox3.Text, m_oCulture);

                // The graphic is redrawn with the new values before the base class handles the
                // apply.
                m_oGraphic.m_oForm.UpdateGraphic();

                base.OnApplyProperties(sender, e);
            }
            catch(Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }
    }
}
