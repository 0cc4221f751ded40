/*
 * Computes an Ichimoku-style indicator over the chart's candles and lets the user edit its
 * periods, colours and widths. It keeps five series in m_arIndicatorLines: midpoints of the
 * high/low range over m_nPeriod1, m_nPeriod2 and m_nPeriod3 candles, the average of the first two,
 * and the closes. CalculateData rebuilds every series from the symbol's candles, while
 * CalculateLastValue recomputes only the newest candle as prices update. Draw shades the band
 * between the two forward-shifted series with vertical strokes. Create builds the property page;
 * ShowProperties loads it from the fields and OnApplyProperties writes it back before calling the
 * base handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


namespace BrameRo.Indicators
{
    /// <summary>
    /// Throughout the class float.MinValue marks "no value", both in candle fields read through
    /// GetFieldData and in every series it produces; Draw skips such points.
    /// </summary>
    public class CIchimokuIndicator : CIndicator
    {

       
        /// <summary>
        /// Window length for series 0 (Tenkan); with the default 9, each value spans the current
        /// candle and the 8 before it.
        /// </summary>
        public int m_nPeriod1 = 9;         
        /// <summary>
        /// The property-page controls are created in Create, so ShowProperties and
        /// OnApplyProperties assume Create has already run. ColorBoxN and WidthUpDownN edit series
        /// N-1: 1 Tenkan, 2 Kijun, 3 Senkou A, 4 Senkou B, 5 Chinkou.
        /// </summary>
        private Label Periodlabel1;
        private NumericUpDown PeriodUpDown1;
        private PictureBox ColorBox1;
        private NumericUpDown WidthUpDown1;
        private PictureBox ColorBox4;
        private PictureBox ColorBox3;
        private PictureBox ColorBox2;
        private NumericUpDown WidthUpDown4;
        private NumericUpDown WidthUpDown3;
        private NumericUpDown WidthUpDown2;
        private Label SenkouALabel;
        private Label KijunLabel;
        private Label TenkanLabel;
        private Label SenkouBLabel;
        private NumericUpDown PeriodUpDown2;
        private NumericUpDown PeriodUpDown3;
        private Label Periodlabel3;
        private Label Periodlabel2;
        private PictureBox ColorBox5;
        private NumericUpDown WidthUpDown5;
        private Label ChinkouLabel;
        /// <summary>
        /// m_nPeriod2 is the Kijun window and also the shift: Senkou values are pushed this many
        /// candles forward and closes this many candles back. m_nPeriod3 is the Senkou B window.
        /// </summary>
        public int m_nPeriod2 = 26;
        public int m_nPeriod3 = 52;

        //---------------------------------------------------------------------
        public CIchimokuIndicator()
        {
        }

        //---------------------------------------------------------------------
        public CIchimokuIndicator(CGraphic oGraphic)
            : base("Ichimoku", oGraphic, true)
        {
            // Five series whose order is fixed: every method below reaches them by index 0 to 4,
            // so adding or reordering lines changes what each index means everywhere.
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            // Default colours; series 2 and 3 also supply the two pens Draw uses for the shaded
            // band.
            m_arIndicatorLines[0].m_nColor = Color.Red;
            m_arIndicatorLines[1].m_nColor = Color.DarkViolet;
            m_arIndicatorLines[2].m_nColor = Color.Red;
            m_arIndicatorLines[3].m_nColor = Color.Blue;
            m_arIndicatorLines[4].m_nColor = Color.Black;
            
        }


        //---------------------------------------------------------------------
        public override void Create()
        {
            // The base call runs first because the controls below are added to its Page.
            base.Create();
            ColorBox1 = new PictureBox();
            PeriodUpDown1 = new NumericUpDown();
            WidthUpDown1 = new NumericUpDown();
            Periodlabel1 = new Label();
            TenkanLabel = new Label();
            KijunLabel = new Label();
            WidthUpDown2 = new NumericUpDown();
            ColorBox2 = new PictureBox();
            SenkouALabel = new Label();
            WidthUpDown3 = new NumericUpDown();
            ColorBox3 = new PictureBox();
            WidthUpDown4 = new NumericUpDown();
            ColorBox4 = new PictureBox();
            SenkouBLabel = new Label();
            Periodlabel2 = new Label();
            PeriodUpDown3 = new NumericUpDown();
            Periodlabel3 = new Label();
            PeriodUpDown2 = new NumericUpDown();
            ChinkouLabel = new Label();
            WidthUpDown5 = new NumericUpDown();
            ColorBox5 = new PictureBox();
            // The order in which controls are added to Page has no effect on where they appear,
            // since each control gets an explicit Location below.
            Page.Controls.Add(ColorBox5);
            Page.Controls.Add(ColorBox4);
            Page.Controls.Add(ColorBox3);
            Page.Controls.Add(ColorBox2);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(PeriodUpDown2);
            Page.Controls.Add(PeriodUpDown3);
            Page.Controls.Add(PeriodUpDown1);
            Page.Controls.Add(WidthUpDown5);
            Page.Controls.Add(WidthUpDown4);
            Page.Controls.Add(WidthUpDown3);
            Page.Controls.Add(WidthUpDown2);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(Periodlabel3);
            Page.Controls.Add(ChinkouLabel);
            Page.Controls.Add(SenkouBLabel);
            Page.Controls.Add(Periodlabel2);
            Page.Controls.Add(SenkouALabel);
            Page.Controls.Add(Periodlabel1);
            Page.Controls.Add(KijunLabel);
            Page.Controls.Add(TenkanLabel);            
            // The colour boxes sit at x 87 and the width boxes at x 165, one row per series, lined
            // up with the labels at x 7 or 8.
            ColorBox1.Location = new Point(87, 6);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new Size(61, 20);
            //
            //PeriodUpDown1
            //
            PeriodUpDown1.Location = new Point(129, 124);
            PeriodUpDown1.Name = "PeriodUpDown";
            PeriodUpDown1.Size = new Size(85, 22);
            PeriodUpDown1.TabIndex = 9;
            // Only this period box gets an explicit 0–9999 range; PeriodUpDown2 and PeriodUpDown3
            // keep the NumericUpDown default of 0–100, and setting Value outside a control's range
            // throws.
            PeriodUpDown1.Minimum = 0;
            PeriodUpDown1.Maximum = 9999;
            //
            //WidthUpDown1
            //
            WidthUpDown1.Location = new Point(165, 5);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new Size(49, 22);
            WidthUpDown1.TabIndex = 9;
            //
            //Periodlabel1
            //
            Periodlabel1.Location = new Point(8, 130);
            Periodlabel1.Name = "Periodlabel1";
            Periodlabel1.Size = new Size(110, 16);
            // Period labels take their text from the localization object plus a number, while the
            // series labels use fixed text.
            Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";
            //
            //TenkanLabel
            //
            TenkanLabel.Location = new Point(7, 7);
            TenkanLabel.Name = "TenkanLabel";
            TenkanLabel.Size = new Size(62, 18);
            TenkanLabel.Text = "Tenkan";
            //
            //KijunLabel
            //
            KijunLabel.Location = new Point(8, 29);
            KijunLabel.Name = "KijunLabel";
            KijunLabel.Size = new Size(64, 18);
            KijunLabel.Text = "Kijun";
            //
            //WidthUpDown2
            //
            WidthUpDown2.Location = new Point(165, 29);
            WidthUpDown2.Name = "WidthUpDown2";
            WidthUpDown2.Size = new Size(49, 22);
            WidthUpDown2.TabIndex = 9;
            //
            //ColorBox2
            //
            ColorBox2.Location = new Point(87, 29);
            ColorBox2.Name = "ColorBox2";
            ColorBox2.Size = new Size(61, 20);
            //
            //SenkouAlabel
            //
            SenkouALabel.Location = new Point(7, 54);
            SenkouALabel.Name = "SenkouALabel";
            SenkouALabel.Size = new Size(64, 18);
            SenkouALabel.Text = "Senkou A";
            //
            //WidthUpDown3
            //
            WidthUpDown3.Location = new Point(165, 50);
            WidthUpDown3.Name = "WidthUpDown3";
            WidthUpDown3.Size = new Size(49, 22);
            WidthUpDown3.TabIndex = 9;
            //
            //ColorBox3
            //
            ColorBox3.Location = new Point(87, 52);
            ColorBox3.Name = "ColorBox3";
            ColorBox3.Size = new Size(61, 20);
            //
            //WidthUpDown4
            //
            WidthUpDown4.Location = new Point(165, 74);
            WidthUpDown4.Name = "WidthUpDown4";
            WidthUpDown4.Size = new Size(49, 22);
            WidthUpDown4.TabIndex = 9;
            //
            //ColorBox4
            //
            ColorBox4.Location = new Point(87, 76);
            ColorBox4.Name = "ColorBox4";
            ColorBox4.Size = new Size(61, 20);
            //
            //SenkouBlabel
            //
            SenkouBLabel.Location = new Point(7, 78);
            SenkouBLabel.Name = "SenkouBLabel";
            SenkouBLabel.Size = new Size(64, 18);
            SenkouBLabel.Text = "Senkou B";
            //
            //Periodlabel2
            //
            Periodlabel2.Location = new Point(8, 156);
            Periodlabel2.Name = "Periodlabel2";
            Periodlabel2.Size = new Size(110, 16);
            Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";
            //
            //PeriodUpDown2
            //
            PeriodUpDown2.Location = new Point(129, 150);
            PeriodUpDown2.Name = "numericUpDown7";
            PeriodUpDown2.Size = new Size(85, 22);
            PeriodUpDown2.TabIndex = 9;
            //
            //Periodlabel3
            //
            Periodlabel3.Location = new Point(8, 182);
            Periodlabel3.Name = "Periodlabel3";
            Periodlabel3.Size = new Size(110, 16);
            Periodlabel3.Text = Program.m_oLocalization.sPeriod + " 3";
            //
            //PeriodUpDown3
            //
            PeriodUpDown3.Location = new Point(129, 176);
            PeriodUpDown3.Name = "numericUpDown8";
            PeriodUpDown3.Size = new Size(85, 22);
            PeriodUpDown3.TabIndex = 9;
            //
            //Chinkoulabel
            //
            ChinkouLabel.Location = new Point(7, 101);
            ChinkouLabel.Name = "ChinkouLabel";
            ChinkouLabel.Size = new Size(64, 18);
            ChinkouLabel.Text = "Chinkou";
            //
            //WidthUpDown5
            //
            WidthUpDown5.Location = new Point(165, 97);
            WidthUpDown5.Name = "WidthUpDown5";
            WidthUpDown5.Size = new Size(49, 22);
            WidthUpDown5.TabIndex = 9;
            //
            //ColorBox5
            //
            ColorBox5.Location = new Point(87, 99);
            ColorBox5.Name = "ColorBox5";
            ColorBox5.Size = new Size(61, 20);
            //
            //OnMouseClick
            //
            ColorBox1.Click += new EventHandler(ColorBox1_Click);
            ColorBox2.Click += new EventHandler(ColorBox2_Click);
            ColorBox3.Click += new EventHandler(ColorBox3_Click);
            ColorBox4.Click += new EventHandler(ColorBox4_Click);
            ColorBox5.Click += new EventHandler(ColorBox5_Click);
            // ResumeLayout(false) resumes layout on the properties form without forcing an
            // immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }


        //---------------------------------------------------------------------
        void ColorBox1_Click(object sender, EventArgs e)
        {
            // Seeds the dialog with the box's current colour; the dialog is modal and owned by the
            // properties form, and Cancel leaves the box as it was.
            ColorDialog c = new ColorDialog();
            c.Color = ColorBox1.BackColor;
            if (c.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox1.BackColor = c.Color;
            }
        }


        //---------------------------------------------------------------------
        void ColorBox2_Click(object sender, EventArgs e)
        {
            // Same pattern as ColorBox1_Click, for the Kijun colour box.
            ColorDialog c = new ColorDialog();
            c.Color = ColorBox2.BackColor;
            if (c.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox2.BackColor = c.Color;
            }
        }


        //---------------------------------------------------------------------
        void ColorBox3_Click(object sender, EventArgs e)
        {
            // Same pattern, for the Senkou A colour box.
            ColorDialog c = new ColorDialog();
            c.Color = ColorBox3.BackColor;
            if (c.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox3.BackColor = c.Color;
            }
        }


        //---------------------------------------------------------------------
        void ColorBox4_Click(object sender, EventArgs e)
        {
            // Same pattern, for the Senkou B colour box.
            ColorDialog c = new ColorDialog();
            c.Color = ColorBox4.BackColor;
            if (c.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox4.BackColor = c.Color;
            }
        }


        //---------------------------------------------------------------------
        void ColorBox5_Click(object sender, EventArgs e)
        {
            // Same pattern, for the Chinkou colour box.
            ColorDialog c = new ColorDialog();
            c.Color = ColorBox5.BackColor;
            if (c.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox5.BackColor = c.Color;
            }
        }

        //---------------------------------------------------------------------
        public override void CalculateData()
        {
            // The base runs first, and each series is then extended with Add, one entry per
            // candle.
            base.CalculateData();
            CSymbol symbol = m_oGraphic.m_oSymbol;
            // Raises the free candle space to at least m_nPeriod2, the same count by which the
            // Senkou series run ahead of the candles.
            if (symbol.nFreeSpaceCandles < m_nPeriod2)
            {
                symbol.nFreeSpaceCandles = m_nPeriod2;
            }
            // With fewer candles than the longest period nothing is added, so the series stay as
            // the base call left them.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1 ||
                m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod2 ||
                m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod3)
            {
                return;
            }

            // Pads series 2 and 3 with m_nPeriod2 empty entries, so the value computed for candle
            // i lands at index i + m_nPeriod2. With the default 26, the Senkou value for candle 30
            // sits at index 56 and is drawn 26 candles ahead.
            for (int i = 0; i < m_nPeriod2; i++)
            {
                float Value = float.MinValue;
                m_arIndicatorLines[2].m_arData.Add(Value);
                m_arIndicatorLines[3].m_arData.Add(Value);
            }

            // One pass per candle appends exactly one entry to series 0, 1, 2 and 3, so series 0
            // and 1 end with one entry per candle and series 2 and 3 with that many plus
            // m_nPeriod2.
            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fTenkan = float.MinValue;
                float fKijun = float.MinValue;
                float fSenkouB = float.MinValue;
                //TENKAN SEN 9 period
                if(i >= m_nPeriod1 - 1)
                {
                    float fMax = float.MinValue;
                    float fMin = float.MaxValue;
                    // Walks back from candle i. A missing close anywhere in the window resets the
                    // extremes and stops, so the result stays float.MinValue; a missing low or
                    // high alone is just skipped.
                    for (int j = 0; j < m_nPeriod1; j++)
                    {
                        float fClose = symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                        if (fClose == float.MinValue)
                        {
                            fMax = float.MinValue;
                            fMin = float.MaxValue;
                            break;
                        }
                        float fLow = symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                        float fHigh = symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                        if (fLow != float.MinValue && fLow < fMin)
                        {
                            fMin = fLow;
                        }
                        if (fHigh != float.MinValue && fHigh > fMax)
                        {
                            fMax = fHigh;
                        }
                    }
                    // Tenkan is the midpoint of the window's range. For example, highest high 110
                    // and lowest low 100 give 105. A period of 0 runs no iterations, leaves the
                    // extremes at their start values and so yields float.MinValue.
                    if (fMin != float.MaxValue && fMax != float.MinValue)
                    {
                        fTenkan = (fMin + fMax) / 2;
                    }
                }
                m_arIndicatorLines[0].m_arData.Add(fTenkan); 
                ///KIJUN SEN 26 period
                if (i >= m_nPeriod2 - 1)
                {
                    float fMax = float.MinValue;
                    float fMin = float.MaxValue;
                    for (int j = 0; j < m_nPeriod2; j++)
                    {
                        float fClose = symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                        if (fClose == float.MinValue)
                        {
                            fMax = float.MinValue;
                            fMin = float.MaxValue;
                            break;
                        }
                        float fLow = symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                        float fHigh = symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                        if (fLow != float.MinValue && fLow < fMin)
                        {
                            fMin = fLow;
                        }
                        if (fHigh != float.MinValue && fHigh > fMax)
                        {
                            fMax = fHigh;
                        }
                    }
                    if (fMin != float.MaxValue && fMax != float.MinValue)
                    {
                        fKijun = (fMin + fMax) / 2;
                    }
                }
                m_arIndicatorLines[1].m_arData.Add(fKijun);                
                float fSenkouA = float.MinValue;
                //SENKOUA
                if (fTenkan != float.MinValue && fKijun != float.MinValue)
                {
                    fSenkouA = (fTenkan + fKijun) / 2;
                    
                }
                m_arIndicatorLines[2].m_arData.Add(fSenkouA);
                //SENKOUB
                if (i >= m_nPeriod3 - 1)
                {
                    float fMax = float.MinValue;
                    float fMin = float.MaxValue;
                    for (int j = 0; j < m_nPeriod3; j++)
                    {
                        float fClose = symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                        if (fClose == float.MinValue)
                        {
                            fMax = float.MinValue;
                            fMin = float.MaxValue;
                            break;
                        }
                        float fLow = symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                        float fHigh = symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                        if (fLow != float.MinValue && fLow < fMin)
                        {
                            fMin = fLow;
                        }
                        if (fHigh != float.MinValue && fHigh > fMax)
                        {
                            fMax = fHigh;
                        }
                    }
                    if (fMin != float.MaxValue && fMax != float.MinValue)
                    {
                        fSenkouB = (fMin + fMax) / 2;
                    }
                }
                m_arIndicatorLines[3].m_arData.Add(fSenkouB);
                if (i >= m_nPeriod2)
                {
                    float fClose = symbol.GetFieldData(i, SOURCE_FIELD.CLOSE);
                    m_arIndicatorLines[4].m_arData.Add(fClose);
                   
                }
             }
        }

 
        //---------------------------------------------------------------------
        public override void CalculateLastValue()
        {
            // Updates only the newest candle, either after a price change on the last candle or
            // after one new candle is added.
            base.CalculateLastValue();
            try
            {
                CSymbol Symbol = m_oGraphic.m_oSymbol;
                // Same free-space and minimum-length rules as CalculateData.
                if (Symbol.nFreeSpaceCandles < m_nPeriod2)
                {
                    Symbol.nFreeSpaceCandles = m_nPeriod2;
                }
                if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1 ||
                    m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod2 ||
                    m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod3)
                {
                    return;
                }
                // When series 0 already has an entry for every candle, the last candle's entries
                // are stale. The last element of all five series is removed so the loop below can
                // append fresh ones.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                {
                    // The removals rely on the entry layout CalculateData produced. For series 2
                    // and 3 the last element is the shifted value of the newest candle; for series
                    // 4 it is the newest close.
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                    m_arIndicatorLines[2].m_arData.RemoveAt(m_arIndicatorLines[2].m_arData.Count - 1);
                    m_arIndicatorLines[3].m_arData.RemoveAt(m_arIndicatorLines[3].m_arData.Count - 1);
                    m_arIndicatorLines[4].m_arData.RemoveAt(m_arIndicatorLines[4].m_arData.Count - 1);
                }
                // The loop runs exactly once, for i = Count - 1, repeating the per-candle
                // computation of CalculateData so that both methods give the same values.
                for (int i = m_oGraphic.m_oSymbol.m_arData.Count - 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
                {
                    float fTenkan = float.MinValue;
                    float fKijun = float.MinValue;
                    float fSenkouB = float.MinValue;
                    //TENKAN SEN 9 period
                    if (i >= m_nPeriod1 - 1)
                    {
                        float fMax = float.MinValue;
                        float fMin = float.MaxValue;
                        for (int j = 0; j < m_nPeriod1; j++)
                        {
                            float fClose = Symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMax = float.MinValue;
                                fMin = float.MaxValue;
                                break;
                            }
                            float fLow = Symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                            float fHigh = Symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                            if (fLow != float.MinValue && fLow < fMin)
                            {
                                fMin = fLow;
                            }
                            if (fHigh != float.MinValue && fHigh > fMax)
                            {
                                fMax = fHigh;
                            }
                        }
                        if (fMin != float.MaxValue && fMax != float.MinValue)
                        {
                            fTenkan = (fMin + fMax) / 2;
                        }
                    }
                    m_arIndicatorLines[0].m_arData.Add(fTenkan);
                    ///KIJUN SEN 26 period
                    if (i >= m_nPeriod2 - 1)
                    {
                        float fMax = float.MinValue;
                        float fMin = float.MaxValue;
                        for (int j = 0; j < m_nPeriod2; j++)
                        {
                            float fClose = Symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMax = float.MinValue;
                                fMin = float.MaxValue;
                                break;
                            }
                            float fLow = Symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                            float fHigh = Symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                            if (fLow != float.MinValue && fLow < fMin)
                            {
                                fMin = fLow;
                            }
                            if (fHigh != float.MinValue && fHigh > fMax)
                            {
                                fMax = fHigh;
                            }
                        }
                        if (fMin != float.MaxValue && fMax != float.MinValue)
                        {
                            fKijun = (fMin + fMax) / 2;
                        }
                    }
                    m_arIndicatorLines[1].m_arData.Add(fKijun);
                    float fSenkouA = float.MinValue;
                    //SENKOUA
                    if (fTenkan != float.MinValue && fKijun != float.MinValue)
                    {
                        fSenkouA = (fTenkan + fKijun) / 2;

                    }
                    m_arIndicatorLines[2].m_arData.Add(fSenkouA);
                    //SENKOUB
                    if (i >= m_nPeriod3 - 1)
                    {
                        float fMax = float.MinValue;
                        float fMin = float.MaxValue;
                        for (int j = 0; j < m_nPeriod3; j++)
                        {
                            float fClose = Symbol.GetFieldData(i - j, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMax = float.MinValue;
                                fMin = float.MaxValue;
                                break;
                            }
                            float fLow = Symbol.GetFieldData(i - j, SOURCE_FIELD.LOW);
                            float fHigh = Symbol.GetFieldData(i - j, SOURCE_FIELD.HIGH);
                            if (fLow != float.MinValue && fLow < fMin)
                            {
                                fMin = fLow;
                            }
                            if (fHigh != float.MinValue && fHigh > fMax)
                            {
                                fMax = fHigh;
                            }
                        }
                        if (fMin != float.MaxValue && fMax != float.MinValue)
                        {
                            fSenkouB = (fMin + fMax) / 2;
                        }
                    }
                    m_arIndicatorLines[3].m_arData.Add(fSenkouB);
                    if (i >= m_nPeriod2)
                    {
                        float fClose = Symbol.GetFieldData(i, SOURCE_FIELD.CLOSE);
                        m_arIndicatorLines[4].m_arData.Add(fClose);
                        
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the update is logged, and the series keep whatever entries
                // were added before it occurred.
                Program.Log("Ошибка при попытке обновления Индикаотра Ишимоку " + e.Message.ToString());
            }
        }



        //---------------------------------------------------------------------
        public override void Draw(Graphics g, Rectangle r, bool bDrawDataScale)
        {
            // After the base drawing, this method adds only the Senkou band. It reads the chart's
            // visible range and local min and max, and maps each series index straight to a screen
            // column.
            base.Draw(g, r, bDrawDataScale);

            CIndicatorLine DrawLine1 = m_arIndicatorLines[2];
            CIndicatorLine DrawLine2 = m_arIndicatorLines[3];
            if (DrawLine1.m_arData.Count == 0 || DrawLine1.m_arData.Count == 0)
            {
                return;
            }
                       
            // nStart is the first visible index and nCount the number of visible points. Because
            // series 2 and 3 are already shifted by m_nPeriod2, their index x is drawn in the same
            // column as candle x.
            int nStart = m_oGraphic.m_nStartIndex;
            int nCount = m_oGraphic.m_nScreenDataPoints;
            m_fLocalMin = m_oGraphic.m_fLocalMin;
            m_fLocalMax = m_oGraphic.m_fLocalMax;
            // Pixels per price unit. For example, height 200 with local min 100 and max 120 gives
            // 10, so a value of 105 is drawn 50 pixels above r.Bottom.
            float fScale = ((float)r.Height / (m_fLocalMax - m_fLocalMin));

            

            Pen Pen1 = new Pen(DrawLine1.m_nColor);
            Pen1.Width = DrawLine1.m_nWidth;            
            Pen1.DashStyle = DrawLine1.m_nLineStyle;
            Pen Pen2 = new Pen(DrawLine2.m_nColor);
            Pen2.Width = DrawLine2.m_nWidth;            
            Pen2.DashStyle = DrawLine2.m_nLineStyle;
            
            // fGap is 90% of one column's width; half of it centres the stroke in the column. With
            // width 900 and 90 points, fGap is 9, and index nStart + 10 lands at r.X + 4 + 100.
            float fGap = (0.9f * r.Width / nCount);
            
            for (int x = nStart; x < nCount + nStart; x++)
            {
                try
                {
                    // Indices before the series start or past the end of either series are
                    // skipped, so the band can end before the right edge of the chart.
                    if (x < 0 || x > DrawLine1.m_arData.Count - 1 || x > DrawLine2.m_arData.Count - 1)
                    {
                        continue;
                    }

                    float fValue1 = (float)DrawLine1.m_arData[x];
                    float fValue2 = (float)DrawLine2.m_arData[x];

                    // A stroke is drawn only where both Senkou values exist, which leaves out the
                    // padded first m_nPeriod2 entries and any window with a missing close.
                    if (fValue1 != float.MinValue && fValue2 != float.MinValue)
                    {
                        int xx = (int)(fGap / 2) + r.X + (r.Width * (x - nStart) / nCount);
                        int y = (r.Bottom - (int)(fScale * (fValue1 - m_fLocalMin)));
                        int y2 = (r.Bottom - (int)(fScale * (fValue2 - m_fLocalMin)));
                        // Screen y grows downward, so y < y2 means Senkou A is above Senkou
                        // B, and then line 2's pen is used.
                        if (y<y2)
                        g.DrawLine(Pen1, xx, y, xx, y2);
                       else
                           g.DrawLine(Pen2, xx, y, xx, y2);
                        
                    }
                }
                catch (KeyNotFoundException)
                {
                    //Data not ready yet
                }
                catch (Exception e)
                {
                    // Other exceptions are reported for each point, and drawing continues with the
                    // next one.
                    Program.ExceptionMessage(e);
                }
            }
        }


        //---------------------------------------------------------------------
        public override void ShowProperties()
        {
            // Copies the current settings into the controls, which must already exist from Create.
            // Each value has to lie within its control's Minimum and Maximum, or the assignment
            // throws.
            PeriodUpDown1.Value = m_nPeriod1;
            PeriodUpDown2.Value = m_nPeriod2;
            PeriodUpDown3.Value = m_nPeriod3;            
            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_nColor;
            ColorBox3.BackColor = m_arIndicatorLines[2].m_nColor;
            ColorBox4.BackColor = m_arIndicatorLines[3].m_nColor;
            ColorBox5.BackColor = m_arIndicatorLines[4].m_nColor;
            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
            WidthUpDown2.Value = m_arIndicatorLines[1].m_nWidth;
            WidthUpDown3.Value = m_arIndicatorLines[2].m_nWidth;
            WidthUpDown4.Value = m_arIndicatorLines[3].m_nWidth;
            WidthUpDown5.Value = m_arIndicatorLines[4].m_nWidth;  
        }


        //---------------------------------------------------------------------
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // Reads the controls back in the same series order. The fields are updated before the
            // base handler runs, so anything it triggers sees the new periods, colours and widths.
            m_nPeriod1 = (int)PeriodUpDown1.Value;
            m_nPeriod2 = (int)PeriodUpDown2.Value;
            m_nPeriod3 = (int)PeriodUpDown3.Value;
            m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
            m_arIndicatorLines[1].m_nColor = ColorBox2.BackColor;
            m_arIndicatorLines[2].m_nColor = ColorBox3.BackColor;
            m_arIndicatorLines[3].m_nColor = ColorBox4.BackColor;
            m_arIndicatorLines[4].m_nColor = ColorBox5.BackColor;
            m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
            m_arIndicatorLines[1].m_nWidth = (int)WidthUpDown2.Value;
            m_arIndicatorLines[2].m_nWidth = (int)WidthUpDown3.Value;
            m_arIndicatorLines[3].m_nWidth = (int)WidthUpDown4.Value;
            m_arIndicatorLines[4].m_nWidth = (int)WidthUpDown5.Value;
            base.OnApplyProperties(sender, e);
        }


    }
}
