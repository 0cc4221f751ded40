using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using BrameRo.LogicMehanic;
using System.Collections.Generic;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Осциллятор Стохастик
    /// </summary>
    public class CStochasticIndicator : CIndicator
    {
        /// <summary>
        /// Look-back window, in candles, for the highest high and lowest low of each %K step.
        /// </summary>
        public int m_nPeriod1 = 5;
        /// <summary>
        /// Number of consecutive raw values summed in both numerator and denominator of %K, so
        /// Period 2 smooths %K.
        /// </summary>
        public int m_nPeriod2 = 3;
        /// <summary>
        /// Period 3 and m_nType define the moving average that turns the %K line into the %D line.
        /// </summary>
        public int m_nPeriod3 = 3;
        public MA_TYPE m_nType = MA_TYPE.SMA;

        /// <summary>
        /// Per candle, close minus lowest low over Period 1; float.MinValue where the window is not
        /// yet full. Kept between calls so CalculateLastValue can extend it.
        /// </summary>
        List<float> arKData;
        /// <summary>
        /// Per candle, highest high minus lowest low over Period 1, index-aligned with arKData;
        /// these are the denominators of %K.
        /// </summary>
        List<float> arDData;
        private Label Periodlabel1;
        private NumericUpDown Period1UpDown;
        private PictureBox ColorBox1;
        private NumericUpDown WidthUpDown1;
        private NumericUpDown Period3UpDown;
        private NumericUpDown Period2UpDown;
        private Label Periodlabel3;
        private Label Periodlabel2;
        private Label ColorLabel1;
        private Label KLabel;
        private PictureBox ColorBox2;
        private NumericUpDown WidthUpDown2;
        private Label WidthLabel2;
        private Label ColorLabel2;
        private Label WidthLabel1;
        private Label DLabel;
        private ComboBox TypeComboBox;
        private Label TypeLabel;
        private PictureBox ColorBox3;
        private NumericUpDown WidthUpDown3;
        private Label WidthLabel3;
        private Label ColorLabel3;
        private Label SignalLinesLabel;
        ArrayList arKFastData;

        public CStochasticIndicator()
        { }

        public CStochasticIndicator(CGraphic oGraphic)
            : base("Stochastic", oGraphic, false)
        {
            // Zero digits suits the 0–100 oscillator scale.
            m_nPrecisionDigits = 0;
            
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));

            m_arIndicatorLines[0].m_nColor = Color.Red;
            m_arIndicatorLines[1].m_nColor = Color.Blue;
            m_arIndicatorLines[1].m_nLineStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            
            // Reference levels drawn on the %K line; their colour and width are edited through the
            // third colour box and width field.
            m_arIndicatorLines[0].AddHorisontalLine(30.0f);
            m_arIndicatorLines[0].AddHorisontalLine(70.0f);

            m_arIndicatorLines[0].m_nHorisontalLinesColor = Color.Blue;
        }

        /// <summary>
        /// Builds the settings page controls on Page, which the base Create is expected to supply,
        /// and wires the colour pickers. Values are not loaded here; ShowProperties does that.
        /// </summary>
        public override void Create()
        {
            base.Create();

            ColorBox1 = new System.Windows.Forms.PictureBox();
            Period3UpDown = new System.Windows.Forms.NumericUpDown();
            Period2UpDown = new System.Windows.Forms.NumericUpDown();
            Period1UpDown = new System.Windows.Forms.NumericUpDown();
            WidthUpDown1 = new System.Windows.Forms.NumericUpDown();
            Periodlabel3 = new System.Windows.Forms.Label();
            Periodlabel2 = new System.Windows.Forms.Label();
            Periodlabel1 = new System.Windows.Forms.Label();
            KLabel = new System.Windows.Forms.Label();
            ColorLabel1 = new System.Windows.Forms.Label();
            WidthLabel1 = new System.Windows.Forms.Label();
            DLabel = new System.Windows.Forms.Label();
            ColorLabel2 = new System.Windows.Forms.Label();
            WidthLabel2 = new System.Windows.Forms.Label();
            WidthUpDown2 = new System.Windows.Forms.NumericUpDown();
            ColorBox2 = new System.Windows.Forms.PictureBox();
            TypeLabel = new System.Windows.Forms.Label();
            TypeComboBox = new System.Windows.Forms.ComboBox();
            SignalLinesLabel = new System.Windows.Forms.Label();
            ColorLabel3 = new System.Windows.Forms.Label();
            WidthLabel3 = new System.Windows.Forms.Label();
            WidthUpDown3 = new System.Windows.Forms.NumericUpDown();
            ColorBox3 = new System.Windows.Forms.PictureBox();

            Page.Controls.Add(TypeComboBox);
            Page.Controls.Add(ColorBox3);
            Page.Controls.Add(ColorBox2);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(Period3UpDown);
            Page.Controls.Add(Period2UpDown);
            Page.Controls.Add(WidthUpDown3);
            Page.Controls.Add(Period1UpDown);
            Page.Controls.Add(WidthUpDown2);
            Page.Controls.Add(WidthLabel3);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(WidthLabel2);
            Page.Controls.Add(Periodlabel3);
            Page.Controls.Add(ColorLabel3);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(ColorLabel2);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(Periodlabel2);
            Page.Controls.Add(Periodlabel1);
            Page.Controls.Add(SignalLinesLabel);
            Page.Controls.Add(DLabel);
            Page.Controls.Add(KLabel);
            // 
            // ColorBox1
            // 
            this.ColorBox1.Location = new System.Drawing.Point(58, 56);
            this.ColorBox1.Size = new System.Drawing.Size(61, 20);
            // 
            // Period3UpDown
            // 
            this.Period3UpDown.Location = new System.Drawing.Point(131, 83);
            // Period fields accept 0 to 9999; ShowProperties assigns the stored periods to Value,
            // which throws if a period lies outside this range.
            this.Period3UpDown.Size = new System.Drawing.Size(85, 22);
            this.Period3UpDown.TabIndex = 9;
            this.Period3UpDown.Minimum = 0;
            this.Period3UpDown.Maximum = 9999;
            // 
            // Period2UpDown
            // 
            this.Period2UpDown.Location = new System.Drawing.Point(132, 31);
            this.Period2UpDown.Size = new System.Drawing.Size(85, 22);
            this.Period2UpDown.TabIndex = 9;
            this.Period2UpDown.Minimum = 0;
            this.Period2UpDown.Maximum = 9999;
            // Period1UpDown
            // 
            this.Period1UpDown.Location = new System.Drawing.Point(133, 5);
            this.Period1UpDown.Size = new System.Drawing.Size(85, 22);
            this.Period1UpDown.TabIndex = 9;
            this.Period1UpDown.Minimum = 0;
            this.Period1UpDown.Maximum = 9999;
            // 
            // WidthUpDown1
            // 
            this.WidthUpDown1.Location = new System.Drawing.Point(185, 55);
            // No Minimum or Maximum is set, so the NumericUpDown defaults of 0 to 100 bound the
            // line widths that ShowProperties loads.
            this.WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown1.TabIndex = 9;
            // 
            // Periodlabel3
            // 
            this.Periodlabel3.Location = new System.Drawing.Point(43, 87);
            this.Periodlabel3.Size = new System.Drawing.Size(78, 16);
            this.Periodlabel3.Text = Program.m_oLocalization.sPeriod;
            // 
            // Periodlabel2
            // 
            this.Periodlabel2.Location = new System.Drawing.Point(41, 34);
            this.Periodlabel2.Size = new System.Drawing.Size(79, 16);
            this.Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";
            // 
            // Periodlabel1
            // 
            this.Periodlabel1.Location = new System.Drawing.Point(41, 8);
            this.Periodlabel1.Size = new System.Drawing.Size(82, 16);
            this.Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";
            // 
            // KLabel
            // 
            this.KLabel.Location = new System.Drawing.Point(6, 9);
            this.KLabel.Size = new System.Drawing.Size(29, 18);
            this.KLabel.Text = "%K:";
            // 
            // ColorLabel1
            // 
            this.ColorLabel1.Location = new System.Drawing.Point(8, 58);
            this.ColorLabel1.Size = new System.Drawing.Size(48, 16);
            this.ColorLabel1.Text = Program.m_oLocalization.sColor;
            // 
            // WidthLabel1
            // 
            this.WidthLabel1.Location = new System.Drawing.Point(123, 59);
            this.WidthLabel1.Size = new System.Drawing.Size(56, 16);
            this.WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            // 
            // DLabel
            // 
            this.DLabel.Location = new System.Drawing.Point(8, 87);
            this.DLabel.Size = new System.Drawing.Size(29, 18);
            this.DLabel.Text = "%D:";
            // 
            // ColorLabel2
            // 
            this.ColorLabel2.Location = new System.Drawing.Point(8, 115);
            this.ColorLabel2.Size = new System.Drawing.Size(48, 16);
            this.ColorLabel2.Text = Program.m_oLocalization.sColor;
            // 
            // WidthLabel2
            // 
            this.WidthLabel2.Location = new System.Drawing.Point(123, 115);
            this.WidthLabel2.Size = new System.Drawing.Size(56, 16);
            this.WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
            // 
            // WidthUpDown2
            // 
            this.WidthUpDown2.Location = new System.Drawing.Point(185, 111);
            this.WidthUpDown2.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown2.TabIndex = 9;
            // 
            // ColorBox2
            // 
            this.ColorBox2.Location = new System.Drawing.Point(58, 111);
            this.ColorBox2.Size = new System.Drawing.Size(61, 20);
            // 
            // TypeLabel
            // 
            this.TypeLabel.Location = new System.Drawing.Point(9, 139);
            this.TypeLabel.Size = new System.Drawing.Size(64, 16);
            this.TypeLabel.Text = Program.m_oLocalization.sType;
            // 
            // TypeComboBox
            // 
            this.TypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Item order must match the ordinal values of MA_TYPE, because the selection is cast
            // directly to and from m_nType.
            this.TypeComboBox.Items.Add("SMA");
            this.TypeComboBox.Items.Add("WMA");
            this.TypeComboBox.Items.Add("EMA");            
            this.TypeComboBox.Location = new System.Drawing.Point(79, 137);
            this.TypeComboBox.Size = new System.Drawing.Size(100, 22);
            this.TypeComboBox.TabIndex = 26;
            // 
            // SignalLinesLabel
            // 
            this.SignalLinesLabel.Location = new System.Drawing.Point(9, 164);
            this.SignalLinesLabel.Size = new System.Drawing.Size(118, 18);
            this.SignalLinesLabel.Text = Program.m_oLocalization.sSignalLine + ":";
            // 
            // ColorLabel3
            // 
            this.ColorLabel3.Location = new System.Drawing.Point(8, 186);
            this.ColorLabel3.Size = new System.Drawing.Size(48, 16);
            this.ColorLabel3.Text = Program.m_oLocalization.sColor;
            // 
            // WidthLabel3
            // 
            this.WidthLabel3.Location = new System.Drawing.Point(123, 186);
            this.WidthLabel3.Size = new System.Drawing.Size(56, 16);
            this.WidthLabel3.Text = Program.m_oLocalization.sLineWidth;
            // 
            // WidthUpDown3
            // 
            this.WidthUpDown3.Location = new System.Drawing.Point(185, 182);
            this.WidthUpDown3.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown3.TabIndex = 9;
            // 
            // ColorBox3
            // 
            this.ColorBox3.Location = new System.Drawing.Point(58, 182);
            this.ColorBox3.Size = new System.Drawing.Size(61, 20);

            this.ColorBox1.Click += new EventHandler(ColorBox1_Click);
            this.ColorBox2.Click += new EventHandler(ColorBox2_Click);
            this.ColorBox3.Click += new EventHandler(ColorBox3_Click);
        
            // Resumes layout of the properties form without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Edits only the swatch colour; the choice reaches the %K line only when OnApplyProperties
        /// reads BackColor, and Cancel leaves it unchanged.
        /// </summary>
        void ColorBox1_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();

            colorDialog.Color = ColorBox1.BackColor;

            if (colorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox1.BackColor = colorDialog.Color;
            }
        }

        /// <summary>
        /// Same pattern for the %D line colour.
        /// </summary>
        void ColorBox2_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();

            colorDialog.Color = ColorBox2.BackColor;

            if (colorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox2.BackColor = colorDialog.Color;
            }
        }

        /// <summary>
        /// Same pattern for the colour of the horizontal reference lines.
        /// </summary>
        void ColorBox3_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();

            colorDialog.Color = ColorBox3.BackColor;

            if (colorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox3.BackColor = colorDialog.Color;
            }
        }

        /// <summary>
        /// Rebuilds all three series from scratch.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();

            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            // Raises the symbol's count of trailing candles left out of the loops below to at
            // least Period 2 and Period 3; the loops stop that many candles before the end of the
            // data.
            if (oSymbol.nFreeSpaceCandles < m_nPeriod2)
            {
                oSymbol.nFreeSpaceCandles = m_nPeriod2;
            }

            if (oSymbol.nFreeSpaceCandles < m_nPeriod3)
            {
                oSymbol.nFreeSpaceCandles = m_nPeriod3;
            }

            // With fewer candles than Period 1 no window can be filled, so nothing is rebuilt.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1)
            {
                return;
            }

            arKFastData = new ArrayList();

            arKData = new List<float>();
            arDData = new List<float>();

            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles; i++)
            {
                // Example with Period 1 = 5: the first full window ends at i = 4 and scans candles
                // 0 to 4; candles 0 to 3 get placeholders.
                if (i >= m_nPeriod1 - 1)
                {
                    // Starts from candle i itself; the inner loop visits it again, which does not
                    // change the result.
                    float fMax = oSymbol.GetFieldData(i, SOURCE_FIELD.HIGH);
                    float fMin = oSymbol.GetFieldData(i, SOURCE_FIELD.LOW);

                    for (int j = i - m_nPeriod1 + 1; j <= i; j++)
                    {
                        float fCurrentMax = oSymbol.GetFieldData(j, SOURCE_FIELD.HIGH);
                        float fCurrentMin = oSymbol.GetFieldData(j, SOURCE_FIELD.LOW);

                        if (fMin > fCurrentMin)
                        {
                            fMin = fCurrentMin;
                        }

                        if (fMax < fCurrentMax)
                        {
                            fMax = fCurrentMax;
                        }
                    }

                    arKData.Add(oSymbol.GetFieldData(i, SOURCE_FIELD.CLOSE) - fMin);

                    arDData.Add(fMax - fMin);                
                }
                else
                {
                    // Placeholders keep arKData and arDData index-aligned with the candles, so
                    // index i always means candle i.
                    arKData.Add(float.MinValue);
                    arDData.Add(float.MinValue);
                    
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                }
            }

            for (int i = m_nPeriod1 - 1; i < (m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles); i++)
            {
                // %K needs Period 2 raw values that are all real. Example with Period 1 = 5 and
                // Period 2 = 3: raw values start at index 4, so the first %K is at index 6,
                // summing indices 4 to 6. If those numerators sum to 6 and the ranges to 12, %K =
                // 100 × 6 / 12 = 50.
                if (i >= m_nPeriod1 + m_nPeriod2 - 2)
                {
                    m_arIndicatorLines[0].m_arData.Add((float)(100.0 * CMathematics.SumOfArray(arKData, i - m_nPeriod2 + 1, i)
                        / CMathematics.SumOfArray(arDData, i - m_nPeriod2 + 1, i)));
                }
                else
                {
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                }
            }

            // %D is the chosen moving average of the full %K line, placeholders included. The
            // result is converted for storage in the line.
            m_arIndicatorLines[1].m_arData = CConverter.ListToArrayList(CMathematics.CalculateMA(m_arIndicatorLines[0].m_arData, m_nType, m_nPeriod3));            
        }

        /// <summary>
        /// Updates the series for the newest candle only, using the intermediate lists from the
        /// last CalculateData.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;

                int nCount = m_oGraphic.m_oSymbol.m_arData.Count;

                // Equal counts mean the newest candle already has values, for example a
                // still-forming candle that changed. Its entries are dropped from every series and
                // then computed again; otherwise a new candle is appended.
                if (m_arIndicatorLines[0].m_arData.Count == oSymbol.m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);

                    arKData.RemoveAt(arKData.Count - 1);
                    arDData.RemoveAt(arDData.Count - 1);

                    if (arKFastData.Count > 0)
                    {
                        arKFastData.RemoveAt(arKFastData.Count - 1);
                    }
                }

                // Находим MAX и MIN в интервале m_nPeriod1
                float fMax = float.MinValue;
                // Starting at the extreme float values lets any real price replace them, while
                // float.MinValue placeholders are skipped by the checks below.
                float fMin = float.MaxValue;

                for (int i = 0; i < m_nPeriod1; i++)
                {
                    float fCurLow = oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count - i, SOURCE_FIELD.LOW);
                    float fCurHigh = oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count - i, SOURCE_FIELD.HIGH);

                    if (fCurLow != float.MinValue)
                    {
                        if (fCurLow < fMin)
                        {
                            fMin = fCurLow;
                        }
                    }

                    if (fCurHigh != float.MinValue)
                    {
                        if (fCurHigh > fMax)
                        {
                            fMax = fCurHigh;
                        }
                    }
                }

                // C - LLV (Закрытие - минимум за последние Период1 свечей)
                arKData.Add(oSymbol.GetFieldData(nCount - 1, SOURCE_FIELD.CLOSE) - fMin);

                // HHV - LLV
                arDData.Add(fMax - fMin);

                // Sums the last Period 2 entries, indices nCount − Period 2 to nCount − 1, which
                // is the same window CalculateData uses when arKData has one entry per candle.
                m_arIndicatorLines[0].m_arData.Add((float)(100.0 * CMathematics.SumOfArray(arKData, nCount - m_nPeriod2, nCount - 1)
                    / CMathematics.SumOfArray(arDData, nCount - m_nPeriod2, nCount - 1)));

                List<float> arResult = new List<float>();

                // All %K values are passed in, as an exponential average needs, and only the
                // final result is kept as the new %D value.
                arResult = CMathematics.CalculateMA(m_arIndicatorLines[0].m_arData, m_nType, m_nPeriod3,
                                        0, m_arIndicatorLines[0].m_arData.Count - 1);

                m_arIndicatorLines[1].m_arData.Add(arResult[arResult.Count - 1]);
            }
            catch (Exception oException)
            {
                // Errors are logged and not rethrown, so a failed update does not stop the caller.
                Program.Log("Ошибка обновления Stohastic-индикатора " + oException.Message.ToString());
            }
        }

        /// <summary>
        /// Loads the current settings into the controls created by Create; it must run after
        /// Create.
        /// </summary>
        public override void ShowProperties()
        {
            Period1UpDown.Value = m_nPeriod1;
            Period2UpDown.Value = m_nPeriod2;
            Period3UpDown.Value = m_nPeriod3;
            // Relies on the combo item order matching MA_TYPE.
            TypeComboBox.SelectedIndex = (int)m_nType;

            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_nColor;
            ColorBox3.BackColor = m_arIndicatorLines[0].m_nHorisontalLinesColor;

            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
            WidthUpDown2.Value = m_arIndicatorLines[1].m_nWidth;
            WidthUpDown3.Value = m_arIndicatorLines[0].m_nHorisontalLinesWidth;
        }

        /// <summary>
        /// Copies control values back into the fields and lines, which is the reverse of
        /// ShowProperties.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            m_nPeriod1 = (int)Period1UpDown.Value;
            m_nPeriod2 = (int)Period2UpDown.Value;
            m_nPeriod3 = (int)Period3UpDown.Value;
            m_nType = (MA_TYPE)TypeComboBox.SelectedIndex;

            m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
            m_arIndicatorLines[1].m_nColor = ColorBox2.BackColor;
            m_arIndicatorLines[0].m_nHorisontalLinesColor = ColorBox3.BackColor;

            m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
            m_arIndicatorLines[1].m_nWidth = (int)WidthUpDown2.Value;
            m_arIndicatorLines[0].m_nHorisontalLinesWidth = (int)WidthUpDown3.Value;

            // Called last so that whatever the base class does already sees the new periods, type,
            // colours and widths.
            base.OnApplyProperties(sender, e);
        }
    }
}
