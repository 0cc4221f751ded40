/*
 * Draws a Fibonacci expansion study on the main chart or on an indicator pane. Three control
 * points set the shape: the move from point 1 to point 2 is scaled by each level in arFiboLevels
 * and projected from point 3, giving one dashed horizontal line per level. The legs 1–2 and 3–2
 * are drawn in black. Create builds a properties page with a time and a value per point plus
 * colour and width; ShowProperties fills it from the points, and OnApplyProperties parses it back
 * and redraws. Nothing is drawn until all three points have a value.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BrameRo.LineStudies
{
    public class CFibonacciExpancionLS : CLineStudy
    {
        [XmlIgnore]
        public static float[] arFiboLevels = { 61.8f, 100.0f, 161.8f };
        private Label ColorLabel;
        private Label LineWidthLabel;
        private Label TimeLabel1;
        private Label ValueLabel1;
        private Label TimeLabel2;
        private Label ValueLabel2;
        private Label TimeLabel3;
        private Label ValueLabel3;
        private NumericUpDown oLineWidthUpDown;
        private PictureBox oColorBox;
        private DateTimePicker oCPDateTime1;
        private TextBox oCPValueTextBox1;
        private DateTimePicker oCPDateTime2;
        private TextBox oCPValueTextBox2;
        private DateTimePicker oCPDateTime3;
        private TextBox oCPValueTextBox3;
        /// <summary>
        /// Shared by all instances and increased by the main constructor, so each new study gets
        /// the next number in its default name. The Count property reads and writes this shared
        /// counter, not a per-object one.
        /// </summary>
        private static int m_nCount = 0;
        public int Count
        {
            get
            {
                return m_nCount;
            }
            set
            {
                m_nCount = value;
            }
        }
        /// <summary>
        /// float.MinValue marks a point as not yet placed; Draw checks for it and skips drawing.
        /// </summary>
        public CFibonacciExpancionLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sFibonacciExpancionLS + " " + (++m_nCount), oGraphic, 0)
        {
            for (int i = 0; i < 3; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        public CFibonacciExpancionLS()
        {
        }
        public override void Create()
        {
            base.Create();

            this.ColorLabel = new Label();
            this.LineWidthLabel = new Label();

            this.TimeLabel1 = new Label();
            this.ValueLabel1 = new Label();

            this.TimeLabel2 = new Label();
            this.ValueLabel2 = new Label();

            this.TimeLabel3 = new Label();
            this.ValueLabel3 = new Label();

            this.oLineWidthUpDown = new NumericUpDown();
            this.oColorBox = new PictureBox();

            this.oCPDateTime1 = new DateTimePicker();
            this.oCPDateTime2 = new DateTimePicker();
            this.oCPDateTime3 = new DateTimePicker();

            this.oCPValueTextBox1 = new TextBox();
            this.oCPValueTextBox2 = new TextBox();
            this.oCPValueTextBox3 = new TextBox();

            Page.Controls.Add(this.ColorLabel);
            Page.Controls.Add(this.LineWidthLabel);

            Page.Controls.Add(this.TimeLabel1);
            Page.Controls.Add(this.ValueLabel1);

            Page.Controls.Add(this.TimeLabel2);
            Page.Controls.Add(this.ValueLabel2);

            Page.Controls.Add(this.TimeLabel3);
            Page.Controls.Add(this.ValueLabel3);

            Page.Controls.Add(this.oLineWidthUpDown);
            Page.Controls.Add(this.oColorBox);

            Page.Controls.Add(this.oCPDateTime1);
            Page.Controls.Add(this.oCPDateTime2);
            Page.Controls.Add(this.oCPDateTime3);

            Page.Controls.Add(this.oCPValueTextBox1);
            Page.Controls.Add(this.oCPValueTextBox2);
            Page.Controls.Add(this.oCPValueTextBox3);

            // Rows sit 25 pixels apart: time and value for points 1 to 3 run from y 6 to 131, then
            // colour sits at 156 and width at 185.
            this.TimeLabel1.Location = new Point(17, 6);
            this.TimeLabel1.Size = new Size(50, 20);
            this.TimeLabel1.Text = Program.m_oLocalization.sTime + " 1";
            this.ValueLabel1.Location = new Point(17, 31);
            this.ValueLabel1.Size = new Size(110, 20);
            this.ValueLabel1.Text = Program.m_oLocalization.sValue + " 1";

            this.TimeLabel2.Location = new Point(17, 56);
            this.TimeLabel2.Size = new Size(50, 20);
            this.TimeLabel2.Text = Program.m_oLocalization.sTime + " 2";
            this.ValueLabel2.Location = new Point(17, 81);
            this.ValueLabel2.Size = new Size(110, 20);
            this.ValueLabel2.Text = Program.m_oLocalization.sValue + " 2";

            this.TimeLabel3.Location = new Point(17, 106);
            this.TimeLabel3.Size = new Size(50, 20);
            this.TimeLabel3.Text = Program.m_oLocalization.sTime + " 3";
            this.ValueLabel3.Location = new Point(17, 131);
            this.ValueLabel3.Size = new Size(110, 20);
            this.ValueLabel3.Text = Program.m_oLocalization.sValue + " 3";

            this.ColorLabel.Location = new Point(17, 156);
            this.ColorLabel.Size = new Size(110, 20);
            this.ColorLabel.Text = Program.m_oLocalization.sColor;

            this.LineWidthLabel.Location = new Point(17, 185);
            this.LineWidthLabel.Size = new Size(110, 20);
            this.LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;

            this.oCPDateTime1.Location = new Point(93, 5);
            this.oCPDateTime1.Size = new Size(121, 22);
            this.oCPDateTime1.Format = DateTimePickerFormat.Custom;
            this.oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";
            this.oCPValueTextBox1.Location = new Point(133, 30);
            this.oCPValueTextBox1.Size = new Size(81, 22);

            this.oCPDateTime2.Location = new Point(93, 55);
            this.oCPDateTime2.Size = new Size(121, 22);
            this.oCPDateTime2.Format = DateTimePickerFormat.Custom;
            this.oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";
            this.oCPValueTextBox2.Location = new Point(133, 80);
            this.oCPValueTextBox2.Size = new Size(81, 22);

            this.oCPDateTime3.Location = new Point(93, 105);
            this.oCPDateTime3.Size = new Size(121, 22);
            this.oCPDateTime3.Format = DateTimePickerFormat.Custom;
            this.oCPDateTime3.CustomFormat = "dd.MM.yyyy HH:mm";
            this.oCPValueTextBox3.Location = new Point(133, 130);
            this.oCPValueTextBox3.Size = new Size(81, 22);

            this.oLineWidthUpDown.Location = new Point(133, 183);
            this.oLineWidthUpDown.Size = new Size(81, 22);
            this.oLineWidthUpDown.Minimum = 1;
            this.oLineWidthUpDown.Maximum = 5;

            this.oColorBox.Location = new Point(134, 154);
            this.oColorBox.Size = new Size(80, 22);
            this.oColorBox.Click += new EventHandler(oColorBox_Click);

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

        public override void Draw(Graphics g, Rectangle r)
        {
            base.Draw(g, r);
            // The width is narrowed by 3 pixels before any scaling, so level lines stop 3 pixels
            // short of the given right edge.
            r.Width -= 3;

            float fMinValue;
            float fMaxValue;
            // On the main chart the chart's local range is used. On an indicator pane that pane's
            // range is used, and the rectangle shrinks to the plot area between the left and right
            // scales.
            if (m_oIndicator == null)
            {
                fMaxValue = m_oGraphic.m_fLocalMax;
                fMinValue = m_oGraphic.m_fLocalMin;
            }
            else
            {
                fMaxValue = m_oIndicator.m_fLocalMax;
                fMinValue = m_oIndicator.m_fLocalMin;

                r.Width -= m_oGraphic.m_nRightScaleWidth + m_oGraphic.m_nLeftScaleWidth;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }
            // verRatio is pixels per unit of value, and horRatio is the width of one data slot
            // times 0.9; half of horRatio shifts a point toward the middle of its slot.
            float verRatio = (float)r.Height / (fMaxValue - fMinValue);

            float horRatio = (float)0.9 * r.Width / m_oGraphic.m_nScreenDataPoints;

            CControlPoint cp1 = m_arControlPoints[0];
            CControlPoint cp2 = m_arControlPoints[1];
            CControlPoint cp3 = m_arControlPoints[2];

            if (cp1.m_fValue == System.Single.MinValue || cp2.m_fValue == System.Single.MinValue || cp3.m_fValue == System.Single.MinValue)
            {
                return;
            }

            // X uses integer arithmetic. With r.Width 900, 100 screen points and an index 10 past
            // m_nStartIndex, horRatio is 8.1, so x1 = 4 + r.X + 90. Y counts up from r.Bottom:
            // verRatio 2 and a value 15 above fMinValue give r.Bottom - 30.
            int x1 = (int)(horRatio / 2) + r.X + r.Width * (cp1.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
            int x2 = (int)(horRatio / 2) + r.X + r.Width * (cp2.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
            int x3 = (int)(horRatio / 2) + r.X + r.Width * (cp3.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
            int y1 = r.Bottom - (int)(verRatio * (cp1.m_fValue - fMinValue));
            int y2 = r.Bottom - (int)(verRatio * (cp2.m_fValue - fMinValue));
            int y3 = r.Bottom - (int)(verRatio * (cp3.m_fValue - fMinValue));
            // The existing clip is saved and restored at the end, so drawing is limited to r only
            // while this study draws.
            Region oOldRegion = g.Clip;

            using (Region oClip = new Region(r))
                g.Clip = oClip;
            Pen oPen = new Pen(m_nColor, (float)m_nWidth);
            oPen.DashStyle = DashStyle.Dash;
            foreach (float fibolevel in arFiboLevels)
            {
                // Each level is point 3 plus that share of the 1-to-2 move. Points 100, 120 and
                // 110 give 122.36, 130 and 142.36, and each line runs from x1 to the right edge.
                float verValue = cp3.m_fValue + fibolevel * (cp2.m_fValue - cp1.m_fValue) / 100.0f;
                int y = r.Bottom - (int)(verRatio * (verValue - fMinValue));

                g.DrawLine(oPen, x1, y, r.Right, y);

            }

            // The legs always use a fixed black pen, whatever m_nColor is.
            Pen oBlackPen = new Pen(Color.Black);
            g.DrawLine(oBlackPen, x1, y1, x2, y2);
            g.DrawLine(oBlackPen, x3, y3, x2, y2);
            g.Clip = oOldRegion;
            oOldRegion.Dispose();
            oBlackPen.Dispose();
            oPen.Dispose();
        }

        public override void ShowProperties()
        {
            this.oColorBox.BackColor = m_nColor;
            this.oLineWidthUpDown.Value = m_nWidth;
            this.oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            // Values are written with nPrecisionDigits decimals in m_oCulture, the same culture
            // OnApplyProperties parses with, so the text reads back the same.
            this.oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + this.nPrecisionDigits.ToString(), m_oCulture);
            this.oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            this.oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + this.nPrecisionDigits.ToString(), m_oCulture);
            this.oCPDateTime3.Value = m_arControlPoints[2].DateTime;
            this.oCPValueTextBox3.Text = m_arControlPoints[2].m_fValue.ToString("F" + this.nPrecisionDigits.ToString(), m_oCulture);
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // Fields are assigned in order. If a value fails to parse, the width, colour and
                // earlier points have already changed, yet the graphic is not redrawn and
                // base.OnApplyProperties is not called; the error is only reported.
                this.m_nWidth = (int)this.oLineWidthUpDown.Value;
                this.m_nColor = this.oColorBox.BackColor;
                m_arControlPoints[0].DateTime = this.oCPDateTime1.Value;
                m_arControlPoints[0].m_fValue = float.Parse(this.oCPValueTextBox1.Text, m_oCulture);
                m_arControlPoints[1].DateTime = this.oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = float.Parse(this.oCPValueTextBox2.Text,m_oCulture);
                m_arControlPoints[2].DateTime = this.oCPDateTime3.Value;
                m_arControlPoints[2].m_fValue = float.Parse(this.oCPValueTextBox3.Text, m_oCulture);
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
