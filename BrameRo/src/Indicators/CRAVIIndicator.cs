/*
 * Computes the RAVI chart indicator as one line: for each bar it takes a short and a long simple
 * moving average of the close and plots 10000 × (short − long) / long. CalculateData builds the
 * whole series, while CalculateLastValue recomputes only the newest bar's value. float.MinValue
 * marks bars that have no value. Create builds the settings controls on the properties page,
 * ShowProperties loads the fields into them, and OnApplyProperties writes them back before calling
 * the base handler.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    public class CRAVIIndicator : CIndicator
    {
        /// <summary>
        /// Short and long averaging windows in bars; the dialog limits both to 0 through 9999.
        /// </summary>
        public int m_nPeriod1 = 7;
        public int m_nPeriod2 = 65;
        /// <summary>
        /// Round-trips the TypeComboBox selection, cast to and from MA_TYPE by index.
        /// </summary>
        public MA_TYPE m_nType;

        private Label Periodlabel1;
        private NumericUpDown Period1UpDown;
        private PictureBox ColorBox1;
        private NumericUpDown WidthUpDown1;
        private NumericUpDown Period2UpDown;
        private Label Periodlabel2;
        private Label ColorLabel1;
        private Label WidthLabel1;
        private ComboBox TypeComboBox;
        private Label TypeLabel;

        public CRAVIIndicator()
        { }

        public CRAVIIndicator(CGraphic oGraphic)
            : base("RAVI", oGraphic, false)
        {
            m_nPrecisionDigits = 0;

            // The single line created here is index 0, which every method below reads and writes.
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines[0].m_nColor = Color.Red;
        }

        public override void Create()
        {
            base.Create();

            this.TypeComboBox = new ComboBox();
            this.ColorBox1 = new PictureBox();
            this.Period2UpDown = new NumericUpDown();
            this.Period1UpDown = new NumericUpDown();
            this.WidthUpDown1 = new NumericUpDown();
            this.TypeLabel = new Label();
            this.WidthLabel1 = new Label();
            this.ColorLabel1 = new Label();
            this.Periodlabel2 = new Label();
            this.Periodlabel1 = new Label();

            Page.Controls.Add(this.TypeComboBox);
            Page.Controls.Add(this.ColorBox1);
            Page.Controls.Add(this.Period2UpDown);
            Page.Controls.Add(this.Period1UpDown);
            Page.Controls.Add(this.WidthUpDown1);
            Page.Controls.Add(this.TypeLabel);
            Page.Controls.Add(this.WidthLabel1);
            Page.Controls.Add(this.ColorLabel1);
            Page.Controls.Add(this.Periodlabel2);
            Page.Controls.Add(this.Periodlabel1);

            // SelectedIndex is cast straight to MA_TYPE and back, so this item order has to match
            // that enum's values.
            this.TypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TypeComboBox.Items.Add("SMA");
            this.TypeComboBox.Items.Add("WMA");
            this.TypeComboBox.Items.Add("EMA");
            this.TypeComboBox.Location = new System.Drawing.Point(80, 110);
            this.TypeComboBox.Size = new System.Drawing.Size(100, 22);
            this.TypeComboBox.TabIndex = 26;

            this.ColorBox1.Location = new System.Drawing.Point(58, 77);
            this.ColorBox1.Size = new System.Drawing.Size(61, 20);

            this.Period2UpDown.Location = new System.Drawing.Point(132, 46);
            this.Period2UpDown.Size = new System.Drawing.Size(85, 22);
            this.Period2UpDown.TabIndex = 9;
            // ShowProperties assigns the period fields directly to Value, so a stored period
            // outside 0 to 9999 would make that assignment throw.
            this.Period2UpDown.Minimum = 0;
            this.Period2UpDown.Maximum = 9999;

            this.Period1UpDown.Location = new System.Drawing.Point(133, 17);
            this.Period1UpDown.Size = new System.Drawing.Size(85, 22);
            this.Period1UpDown.TabIndex = 9;
            this.Period1UpDown.Minimum = 0;
            this.Period1UpDown.Maximum = 9999;

            // No range is set, so the NumericUpDown default of 0 to 100 bounds the line width.
            this.WidthUpDown1.Location = new System.Drawing.Point(185, 76);
            this.WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown1.TabIndex = 9;


            this.TypeLabel.Location = new System.Drawing.Point(10, 112);
            this.TypeLabel.Size = new System.Drawing.Size(64, 16);
            this.TypeLabel.Text = Program.m_oLocalization.sType;

            this.WidthLabel1.Location = new System.Drawing.Point(123, 79);
            this.WidthLabel1.Size = new System.Drawing.Size(56, 16);
            this.WidthLabel1.Text = Program.m_oLocalization.sLineWidth;

            this.ColorLabel1.Location = new System.Drawing.Point(10, 79);
            this.ColorLabel1.Size = new System.Drawing.Size(45, 16);
            this.ColorLabel1.Text = Program.m_oLocalization.sColor;

            this.Periodlabel2.Location = new System.Drawing.Point(10, 46);
            this.Periodlabel2.Size = new System.Drawing.Size(79, 16);
            this.Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";

            this.Periodlabel1.Location = new System.Drawing.Point(10, 19);
            this.Periodlabel1.Size = new System.Drawing.Size(82, 16);
            this.Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";
            // Clicking the swatch only recolors the box; the line itself takes the color in
            // OnApplyProperties.
            ColorBox1.Click += new EventHandler(ColorBox1_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        void ColorBox1_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox1.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                ColorBox1.BackColor = oColorDialog.Color;
        }

        public override void CalculateData()
        {
            base.CalculateData();

            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            ArrayList arMA1 = new ArrayList();
            ArrayList arMA2 = new ArrayList();

            // Both averages run over the close of the full bar list; entries equal to
            // float.MinValue are treated as missing below.
            CMAIndicator.CalculateMAIndicator(oSymbol, SOURCE_FIELD.CLOSE, arMA1, MA_TYPE.SIMPLE, m_nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(oSymbol, SOURCE_FIELD.CLOSE, arMA2, MA_TYPE.SIMPLE, m_nPeriod2, 0);

            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                // Kept for bars past the end of either average list, where either average is
                // missing, or where the long average is zero.
                float fValue = float.MinValue;

                if (i < arMA1.Count)
                {
                    float fMA1 = (float)arMA1[i];
                    if (i < arMA2.Count)
                    {
                        float fMA2 = (float)arMA2[i];
                        if (fMA1 != float.MinValue && fMA2 != float.MinValue && fMA2 != 0)
                        {
                            // E.g. an MA1 of 1.0100 and an MA2 of 1.0000 give 10000 × 0.0100 /
                            // 1.0000 = 100.
                            fValue = 10000 * (fMA1 - fMA2) / fMA2;
                        }
                    }
                }

                // Exactly one value is appended per bar, so the line stays index-aligned with
                // m_arData.
                m_arIndicatorLines[0].m_arData.Add(fValue);
            }
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                ArrayList arMA1 = new ArrayList();
                ArrayList arMA2 = new ArrayList();

                // A value for every bar means the last bar is being updated, so its old value is
                // dropped. Otherwise a new bar arrived, and a value is only appended.
                if (m_arIndicatorLines[0].m_arData.Count == oSymbol.m_arData.Count)
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);

                // Each average covers just the last period bars, from index Count − period to
                // Count − 1, and only its final element is used. With fewer bars than the period
                // the start index is negative, and any exception from here on is caught below.
                CMathematics.CalculateMA(oSymbol.m_arData, SOURCE_FIELD.CLOSE, out arMA1, MA_TYPE.SIMPLE, m_nPeriod1, oSymbol.m_arData.Count - m_nPeriod1, oSymbol.m_arData.Count - 1);
                CMathematics.CalculateMA(oSymbol.m_arData, SOURCE_FIELD.CLOSE, out arMA2, MA_TYPE.SIMPLE, m_nPeriod2, oSymbol.m_arData.Count - m_nPeriod2, oSymbol.m_arData.Count - 1);

                // A zero long average yields float.MinValue in place of a division.
                if ((float)arMA2[arMA2.Count - 1] != 0)
                    m_arIndicatorLines[0].m_arData.Add(10000 * ((float)arMA1[arMA1.Count - 1] - (float)arMA2[arMA2.Count - 1]) / (float)arMA2[arMA2.Count - 1]);
                else
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the line keeps whatever state it
                // reached before the failure.
                Program.Log("Ошибка при попытке обновления RAVI " + ex.Message.ToString());
            }
        }

        public override void ShowProperties()
        {
            // Copies the current fields into the controls; the combo index relies on m_nType
            // matching an item position.
            Period1UpDown.Value = m_nPeriod1;
            Period2UpDown.Value = m_nPeriod2;
            TypeComboBox.SelectedIndex = (int)m_nType;

            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // The decimal control values are truncated to int.
            m_nPeriod1 = (int)Period1UpDown.Value;
            m_nPeriod2 = (int)Period2UpDown.Value;
            m_nType = (MA_TYPE)TypeComboBox.SelectedIndex;

            m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
            m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;

            // Runs after the fields are updated so the base handler sees the new settings.
            base.OnApplyProperties(sender, e);
        }
    }
}
