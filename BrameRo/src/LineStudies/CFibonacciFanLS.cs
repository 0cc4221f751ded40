/*
 * Implements a Fibonacci fan chart object defined by two control points. Create builds the
 * property page controls, ShowProperties copies the object's color, width and points into them,
 * and OnApplyProperties reads them back and redraws the chart. Create must therefore run before
 * the other two. Draw converts both points to pixels and draws a ray from the left point through
 * each of three level points out to the right edge, labelling each ray. A static counter shared by
 * all instances numbers the default names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
namespace BrameRo.LineStudies
{
    // --- Веер Фибоначчи (FibonacciFan) ---
    public class CFibonacciFanLS : CLineStudy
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
        /// These are percentages of the distance from the first point's value to the second's, and
        /// every one of them produces one ray and one label in Draw.
        /// </summary>
        [XmlIgnore]
        public static System.Single[] arFiboLevels = new float[3] { 38.2f, 50f, 61.8f };

        /// <summary>
        /// This counter is static, so every fan created through the graphic constructor takes the
        /// next number: the first is named with " 1", the second with " 2".
        /// </summary>
        static int m_nCount = 0;
        [XmlIgnore]
        public int Count
        {
            get { return m_nCount; }
            set { m_nCount = value; }
        }

        /// <summary>
        /// The counter is incremented inside the base constructor call, before the name string is
        /// built.
        /// </summary>
        public CFibonacciFanLS(CGraphic oGraphic)
            : base(Program.m_oLocalization.sFibonacciFanLS + " " + (++m_nCount), oGraphic, 0)
        {
            // Exactly two control points are added, and Draw, ShowProperties and OnApplyProperties
            // index them as [0] and [1].
            for (int i = 0; i < 2; i++)
                m_arControlPoints.Add(new CControlPoint(float.MinValue, 0));
        }

        /// <summary>
        /// This parameterless constructor, as used for XML deserialization, adds no control points
        /// and leaves the shared counter unchanged.
        /// </summary>
        public CFibonacciFanLS() { }

        //Форма создания вееров Фибоначчи
        public override void Create()
        {
            base.Create();   // Базовый контрол Form создан с двориком для параметров графического объекта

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

            // !!!!!! Необходимо добавить контролы из формы веера в Page !!!!!!!!!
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

            TimeLabel1.Location = new System.Drawing.Point(17, 26);
            TimeLabel1.Size = new System.Drawing.Size(50, 20);
            TimeLabel1.Text = (Program.m_oLocalization.sTime) + " 1";

            ValueLabel1.Location = new System.Drawing.Point(17, 51);
            ValueLabel1.Size = new System.Drawing.Size(110, 20);
            ValueLabel1.Text = (Program.m_oLocalization.sValue) + " 1";

            TimeLabel2.Location = new System.Drawing.Point(17, 76);
            TimeLabel2.Size = new System.Drawing.Size(50, 20);
            TimeLabel2.Text = (Program.m_oLocalization.sTime) + " 2";

            ValueLabel2.Location = new System.Drawing.Point(17, 101);
            ValueLabel2.Size = new System.Drawing.Size(110, 20);
            ValueLabel2.Text = (Program.m_oLocalization.sValue) + " 2";

            ColorLabel.Location = new System.Drawing.Point(17, 126);
            ColorLabel.Size = new System.Drawing.Size(110, 20);
            ColorLabel.Text = Program.m_oLocalization.sColor;

            LineWidthLabel.Location = new System.Drawing.Point(17, 155);
            LineWidthLabel.Size = new System.Drawing.Size(110, 20);
            LineWidthLabel.Text = Program.m_oLocalization.sLineWidth;

            // !!!!!! Необходимо создать и инициализировать контролы из формы веера !!!!!!!!!
            oCPDateTime1.Location = new System.Drawing.Point(93, 25);
            oCPDateTime1.Size = new System.Drawing.Size(121, 22);
            oCPDateTime1.Format = DateTimePickerFormat.Custom;
            oCPDateTime1.CustomFormat = "dd.MM.yyyy HH:mm";


            oCPValueTextBox1.Location = new System.Drawing.Point(133, 50);
            oCPValueTextBox1.Size = new System.Drawing.Size(81, 22);

            oCPDateTime2.Location = new System.Drawing.Point(93, 75);
            oCPDateTime2.Size = new System.Drawing.Size(121, 22);
            oCPDateTime2.Format = DateTimePickerFormat.Custom;
            oCPDateTime2.CustomFormat = "dd.MM.yyyy HH:mm";

            oCPValueTextBox2.Location = new System.Drawing.Point(133, 100);
            oCPValueTextBox2.Size = new System.Drawing.Size(81, 22);

            // The width range is 1 to 5, so ShowProperties would throw if the stored width lay
            // outside it, since NumericUpDown rejects values beyond Minimum and Maximum.
            oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            oLineWidthUpDown.Minimum = 1;
            oLineWidthUpDown.Maximum = 5;

            oColorBox.Location = new System.Drawing.Point(134, 124);
            oColorBox.Size = new System.Drawing.Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        //Изменение цвета фибоначчи(взящо из нужной формы)
        void oColorBox_Click(object sender, EventArgs e)
        {
            // The picked color only goes into the box; the study's color changes when
            // OnApplyProperties runs.
            ColorDialog oDialog = new ColorDialog();
            oDialog.Color = oColorBox.BackColor;
            if (oDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                oColorBox.BackColor = oDialog.Color;
            }
        }

        //Метод рисования Фибоначчи
        public override void Draw(Graphics g, System.Drawing.Rectangle r)
        {

            base.Draw(g, r);

            // The drawing width is reduced by 3 pixels before any coordinates are computed.
            r.Width -= 3;

            float fLocalMin, fLocalMax;

            // On the main chart the graphic's value range is used; inside an indicator pane that
            // pane's range is used, and the area is narrowed by both scale widths and shifted
            // right past the left scale.
            if (m_oIndicator == null)
            {
                fLocalMax = m_oGraphic.m_fLocalMax;
                fLocalMin = m_oGraphic.m_fLocalMin;
            }
            else
            {
                fLocalMax = m_oIndicator.m_fLocalMax;
                fLocalMin = m_oIndicator.m_fLocalMin;

                r.Width -= m_oGraphic.m_nRightScaleWidth +
                      m_oGraphic.m_nLeftScaleWidth;

                r.Offset(m_oGraphic.m_nLeftScaleWidth, 0);
            }
            ////масштаб- дельта в пискелях, соответствующея единице по Y
            float fCoefY = ((float)r.Height) / (fLocalMax - fLocalMin);
            ////масштаб- дельта в пискелях, соответствующея единице по Х
            float fCoefX = 0.9f * ((float)r.Width) / ((float)m_oGraphic.m_nScreenDataPoints);

            //Контрольные точки каждого уровня фибоначчи)
            CControlPoint oCP1 = m_arControlPoints[0];
            CControlPoint oCP2 = m_arControlPoints[1];
            // Drawing is skipped until both points hold a value other than Single.MinValue.
            if (oCP1.m_fValue == Single.MinValue || oCP2.m_fValue == Single.MinValue)
            {
                return;
            }
            //координаты для рисования линий фибоначчи
            int nX1 , nX2 , nY1 , nY2 ; 

            // The branches order the points so that (nX1, nY1) is always the left point. X comes
            // from integer arithmetic: with nStartIndex 100, 50 screen points, width 200 and index
            // 125, the result is 200*25/50 = 100, plus r.X and half of fCoefX. A value of 1.3 in
            // the range 1.2 to 1.4 with height 200 gives Bottom minus 100.
            if (oCP1.m_nIndex > oCP2.m_nIndex)//если первая точка указана правее второй (выполнить из-за логики после деления на уровни)
            {
                       nX1 = (int)(fCoefX / 2) + r.X + r.Width * (oCP2.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                       nX2 = (int)(fCoefX / 2) + r.X + r.Width * (oCP1.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                       nY1 = r.Bottom - (int)(fCoefY * (oCP2.m_fValue - fLocalMin));
                        nY2 = r.Bottom - (int)(fCoefY * (oCP1.m_fValue - fLocalMin));                
            }
            else////если вторая точка указана правее первой
            {
                       nX1 = (int)(fCoefX / 2) + r.X + r.Width * (oCP1.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                        nX2 = (int)(fCoefX / 2) + r.X + r.Width * (oCP2.m_nIndex - m_oGraphic.m_nStartIndex) / m_oGraphic.m_nScreenDataPoints;
                        nY1 = r.Bottom - (int)(fCoefY * (oCP1.m_fValue - fLocalMin));
                        nY2 = r.Bottom - (int)(fCoefY * (oCP2.m_fValue - fLocalMin));             
            }
            ////сохранение области рисования окна
            Region oClippingRect = g.Clip;
            ////область рисования = окно
            using (Region oClip = new Region(r))
                g.Clip = oClip;
            ////цвет и положение веера
            Pen oPen = new Pen(m_nColor, m_nWidth);

            Font oFibFont = new Font("Tahoma", 7, FontStyle.Regular);
            SolidBrush oBrush = new SolidBrush(m_nColor);
            float fLevelValue;
            int nYLeftFibo;
            String sFibo;
            //// 38.2f, 50f, 61.8f
            foreach (float fFiboLevel in arFiboLevels)
            {
                // Levels are always measured from oCP1 toward oCP2, even when the points were
                // swapped above. For example, with values 1.2 and 1.4, the 38.2 level is 1.2 +
                // 38.2*0.2/100 = 1.2764.
                fLevelValue = oCP1.m_fValue + fFiboLevel * (oCP2.m_fValue - oCP1.m_fValue) / 100;
                ////посчитаем иксы и игрики уровня для линей и текстов
                nYLeftFibo = r.Bottom - (int)(fCoefY * (fLevelValue - fLocalMin));
                //// если точки не лежат на одной вертикали
                if (nX2 != nX1)
                {
                    // This continues the line from (nX1, nY1) through (nX2, level Y) to the right
                    // edge using integer math. The check above avoids division by zero when both
                    // points share a column, and in that case no rays or labels are drawn.
                    int nYRightFibo = nY1 + (r.Right - nX1) * (nYLeftFibo - nY1) / (nX2 - nX1);
                    sFibo = fFiboLevel.ToString("F2", m_oCulture) + "%";
                    g.DrawLine(oPen, nX1, nY1, r.Right, nYRightFibo);
                    // Each label sits at the second point's column, on the level's height.
                    g.DrawString(sFibo, oFibFont, oBrush, nX2, nYLeftFibo);
                }
            }
            ////сам веер
            using (Pen oBlackPen = new Pen(Color.Black))
                g.DrawLine(oBlackPen, nX1,nY1,nX2,nY2);

            // Restoring the saved clip keeps later drawing on this Graphics from being limited to
            // the study's rectangle.
            g.Clip = oClippingRect;
            oClippingRect.Dispose();
            oPen.Dispose();
            oFibFont.Dispose();
            oBrush.Dispose();
        }
        
        public override void ShowProperties()
        {
            oColorBox.BackColor = m_nColor;
            oLineWidthUpDown.Value = m_nWidth;

            // The values are formatted with nPrecisionDigits decimals in the en-US culture,
            // matching the culture OnApplyProperties parses with.
            oCPDateTime1.Value = m_arControlPoints[0].DateTime;
            oCPValueTextBox1.Text = m_arControlPoints[0].m_fValue.ToString("F" + nPrecisionDigits, m_oCulture);

            oCPDateTime2.Value = m_arControlPoints[1].DateTime;
            oCPValueTextBox2.Text = m_arControlPoints[1].m_fValue.ToString("F" + nPrecisionDigits, m_oCulture);
        }
        // событие "кнопка - применить"
        public override void OnApplyProperties(Object sender, EventArgs e)
        {
            // Assignments run in order, so if a value text fails to parse, the fields set before
            // it keep their new values. UpdateGraphic and the base handler are then skipped, and
            // the exception goes to Program.ExceptionMessage.
            try
            {
                m_nWidth = (int)oLineWidthUpDown.Value;
                m_nColor = oColorBox.BackColor;

                m_arControlPoints[0].DateTime = oCPDateTime1.Value;
                m_arControlPoints[0].m_fValue = Single.Parse(oCPValueTextBox1.Text, m_oCulture);

                m_arControlPoints[1].DateTime = oCPDateTime2.Value;
                m_arControlPoints[1].m_fValue = Single.Parse(oCPValueTextBox2.Text, m_oCulture);

                // The chart is redrawn with the new points before the base handler runs.
                m_oGraphic.m_oForm.UpdateGraphic(); //  обновление графика    

                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            } 
        }
    }
}
