using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Globalization;

using Color = System.Drawing.Color;
using Hashtable = System.Collections.Hashtable;
using Graphics = System.Drawing.Graphics;
using ArrayList = System.Collections.ArrayList;
using ApplicationException = System.ApplicationException;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Line order is fixed and every method relies on it: index 0 is the upper band, 1 the average,
    /// 2 the lower band.
    /// </summary>
    public class CBollingerIndicator : CIndicator
    {
        /// <summary>
        /// Averaging method passed to CMAIndicator and CMathematics. Its integer value is used as
        /// the TypeCombo index and back, so the combo items SMA, WMA, EMA must follow the MA_TYPE
        /// order.
        /// </summary>
        public MA_TYPE m_nType;

        private Label Periodlabel;
        private Label WidthLabel1;
        private Label ColorLabel1;
        private PictureBox ColorBox2;
        private PictureBox ColorBox1;
        private NumericUpDown PeriodUpDown;
        private NumericUpDown WidthUpDown2;
        private NumericUpDown WidthUpDown1;
        private Label WidthLabel2;
        private Label ColorLabel2;
        private ComboBox SourceFieldCombo;
        private Label SourceFieldLabel;
        private ComboBox TypeCombo;
        private Label TypeLabel;
        private TextBox BolingerWidthTextBox;
        private PictureBox ColorBox3;
        private NumericUpDown WidthUpDown3;
        private Label BolingerWidthLabel;
        private Label WidthLabel3;
        private Label ColorLabel3;

        /// <summary>
        /// Fixed en-US culture, so the band width is shown and parsed with a dot decimal separator
        /// whatever the system settings are.
        /// </summary>
        CultureInfo m_oCulture = new CultureInfo("en-US");
        /// <summary>
        /// Same rule as m_nType: the enum value and the SourceFieldCombo index are cast into each
        /// other, so the items Open, High, Low, Close must follow the SOURCE_FIELD order.
        /// </summary>
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;

        /// <summary>
        /// Defaults: a 20-candle window, bands 2.5 deviations away from the average.
        /// </summary>
        public int m_nPeriod = 20;
        public float m_fWidth = 2.5f;


        public CBollingerIndicator()
        { }
        /// <summary>
        /// Creates the three lines in band order; upper and lower bands share a default color, the
        /// average gets its own.
        /// </summary>
        public CBollingerIndicator(CGraphic oGraphic)
            : base("Bollinger", oGraphic, true)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));

            m_arIndicatorLines[0].m_nColor = Color.Red;
            m_arIndicatorLines[1].m_nColor = Color.LightGreen;
            m_arIndicatorLines[2].m_nColor = Color.Red;
        }

        /// <summary>
        /// The controls are assigned only here, so ShowProperties and OnApplyProperties need this
        /// to have run first.
        /// </summary>
        public override void Create()
        {
            base.Create();

            SourceFieldCombo = new ComboBox();
            ColorBox2 = new PictureBox();
            ColorBox1 = new PictureBox();
            PeriodUpDown = new NumericUpDown();
            WidthUpDown2 = new NumericUpDown();
            WidthUpDown1 = new NumericUpDown();
            Periodlabel = new Label();
            SourceFieldLabel = new Label();
            WidthLabel2 = new Label();
            ColorLabel2 = new Label();
            WidthLabel1 = new Label();
            ColorLabel1 = new Label();
            TypeLabel = new Label();
            TypeCombo = new ComboBox();
            ColorLabel3 = new Label();
            WidthLabel3 = new Label();
            WidthUpDown3 = new NumericUpDown();
            ColorBox3 = new PictureBox();
            BolingerWidthLabel = new Label();
            BolingerWidthTextBox = new TextBox();
            // Page
            this.Page.Controls.Add(this.BolingerWidthTextBox);
            this.Page.Controls.Add(this.TypeCombo);
            this.Page.Controls.Add(this.SourceFieldCombo);
            this.Page.Controls.Add(this.ColorBox3);
            this.Page.Controls.Add(this.ColorBox2);
            this.Page.Controls.Add(this.ColorBox1);
            this.Page.Controls.Add(this.PeriodUpDown);
            this.Page.Controls.Add(this.WidthUpDown3);
            this.Page.Controls.Add(this.WidthUpDown2);
            this.Page.Controls.Add(this.WidthUpDown1);
            this.Page.Controls.Add(this.BolingerWidthLabel);
            this.Page.Controls.Add(this.Periodlabel);
            this.Page.Controls.Add(this.TypeLabel);
            this.Page.Controls.Add(this.WidthLabel3);
            this.Page.Controls.Add(this.SourceFieldLabel);
            this.Page.Controls.Add(this.ColorLabel3);
            this.Page.Controls.Add(this.WidthLabel2);
            this.Page.Controls.Add(this.ColorLabel2);
            this.Page.Controls.Add(this.WidthLabel1);
            this.Page.Controls.Add(this.ColorLabel1);
            // SourceFieldCombo
            SourceFieldCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Item positions equal SOURCE_FIELD values; OnApplyProperties casts the selected index
            // straight to the enum.
            SourceFieldCombo.Items.Add("Open");
            SourceFieldCombo.Items.Add("High");
            SourceFieldCombo.Items.Add("Low");
            SourceFieldCombo.Items.Add("Close");
            SourceFieldCombo.Location = new Point(118, 66);
            SourceFieldCombo.Name = "SourceFieldCombo";
            SourceFieldCombo.Size = new Size(100, 22);
            SourceFieldCombo.TabIndex = 19;
            // ColorBox2
            ColorBox2.Location = new Point(49, 144);
            ColorBox2.Name = "ColorBox2";
            ColorBox2.Size = new Size(61, 20);
            // ColorBox1
            ColorBox1.Location = new Point(49, 119);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new Size(61, 20);
            // PeriodUpDown
            PeriodUpDown.Location = new Point(133, 11);
            PeriodUpDown.Name = "PeriodUpDown";
            PeriodUpDown.Size = new Size(85, 22);
            PeriodUpDown.TabIndex = 9;
            // Range 0 to 9999; the value becomes m_nPeriod, and ShowProperties throws if a stored
            // period falls outside it.
            PeriodUpDown.Minimum = 0;
            PeriodUpDown.Maximum = 9999;
            // WidthUpDown2
            WidthUpDown2.Location = new Point(179, 143);
            WidthUpDown2.Name = "WidthUpDown2";
            WidthUpDown2.Size = new Size(49, 22);
            WidthUpDown2.TabIndex = 9;
            // WidthUpDown1
            WidthUpDown1.Location = new Point(179, 119);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new Size(49, 22);
            WidthUpDown1.TabIndex = 9;
            // Periodlabel
            Periodlabel.Location = new Point(14, 13);
            Periodlabel.Name = "Periodlabel";
            Periodlabel.Size = new Size(110, 16);
            Periodlabel.Text = Program.m_oLocalization.sPeriod;
            // SourceFieldLabel
            SourceFieldLabel.Location = new Point(14, 66);
            SourceFieldLabel.Name = "SourceFieldLabel";
            SourceFieldLabel.Size = new Size(51, 22);
            SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;
            // WidthLabel2
            WidthLabel2.Location = new Point(115, 147);
            WidthLabel2.Name = "WidthLabel2";
            WidthLabel2.Size = new Size(58, 17);
            WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
            // ColorLabel2
            ColorLabel2.Location = new Point(11, 147);
            ColorLabel2.Name = "ColorLabel2";
            ColorLabel2.Size = new Size(34, 17);
            ColorLabel2.Text = Program.m_oLocalization.sColor;
            // WidthLabel1
            WidthLabel1.Location = new Point(115, 121);
            WidthLabel1.Name = "WidthLabel1";
            WidthLabel1.Size = new Size(58, 17);
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            // ColorLabel1
            ColorLabel1.Location = new Point(11, 120);
            ColorLabel1.Name = "ColorLabel1";
            ColorLabel1.Size = new Size(34, 17);
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            // TypeLabel
            this.TypeLabel.Location = new System.Drawing.Point(14, 93);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new System.Drawing.Size(51, 22);
            this.TypeLabel.Text = Program.m_oLocalization.sType;
            // TypeCombo
            this.TypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Positions must equal MA_TYPE values, since SelectedIndex and m_nType are cast into
            // each other.
            this.TypeCombo.Items.Add("SMA");
            this.TypeCombo.Items.Add("WMA");
            this.TypeCombo.Items.Add("EMA");
            this.TypeCombo.Location = new System.Drawing.Point(118, 93);
            this.TypeCombo.Name = "TypeCombo";
            this.TypeCombo.Size = new System.Drawing.Size(100, 22);
            this.TypeCombo.TabIndex = 19;
            // ColorLabel3
            ColorLabel3.Location = new Point(11, 172);
            ColorLabel3.Name = "ColorLabel3";
            ColorLabel3.Size = new Size(34, 17);
            ColorLabel3.Text = Program.m_oLocalization.sColor;
            // WidthLabel3
            WidthLabel3.Location = new Point(115, 172);
            WidthLabel3.Name = "WidthLabel3";
            WidthLabel3.Size = new Size(58, 17);
            WidthLabel3.Text = Program.m_oLocalization.sLineWidth;
            // WidthUpDown3
            WidthUpDown3.Location = new Point(179, 168);
            WidthUpDown3.Name = "WidthUpDown3";
            WidthUpDown3.Size = new Size(49, 22);
            WidthUpDown3.TabIndex = 9;
            // ColorBox3
            ColorBox3.Location = new Point(49, 169);
            ColorBox3.Name = "ColorBox3";
            ColorBox3.Size = new Size(61, 20);
            // BolingerWidthLabel
            BolingerWidthLabel.Location = new Point(14, 40);
            BolingerWidthLabel.Name = "BolingerWidthLabel";
            BolingerWidthLabel.Size = new Size(98, 20);
            BolingerWidthLabel.Text = "Ширина";
            // BolingerWidthTextBox
            BolingerWidthTextBox.Location = new Point(118, 39);
            BolingerWidthTextBox.Name = "BolingerWidthTextBox";
            BolingerWidthTextBox.Size = new Size(100, 21);
            BolingerWidthTextBox.TabIndex = 34;
            // Matches the m_fWidth default; ShowProperties replaces it with the stored width at
            // one decimal.
            BolingerWidthTextBox.Text = "2.5";

            // A clicked box opens a color dialog; the chosen color stays in the box until
            // OnApplyProperties copies it into its line.
            ColorBox1.Click += new EventHandler(ColorBox1_Click);
            ColorBox2.Click += new EventHandler(ColorBox2_Click);
            ColorBox3.Click += new EventHandler(ColorBox3_Click);

            // Resumes layout on the properties form without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Cancelling the dialog leaves the box color as it was. The three handlers differ only in
        /// which box they edit.
        /// </summary>
        private void ColorBox1_Click(Object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox1.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                ColorBox1.BackColor = oColorDialog.Color;
        }
        private void ColorBox2_Click(Object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox2.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                ColorBox2.BackColor = oColorDialog.Color;
        }
        private void ColorBox3_Click(Object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox3.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                ColorBox3.BackColor = oColorDialog.Color;
        }

        public override void CalculateData()
        {
            base.CalculateData();

            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            // The average is skipped only when there are no candles. float.MinValue serves as the
            // marker for a missing value throughout.
            if (oSymbol.m_arData.Count > 0)
                CMAIndicator.CalculateMAIndicator(oSymbol, m_nField, m_arIndicatorLines[1].m_arData, m_nType, m_nPeriod, 0);

            // Example with m_nPeriod 3, m_fWidth 2, average 10 at candle i and window values 9,
            // 10, 11: squared distances 1, 0, 1 sum to 2, deviation is sqrt(2/3) about 0.816, so
            // the bands are about 11.63 and 8.37.
            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fUpLimit=float.MinValue;
                float fDownLimit = float.MinValue;

                // Bands are computed only where the source value exists. Candles without data get
                // float.MinValue in lines 0 and 2, which keeps them as long as the average line.
                float fData = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
                if (fData != float.MinValue)
                {
                    float fBandsMA = (float)m_arIndicatorLines[1].m_arData[i];
                    // i > m_nPeriod - 1 means i >= m_nPeriod, so indices 0 to m_nPeriod-1 get no
                    // bands; with period 20 the first band is at index 20. It also keeps i - j at
                    // 1 or more in the loop below.
                    if (fBandsMA != float.MinValue && i > this.m_nPeriod - 1)
                    {
                        float sum = 0;
                        for (int j = 0; j < this.m_nPeriod; j++)
                        {
                            float fBandsData = m_oGraphic.m_oSymbol.GetFieldData(i - j, m_nField);

                            sum += (fBandsData - fBandsMA) * (fBandsData - fBandsMA);
                        }
                        // Divides by m_nPeriod, not m_nPeriod-1, and measures distance from the
                        // current average rather than from the window's own mean.
                        float fDeviation = (float)Math.Sqrt(sum / this.m_nPeriod);

                        fUpLimit = fBandsMA + this.m_fWidth * fDeviation;
                        fDownLimit = fBandsMA - this.m_fWidth * fDeviation;
                    }
                }

                m_arIndicatorLines[0].m_arData.Add(fUpLimit);
                m_arIndicatorLines[2].m_arData.Add(fDownLimit);
            }
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                // Equal counts mean the last candle is being updated, so the last entry of every
                // line is dropped and recomputed; otherwise a new candle was added and each line
                // grows by one.
                if (oSymbol.m_arData.Count == m_arIndicatorLines[1].m_arData.Count)
                {
                    for (int i = 0; i < m_arIndicatorLines.Count; i++)
                        m_arIndicatorLines[i].m_arData.RemoveAt(m_arIndicatorLines[i].m_arData.Count - 1);

                }
                // Computes the average over all candles, as an exponential one needs; only its
                // final value is kept.
                ArrayList arData = CMathematics.CalculateMA(oSymbol.m_arData, m_nField, m_nType, m_nPeriod, 0, oSymbol.m_arData.Count - 1);
                m_arIndicatorLines[1].m_arData.Add((float)arData[arData.Count - 1]);

                float fUpLimit = float.MinValue;
                float fDownLimit = float.MinValue;

                float fData = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1, m_nField);

                float fBandsMA = (float)m_arIndicatorLines[1].m_arData[m_oGraphic.m_oSymbol.m_arData.Count - 1];
                // Count > m_nPeriod is CalculateData's i > m_nPeriod - 1 applied to the last index
                // Count-1, so a full rebuild and a last-value update give the same bands.
                if (fBandsMA != float.MinValue && m_oGraphic.m_oSymbol.m_arData.Count > this.m_nPeriod)
                {
                    float sum = 0;
                    for (int j = 0; j < this.m_nPeriod; j++)
                    {
                        float fBandsData = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1 - j, m_nField);

                        sum += (fBandsData - fBandsMA) * (fBandsData - fBandsMA);
                    }
                    float fDeviation = (float)Math.Sqrt(sum / this.m_nPeriod);

                    fUpLimit = fBandsMA + this.m_fWidth * fDeviation;
                    fDownLimit = fBandsMA - this.m_fWidth * fDeviation;
                }

                m_arIndicatorLines[0].m_arData.Add(fUpLimit);
                m_arIndicatorLines[2].m_arData.Add(fDownLimit);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a failed update leaves the lines as they
                // were at the point of failure.
                Program.Log("Ошибка при попытке обновления индикатора Болинджера - " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Fills the controls from stored settings; the width is shown with one decimal in en-US,
        /// so 2.34 appears as "2.3" and applying then stores 2.3.
        /// </summary>
        public override void ShowProperties()
        {
            PeriodUpDown.Value = m_nPeriod;
            TypeCombo.SelectedIndex = (int)m_nType;
            SourceFieldCombo.SelectedIndex = (int)m_nField;
            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_nColor;
            ColorBox3.BackColor = m_arIndicatorLines[2].m_nColor;
            // NumericUpDown.Value throws ArgumentOutOfRangeException for a width outside the
            // control's range, which stays at its default 0 to 100 here.
            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
            WidthUpDown2.Value = m_arIndicatorLines[1].m_nWidth;
            WidthUpDown3.Value = m_arIndicatorLines[2].m_nWidth;
            BolingerWidthTextBox.Text = m_fWidth.ToString("F1", m_oCulture);
        }

        /// <summary>
        /// The text box is parsed with en-US rules, so "2,5" fails or misreads. A parse error is
        /// reported before any setting is assigned, and base.OnApplyProperties is skipped.
        /// </summary>
        public override void OnApplyProperties(Object sender, EventArgs e)
        {
            try
            {
                m_fWidth = float.Parse(BolingerWidthTextBox.Text, m_oCulture);
                m_nPeriod = (int)PeriodUpDown.Value;
                m_nType = (MA_TYPE)TypeCombo.SelectedIndex;
                m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
                m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
                m_arIndicatorLines[1].m_nColor = ColorBox2.BackColor;
                m_arIndicatorLines[2].m_nColor = ColorBox3.BackColor;
                m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
                m_arIndicatorLines[1].m_nWidth = (int)WidthUpDown2.Value;
                m_arIndicatorLines[2].m_nWidth = (int)WidthUpDown3.Value;
                // Reached only after every setting above is stored; a parse error skips the base
                // call along with them.
                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }
    }
}
