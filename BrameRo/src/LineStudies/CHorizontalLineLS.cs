/*
 * Draws a horizontal price level across a chart or indicator pane and offers a properties page for
 * its value, colour and width. The single control point holds the level. Draw converts it to a
 * pixel row using the pane's current local minimum and maximum, paints the line and, on each side
 * scale that has width, a coloured label showing the value. Create builds the page controls,
 * ShowProperties copies the current state into them and OnApplyProperties reads them back and
 * redraws, so Create has to run before the other two.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


namespace BrameRo.LineStudies
{
    //--
    //описывает горизонтальную линию
    public class CHorizontalLineLS : CLineStudy
    {
        /// <summary>
        /// The name takes a class-wide counter that is incremented before use, so the first line is
        /// numbered 1. The control point starts at float.MinValue, the value Draw treats as no
        /// level set.
        /// </summary>
        public CHorizontalLineLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sHorizontalLineLS + " " + (++m_nCount), oGraphic, 0)
        {
            m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        //--
        //конструктор
        public CHorizontalLineLS()
        {
        }

        //--
        //создание
        public override void Create()
        {
            base.Create();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            oLineWidthUpDown = new System.Windows.Forms.NumericUpDown();
            oColorBox = new System.Windows.Forms.PictureBox();
            oCPValueTextBox = new System.Windows.Forms.TextBox();

            Page.Controls.Add(label4);
            Page.Controls.Add(label5);
            Page.Controls.Add(label1);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);
            Page.Controls.Add(oCPValueTextBox);

            label1.Location = new System.Drawing.Point(17, 26);
            label1.Size = new System.Drawing.Size(110, 20);
            label1.Text = Program.m_oLocalization.sValue;

            label4.Location = new System.Drawing.Point(17, 126);
            label4.Size = new System.Drawing.Size(110, 20);
            label4.Text = Program.m_oLocalization.sColor;

            label5.Location = new System.Drawing.Point(17, 155);
            label5.Size = new System.Drawing.Size(110, 20);
            label5.Text = Program.m_oLocalization.sLineWidth;

            oCPValueTextBox.Location = new System.Drawing.Point(133, 25);
            oCPValueTextBox.Size = new System.Drawing.Size(81, 22);
            oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            // Width is limited to 1–5; ShowProperties assigns m_nWidth to Value, and NumericUpDown
            // throws for a value outside Minimum..Maximum, so widths set elsewhere must stay in
            // this range.
            oLineWidthUpDown.Minimum = 1;
            oLineWidthUpDown.Maximum = 5;
            oColorBox.Location = new System.Drawing.Point(134, 124);
            oColorBox.Size = new System.Drawing.Size(80, 22);
            oColorBox.Click += new System.EventHandler(this.oColorBox_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        //--
        //обработчик нажатия на кнопку цвета
        private void oColorBox_Click(object sender, EventArgs e)
        {
            // Only the preview box changes here; m_nColor takes the colour when OnApplyProperties
            // runs, and cancelling the colour dialog leaves the preview as it was.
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

                // For an indicator, the area is shrunk by both scale widths and shifted right past
                // the left scale, so the line spans only the plot between the scales; on the main
                // chart r keeps only the 3-pixel trim.
                r.Width = r.Width - m_oGraphic.m_nRightScaleWidth - m_oGraphic.m_nLeftScaleWidth; ;
                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }

            // Pixels per price unit. Example: r.Height 300 with a local range of 1.0 to 1.2 gives
            // 1500, so a level of 1.1 lands 150 pixels above r.Bottom.
            float fkoefficientYToPixels = r.Height / (fyLocalMax - fyLocalMin);

            //Рисуем линию 
            CControlPoint oControlPoint = m_arControlPoints[0];
            // Nothing is drawn when the level is unset or outside the local range, so a level out
            // of view leaves neither a line nor a scale label.
            if (oControlPoint.m_fValue != float.MinValue && oControlPoint.m_fValue >= fyLocalMin && oControlPoint.m_fValue <= fyLocalMax)
            {
                int ny = r.Bottom - (int)(fkoefficientYToPixels * (oControlPoint.m_fValue - fyLocalMin));
                using (Pen oPen = new Pen(m_nColor, m_nWidth))
                    g.DrawLine(oPen, r.Left, ny, r.Right, ny);

                //Рисуем уровень на шкале если есть эта шкала
                Font oFontLocal = new Font("Tahoma", 7, FontStyle.Regular);
                SolidBrush oBrush = new SolidBrush(m_nColor);
                SolidBrush oWhiteBrush = new SolidBrush(Color.White);

                // Formats with nPrecisionDigits decimals, e.g. "F4" turns 1.1 into "1.1000", in
                // m_oCulture, the same culture OnApplyProperties parses with.
                string sValue = oControlPoint.m_fValue.ToString("F" + nPrecisionDigits.ToString(), m_oCulture);
                SizeF oTextSize = g.MeasureString(sValue, oFontLocal);

                int nHeight = (int)oTextSize.Height;
                if (m_oGraphic.m_nRightScaleWidth != 0)
                {
                    // The label box is as tall as the text, centred vertically on the line, and
                    // fills the right scale's full width starting at r.Right; the left label
                    // mirrors it from r.Left minus the left scale width.
                    g.FillRectangle(oBrush, r.Right, ny - nHeight / 2, m_oGraphic.m_nRightScaleWidth, nHeight);
                    g.DrawString(sValue, oFontLocal, oWhiteBrush, r.Right + 2, ny - nHeight / 2);
                }
                if (m_oGraphic.m_nLeftScaleWidth != 0)
                {
                    g.FillRectangle(oBrush, r.Left - m_oGraphic.m_nLeftScaleWidth, ny - nHeight / 2, m_oGraphic.m_nLeftScaleWidth, nHeight);
                    g.DrawString(sValue, oFontLocal, oWhiteBrush, r.Left - m_oGraphic.m_nLeftScaleWidth + 2, ny - nHeight / 2);
                }
                oFontLocal.Dispose();
                oBrush.Dispose();
                oWhiteBrush.Dispose();
            }
        }

        //--
        //показ окошка со свойствами
        public override void ShowProperties()
        {
            // Requires Create to have run, because these controls are null until then.
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;
            oCPValueTextBox.Text = m_arControlPoints[0].m_fValue.ToString("F"+nPrecisionDigits.ToString(), m_oCulture);
        }

        //--
        //обработчик нажатия на кнопку OK формы свойств
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // Width and colour are stored before the value is parsed. If parsing fails they
                // keep their new values, the level stays unchanged, the redraw and the base call
                // are skipped, and the error goes to Program.ExceptionMessage.
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;
                m_arControlPoints[0].m_fValue = float.Parse(oCPValueTextBox.Text, m_oCulture);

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
        /// Instance accessor over the class-wide counter; setting it changes the number given in
        /// the name of the next horizontal line created.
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
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown oLineWidthUpDown;
        private System.Windows.Forms.PictureBox oColorBox;
        private System.Windows.Forms.TextBox oCPValueTextBox;
    }
}
