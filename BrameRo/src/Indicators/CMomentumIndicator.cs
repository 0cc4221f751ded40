/*
 * Computes a momentum indicator drawn in its own pane, with a blue reference line at 100. Each
 * value is 100 + 100 * (price - earlier price) / price, where the earlier price lies
 * m_nAverangingPeriod candles back and comes from the chosen candle field. ShowProperties loads
 * the period, field, colour and width controls, and OnApplyProperties copies them back before the
 * base class recalculates and redraws. CalculateData fills the whole line, and CalculateLastValue
 * updates only its end.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo.Indicators
{
    public class CMomentumIndicator : CIndicator
    {
        /// <summary>
        /// Number of candles between the two compared prices; default 20.
        /// </summary>
        public int m_nAverangingPeriod = 20;
        /// <summary>
        /// Candle price that is compared; its numeric value doubles as the combo box index.
        /// </summary>
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;

        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        NumericUpDown oAverangingPeriodUpDown;
        ComboBox oSourceFieldComboBox;
        NumericUpDown oLineWidthUpDown;
        PictureBox oColorBox;

        public CMomentumIndicator() { }

        /// <summary>
        /// Runs after the base constructor has already called Create; the precision of 2 set here
        /// replaces the default of 4.
        /// </summary>
        public CMomentumIndicator(CGraphic oGraphic)
            : base("Momentum", oGraphic, false)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines[0].AddHorisontalLine(100.0f);
            m_arIndicatorLines[0].m_nHorisontalLinesColor = Color.Blue;
            m_nPrecisionDigits = 2;
        }

        public override void Create()
        {
            base.Create();

            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();

            oAverangingPeriodUpDown = new NumericUpDown();
            oSourceFieldComboBox = new ComboBox();
            oLineWidthUpDown = new NumericUpDown();
            oColorBox = new PictureBox();

            Page.Controls.Add(label2);
            Page.Controls.Add(label3);
            Page.Controls.Add(label4);
            Page.Controls.Add(label5);

            Page.Controls.Add(oSourceFieldComboBox);
            Page.Controls.Add(oAverangingPeriodUpDown);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);

            label2.Location = new Point(17, 41);
            label2.Size = new Size(110, 20);
            label2.Text = Program.m_oLocalization.sAverangingPeriod;

            label3.Location = new Point(17, 97);
            label3.Size = new Size(110, 20);
            label3.Text = Program.m_oLocalization.sSourceField;

            label4.Location = new Point(17, 126);
            label4.Size = new Size(110, 20);
            label4.Text = Program.m_oLocalization.sColor;

            label5.Location = new Point(17, 155);
            label5.Size = new Size(110, 20);
            label5.Text = Program.m_oLocalization.sLineWidth;

            oAverangingPeriodUpDown.Location = new Point(133, 39);
            oAverangingPeriodUpDown.Size = new Size(81, 22);
            // A period of 0 is accepted and compares each candle with itself, giving 100.
            oAverangingPeriodUpDown.Minimum = 0;
            oAverangingPeriodUpDown.Maximum = 9999;

            oSourceFieldComboBox.Location = new Point(133, 95);
            oSourceFieldComboBox.Size = new Size(100, 22);
            oSourceFieldComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item order must match the SOURCE_FIELD values, since the selected index and the enum
            // are cast to each other.
            oSourceFieldComboBox.Items.Add("Open");
            oSourceFieldComboBox.Items.Add("High");
            oSourceFieldComboBox.Items.Add("Low");
            oSourceFieldComboBox.Items.Add("Close");

            oLineWidthUpDown.Location = new Point(133, 153);
            oLineWidthUpDown.Size = new Size(81, 22);
            oLineWidthUpDown.Minimum = 1;
            oLineWidthUpDown.Maximum = 5;

            oColorBox.Location = new Point(134, 124);
            oColorBox.Size = new Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);

            // Resumes the layout suspended in base Create once this page's controls are added.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// The chosen colour reaches the line only when Apply is pressed; cancelling keeps the old
        /// colour.
        /// </summary>
        void oColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = oColorBox.BackColor;
            if (cd.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                oColorBox.BackColor = cd.Color;
        }

        public override void CalculateData()
        {
            base.CalculateData();

            // Too few candles leave the line empty after the base cleared it; a period of 20 needs
            // at least 22.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod + 2)	// проверка
                return;

            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fMomentum = float.MinValue;
                // Earlier slots stay float.MinValue so indices match candle indices; with period
                // 20 the first value is at index 21, comparing candle 21 with candle 1. A current
                // price of 0 also leaves float.MinValue.
                if (i > m_nAverangingPeriod)	// выполняем только если i > m_nAverangingPeriod
                {
                    float fCurrentPrice = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
                    float fPreviousPrice = m_oGraphic.m_oSymbol.GetFieldData(i - m_nAverangingPeriod, m_nField);

                    if (fCurrentPrice == float.MinValue || fPreviousPrice == float.MinValue)
                        fMomentum = float.MinValue;
                    else
                        if (fCurrentPrice != 0)
                        fMomentum = 100 + 100 * (fCurrentPrice - fPreviousPrice) / fCurrentPrice; // расчет value
                }
                m_arIndicatorLines[0].m_arData.Add(fMomentum);
            }
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod + 2)
                    return;

                // When every candle already has a value, the last one is dropped so the newest
                // candle is recomputed; otherwise the next missing index is filled.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);

                float fMomentum = float.MinValue;
                // The line's count is the index of the candle to compute, and the earlier price
                // lies m_nAverangingPeriod candles before it.
                float fCurrentPrice = m_oGraphic.m_oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count, m_nField);
                float fPreviousPrice = m_oGraphic.m_oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count - m_nAverangingPeriod, m_nField);

                if (fCurrentPrice == float.MinValue || fPreviousPrice == float.MinValue)
                    fMomentum = float.MinValue;
                else
                    if (fCurrentPrice != 0)
                    fMomentum = 100 + 100 * (fCurrentPrice - fPreviousPrice) / fCurrentPrice;

                m_arIndicatorLines[0].m_arData.Add(fMomentum);
            }
            catch (Exception exc)
            {
                // Errors are logged, and the line stays as it was when the exception occurred.
                Program.Log("Ошибка при попытке обновления Momentum-идикатора " + exc.Message.ToString()); // сообщение при ошибке
            }
        }

        public override void ShowProperties()
        {
            // Loads the controls from the saved period and field and from the first line's colour
            // and width.
            oAverangingPeriodUpDown.Value = m_nAverangingPeriod;
            oSourceFieldComboBox.SelectedIndex = (int)m_nField;
            oColorBox.BackColor = m_arIndicatorLines[0].m_nColor;
            oLineWidthUpDown.Value = m_arIndicatorLines[0].m_nWidth;
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // Copies the controls into the fields before the base recalculates with them.
            m_nAverangingPeriod = (int)oAverangingPeriodUpDown.Value;
            m_nField = (SOURCE_FIELD)oSourceFieldComboBox.SelectedIndex;
            m_arIndicatorLines[0].m_nWidth = (int)oLineWidthUpDown.Value;
            m_arIndicatorLines[0].m_nColor = oColorBox.BackColor;

            base.OnApplyProperties(sender, e);
        }
    };
}
