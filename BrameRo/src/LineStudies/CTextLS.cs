/*
 * Places a text label at one chart point and offers a properties page for its time, value, text,
 * colour and font size. The single control point carries a bar index and a price. Draw turns the
 * index into an x position among the visible bars and the price into a y position, then draws
 * m_sText there, clipped to the plot area. Here m_nWidth serves as the font size in points rather
 * than a line width. Create has to run before ShowProperties or OnApplyProperties, which copy
 * state into and out of its controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace BrameRo.LineStudies
{
    //--
    //описывает текстовую метку
    public class CTextLS : CLineStudy
    {
        /// <summary>
        /// The name uses this class's own counter, separate from other line-study types. The
        /// control point starts unset (float.MinValue), which Draw skips.
        /// </summary>
        public CTextLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sTextLS + " " + (++m_nCount), oGraphic, 0)
        {
            // the font size control starts at 3
            m_nWidth = 8;
            m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        //--
        //конструктор
        public CTextLS()
        {
        }

        //--
        //создание
        public override void Create()
        {
            base.Create();
            ColorLabel = new Label();
            LineWidthLabel = new Label();
            TimeLabel = new Label();
            ValueLabel = new Label();
            TextLabel = new Label();
            oLineWidthUpDown = new NumericUpDown();
            oColorBox = new PictureBox();
            oCPDateTime = new DateTimePicker();
            oCPValueTextBox = new TextBox();
            oTextValueTextBox = new TextBox();

            Page.Controls.Add(ColorLabel);
            Page.Controls.Add(LineWidthLabel);
            Page.Controls.Add(TimeLabel);
            Page.Controls.Add(ValueLabel);
            Page.Controls.Add(TextLabel);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);
            Page.Controls.Add(oCPDateTime);
            Page.Controls.Add(oCPValueTextBox);
            Page.Controls.Add(oTextValueTextBox);

            TimeLabel.Location = new Point(17, 26);
            TimeLabel.Size = new Size(50, 20);
            TimeLabel.Text = Program.m_oLocalization.sTime;

            ValueLabel.Location = new Point(17, 51);
            ValueLabel.Size = new Size(110, 20);
            ValueLabel.Text = Program.m_oLocalization.sValue;

            TextLabel.Location = new Point(17, 76);
            TextLabel.Size = new Size(50, 20);
            TextLabel.Text = Program.m_oLocalization.sTextLS;

            ColorLabel.Location = new Point(17, 126);
            ColorLabel.Size = new Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;

            LineWidthLabel.Location = new Point(17, 155);
            LineWidthLabel.Size = new Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sFontWidth;

            oCPDateTime.Location = new Point(93, 25);
            oCPDateTime.Size = new Size(121, 22);
            oCPDateTime.Format = DateTimePickerFormat.Custom;
            oCPDateTime.CustomFormat = "dd.MM.yyyy HH:mm";
            oCPValueTextBox.Location = new Point(133, 50);
            oCPValueTextBox.Size = new Size(81, 22);
            oTextValueTextBox.Location = new Point(133, 75);
            oTextValueTextBox.Size = new Size(81, 22);
            oLineWidthUpDown.Location = new Point(133, 153);
            oLineWidthUpDown.Size = new Size(81, 22);
            // Font size is limited to 3–30; ShowProperties assigns m_nWidth to this control, and
            // NumericUpDown throws for a value outside that range.
            oLineWidthUpDown.Minimum = 3;
            oLineWidthUpDown.Maximum = 30;
            oColorBox.Location = new Point(134, 124);
            oColorBox.Size = new Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        //--
        //обработчик нажатия на кнопку цвета
        private void oColorBox_Click(object sender, EventArgs e)
        {
            // Only the preview box changes; m_nColor takes the new colour in OnApplyProperties.
            ColorDialog oDialog = new ColorDialog();

            oDialog.Color = oColorBox.BackColor;
            if (oDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) != DialogResult.OK)
            {
                return;
            }
            oColorBox.BackColor = oDialog.Color;
        }

        //--
        //отрисовка "в данный момент" (для графический объектов это не обязательно - все можно про рисовывать в OnPaint)
        public override void Draw(Graphics g, Rectangle r)
        {
            base.Draw(g, r);

            r.Width = r.Width - 3;

            float fyLocalMax;
            float fyLocalMin;

            if (m_oIndicator == null)
            {
                //линия рисуется на графике
                fyLocalMax = m_oGraphic.m_fLocalMax;
                fyLocalMin = m_oGraphic.m_fLocalMin;
            }
            else
            {
                //линия рисуется на индикаторе
                fyLocalMax = m_oIndicator.m_fLocalMax;
                fyLocalMin = m_oIndicator.m_fLocalMin;

                r.Width = r.Width - m_oGraphic.m_nRightScaleWidth - m_oGraphic.m_nLeftScaleWidth; ;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }

            float fkoefficientYToPixels = r.Height / (fyLocalMax - fyLocalMin);
            // One bar slot's width scaled by 0.9; only half of it is used, as an offset into the
            // slot. Example: r.Width 900 over 100 screen points gives 8.1, so the text starts 4
            // pixels into its slot.
            float fkoefficientXToPixels = 0.9f * r.Width / m_oGraphic.m_nScreenDataPoints;

            //Рисуем текст 
            CControlPoint oControlPoint = m_arControlPoints[0];
            if (oControlPoint.m_fValue == float.MinValue)
            {
                return;
            }

            // Only indexes from m_nStartIndex up to, but not including, m_nStartIndex +
            // m_nScreenDataPoints are drawn; a label anchored outside that window is skipped.
            if (oControlPoint.m_nIndex >= m_oGraphic.m_nStartIndex && oControlPoint.m_nIndex < m_oGraphic.m_nStartIndex + m_oGraphic.m_nScreenDataPoints)
            {
                // x is the slot's left edge plus the half-slot offset: with r.X 0, r.Width 900,
                // 100 screen points and the anchor 10 bars after the start, nx = 4 + 90 = 94. y
                // uses the same price-to-pixel scaling as the horizontal line, and the text's
                // top-left corner sits at (nx, ny).
                int nx = (int)(fkoefficientXToPixels / 2) + r.X + (r.Width * (oControlPoint.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints);
                int ny = r.Bottom - (int)(fkoefficientYToPixels * (oControlPoint.m_fValue - fyLocalMin));
                {
                    // Clips to r so text that runs past the plot does not paint over the scales.
                    // The earlier clip is put back afterwards, so later drawing on the same
                    // Graphics is unaffected, and the saved region is then disposed.
                    Region oSaveArea = g.Clip;
                    using (Region oClip = new Region(r))
                        g.Clip = oClip;
                    using (Font oFontLocal = new Font("Tahoma", m_nWidth, FontStyle.Regular))
                    using (SolidBrush oBrush = new SolidBrush(m_nColor))
                        g.DrawString(m_sText, oFontLocal, oBrush, nx, ny);
                    g.Clip = oSaveArea;
                    oSaveArea.Dispose();
                }
            }
        }

        //--
        //показ окошка со свойствами
        public override void ShowProperties()
        {
            // DateTimePicker rejects dates outside its MinDate..MaxDate, so the control point's
            // DateTime must fall in that range when the page is shown.
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;
            oCPDateTime.Value = m_arControlPoints[0].DateTime;
            oCPValueTextBox.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
            oTextValueTextBox.Text = m_sText;
        }

        //--
        //обработчик нажатия на кнопку OK формы свойств
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;
                // Width, colour and time are written before the value is parsed. A parse failure
                // leaves them applied while the value and text stay unchanged, skips the redraw
                // and the base call, and reports the error through Program.ExceptionMessage.
                m_arControlPoints[0].DateTime = oCPDateTime.Value;

                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox.Text, m_oCulture);
                m_sText = oTextValueTextBox.Text;

                m_oGraphic.m_oForm.UpdateGraphic();
                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }

        //--
        //число созданных линий данного класса
        private static int m_nCount;
        /// <summary>
        /// Instance accessor over this class's static counter; setting it changes the number in the
        /// next text label's name.
        /// </summary>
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

        //-----------------------------------------------------------
        //контролы для задания параметров объекта
        private Label ColorLabel;
        private Label LineWidthLabel;
        private Label TimeLabel;
        private Label ValueLabel;
        private Label TextLabel;
        private NumericUpDown oLineWidthUpDown;
        private PictureBox oColorBox;
        private DateTimePicker oCPDateTime;
        private TextBox oCPValueTextBox;
        private TextBox oTextValueTextBox;

        //текст
        public string m_sText = "Text";
    }
}
