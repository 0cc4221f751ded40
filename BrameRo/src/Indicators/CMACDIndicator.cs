/*
 * Implements a MACD indicator: the first line is the difference between a short and a long
 * exponential moving average of one price field, and the second line (the signal) is a moving
 * average of that difference, of a selectable type. The constructor that takes a graphic sets up
 * both lines, Create builds the properties page, ShowProperties copies the fields into its
 * controls, and OnApplyProperties copies them back. CalculateData rebuilds both series over all
 * bars, while CalculateLastValue recomputes only the newest point of each line. Both calculations
 * use float.MinValue to mark points that have no value.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;

namespace BrameRo.Indicators
{        
    public class CMACDIndicator : CIndicator
    {
        /// <summary>
        /// Price field both EMAs read; its numeric value is used directly as the SourceFieldCombo
        /// index in ShowProperties.
        /// </summary>
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Average type of the signal line only; the MACD line itself always uses
        /// MA_TYPE.EXPONENTIAL. Left unset, it holds the enum's zero value.
        /// </summary>
        public MA_TYPE m_nType;

        /// <summary>
        /// Short EMA period, edited through ShortPeriodUpDown; with m_nPeriod2 = 7 and this at 5,
        /// the MACD point is EMA(5) − EMA(7).
        /// </summary>
        public int m_nPeriod1 = 5;
        /// <summary>
        /// Long EMA period, edited through LongPeriodUpDown.
        /// </summary>
        public int m_nPeriod2 = 7;
        /// <summary>
        /// Signal-line period: how many MACD points each signal point averages.
        /// </summary>
        public int m_nPeriod3 = 3;
        
        #region Form control elements

        Label Signallabel;
        Label LongPeriodLabel;
        Label ShortPeriodLabel;
        Label SignalPeriodlabel;
        
        Label WidthLabel1;
        Label ColorLabel1;
        PictureBox ColorBox2;
        PictureBox ColorBox1;
        NumericUpDown SignalPeriodUpDown;
        NumericUpDown WidthUpDown2;
        NumericUpDown WidthUpDown1;
        NumericUpDown LongPeriodUpDown;
        NumericUpDown ShortPeriodUpDown;
        Label WidthLabel2;
        Label ColorLabel2;
        ComboBox SourceFieldCombo;
        ComboBox TypeCombo;
        private Label TypeLabel;
        private Label SourceFieldLabel;

        #endregion

        public CMACDIndicator()
        {
        }

        public CMACDIndicator(CGraphic oGraphic)
            : base("MACD", oGraphic, false)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines.Add(new CIndicatorLine(true));

            m_arIndicatorLines[0].m_nColor = Color.Red;
            m_arIndicatorLines[1].m_nColor = Color.Blue;
            m_arIndicatorLines[1].m_nLineStyle = DashStyle.Dash;
        }

        /// <summary>
        /// base.Create runs before any control is added to Page. Each control is then given only a
        /// position, size and tab index, and its text comes from the localization table at the end.
        /// </summary>
        public override void Create()
        {
            base.Create();

            this.Signallabel = new System.Windows.Forms.Label();
            this.ColorLabel2 = new System.Windows.Forms.Label();
            this.WidthLabel2 = new System.Windows.Forms.Label();
            this.ShortPeriodLabel = new System.Windows.Forms.Label();
            this.ShortPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            this.LongPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            this.LongPeriodLabel = new System.Windows.Forms.Label();
            this.ColorBox1 = new System.Windows.Forms.PictureBox();
            this.WidthUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.ColorLabel1 = new System.Windows.Forms.Label();
            this.WidthLabel1 = new System.Windows.Forms.Label();
            this.SignalPeriodlabel = new System.Windows.Forms.Label();
            this.SignalPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            this.WidthUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.ColorBox2 = new System.Windows.Forms.PictureBox();
            this.TypeCombo = new System.Windows.Forms.ComboBox();
            this.TypeLabel = new System.Windows.Forms.Label();
            this.SourceFieldCombo = new System.Windows.Forms.ComboBox();
            this.SourceFieldLabel = new System.Windows.Forms.Label();

            this.Page.Controls.Add(this.SourceFieldCombo);
            this.Page.Controls.Add(this.TypeCombo);
            this.Page.Controls.Add(this.ColorBox2);
            this.Page.Controls.Add(this.ColorBox1);
            this.Page.Controls.Add(this.SignalPeriodUpDown);
            this.Page.Controls.Add(this.WidthUpDown2);
            this.Page.Controls.Add(this.WidthUpDown1);
            this.Page.Controls.Add(this.LongPeriodUpDown);
            this.Page.Controls.Add(this.ShortPeriodUpDown);
            this.Page.Controls.Add(this.Signallabel);
            this.Page.Controls.Add(this.SignalPeriodlabel);
            this.Page.Controls.Add(this.SourceFieldLabel);
            this.Page.Controls.Add(this.WidthLabel2);
            this.Page.Controls.Add(this.TypeLabel);
            this.Page.Controls.Add(this.ColorLabel2);
            this.Page.Controls.Add(this.WidthLabel1);
            this.Page.Controls.Add(this.ColorLabel1);
            this.Page.Controls.Add(this.LongPeriodLabel);            
            this.Page.Controls.Add(this.ShortPeriodLabel);

            // 
            // ColorBox2
            // 
            this.ColorBox2.Location = new System.Drawing.Point(49, 180);
            this.ColorBox2.Name = "ColorBox2";
            this.ColorBox2.Size = new System.Drawing.Size(61, 20);

            // 
            // ColorBox1
            // 
            this.ColorBox1.Location = new System.Drawing.Point(50, 84);
            this.ColorBox1.Name = "ColorBox1";
            this.ColorBox1.Size = new System.Drawing.Size(61, 20);

            // 
            // uiSignalPeriodUpDown
            // 
            this.SignalPeriodUpDown.Location = new System.Drawing.Point(130, 128);
            this.SignalPeriodUpDown.Size = new System.Drawing.Size(85,22);
            this.SignalPeriodUpDown.TabIndex = 9;
            this.SignalPeriodUpDown.Minimum = 0;
            this.SignalPeriodUpDown.Maximum = 9999;

            // 
            // uiWidthUpDown2
            // 
            this.WidthUpDown2.Location = new System.Drawing.Point(179, 180);
            this.WidthUpDown2.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown2.TabIndex = 9;

            // 
            // uiWidthUpDown1
            // 
            this.WidthUpDown1.Location = new System.Drawing.Point(180, 84);
            this.WidthUpDown1.Name = "WidthUpDown1";
            this.WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown1.TabIndex = 9;

            // 
            // LongPeriodUpDown
            // 
            this.LongPeriodUpDown.Location = new System.Drawing.Point(133, 33);
            this.LongPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            this.LongPeriodUpDown.TabIndex = 9;
            this.LongPeriodUpDown.Minimum = 0;
            this.LongPeriodUpDown.Maximum = 9999;

            // 
            // ShortPeriodUpDown
            // 
            this.ShortPeriodUpDown.Location = new System.Drawing.Point(133, 10);
            this.ShortPeriodUpDown.Name = "ShorPeriodUpDown";
            this.ShortPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            this.ShortPeriodUpDown.TabIndex = 9;
            this.ShortPeriodUpDown.Minimum = 0;
            this.ShortPeriodUpDown.Maximum = 9999;

            // 
            // SignalLabel
            // 
            this.Signallabel.Location = new System.Drawing.Point(8, 111);
            this.Signallabel.Size = new System.Drawing.Size(159, 17);

            // 
            // SignalPeriodlabel
            // 
            this.SignalPeriodlabel.Location = new System.Drawing.Point(11, 130);
            this.SignalPeriodlabel.Size = new System.Drawing.Size(110, 16);
            
            // 
            // WidthLabel2
            // 
            this.WidthLabel2.Location = new System.Drawing.Point(115, 182);
            this.WidthLabel2.Size = new System.Drawing.Size(58, 17);

            // 
            // ColorLabel2
            // 
            this.ColorLabel2.Location = new System.Drawing.Point(11, 180);
            this.ColorLabel2.Size = new System.Drawing.Size(34, 17);
            
            // 
            // WidthLabel1
            // 
            this.WidthLabel1.Location = new System.Drawing.Point(116, 86);
            this.WidthLabel1.Size = new System.Drawing.Size(58, 17);

            // 
            // ColorLabel1
            // 
            this.ColorLabel1.Location = new System.Drawing.Point(12, 85);
            this.ColorLabel1.Size = new System.Drawing.Size(34, 17);

            // 
            // LongLabel
            // 
            this.LongPeriodLabel.Location = new System.Drawing.Point(13, 37);
            this.LongPeriodLabel.Size = new System.Drawing.Size(110, 16);

            // 
            // ShortLabel
            // 
            this.ShortPeriodLabel.Location = new System.Drawing.Point(13, 14);
            this.ShortPeriodLabel.Size = new System.Drawing.Size(110, 16);

            // 
            // TypeCombo
            // 
            this.TypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // The item order must follow the numeric order of MA_TYPE, because the selected index
            // is cast straight to and from that enum.
            this.TypeCombo.Items.Add("SMA");
            this.TypeCombo.Items.Add("WMA");
            this.TypeCombo.Items.Add("EMA");

            this.TypeCombo.Location = new System.Drawing.Point(118, 156);
            this.TypeCombo.Size = new System.Drawing.Size(100, 22);
            this.TypeCombo.TabIndex = 19;
            
            // 
            // TypeLabel
            // 
            this.TypeLabel.Location = new System.Drawing.Point(11, 156);
            this.TypeLabel.Size = new System.Drawing.Size(51, 22);

            // 
            // SourceField
            // 
            this.SourceFieldLabel.Location = new System.Drawing.Point(14, 60);
            this.SourceFieldLabel.Size = new System.Drawing.Size(51, 22);
            
            this.SourceFieldCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // As with TypeCombo, this order must match SOURCE_FIELD's numeric values, since
            // SelectedIndex and m_nField are cast into each other.
            this.SourceFieldCombo.Items.Add("Open");
            this.SourceFieldCombo.Items.Add("High");
            this.SourceFieldCombo.Items.Add("Low");
            this.SourceFieldCombo.Items.Add("Close");
            
            this.SourceFieldCombo.Location = new System.Drawing.Point(118, 57);
            this.SourceFieldCombo.Name = "SourceFieldCombo";
            this.SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
            this.SourceFieldCombo.TabIndex = 19;
            
            // Localization
            this.Signallabel.Text = Program.m_oLocalization.sSignalLine;
            this.LongPeriodLabel.Text = Program.m_oLocalization.sLongPeriod;
            this.ShortPeriodLabel.Text = Program.m_oLocalization.sShortPeriod;
            this.SignalPeriodlabel.Text = Program.m_oLocalization.sPeriod;
            this.ColorLabel1.Text = this.ColorLabel2.Text = Program.m_oLocalization.sColor;
            this.WidthLabel1.Text = this.WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
            this.TypeLabel.Text = Program.m_oLocalization.sType;
            this.SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;

            //Event
            this.ColorBox1.Click += new EventHandler(ColorBox1_Click);
            this.ColorBox2.Click += new EventHandler(ColorBox2_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Opens a color dialog seeded with the box's current color and owned by the properties
        /// form. The box changes only when the user confirms with OK, so cancelling keeps the old
        /// color.
        /// </summary>
        void ColorBox1_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox1.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == System.Windows.Forms.DialogResult.OK)
            {
                ColorBox1.BackColor = oColorDialog.Color;
            }
        }

        void ColorBox2_Click(object sender, EventArgs e)
        {
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = ColorBox2.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == System.Windows.Forms.DialogResult.OK)
            {
                ColorBox2.BackColor = oColorDialog.Color;
            }        
        }

        /// <summary>
        /// Computes two EMAs of nField over all of the symbol's bars into temporary lists, then
        /// replaces the contents of arData with their point-by-point difference. For example, EMAs
        /// of 10.5 and 10.2 at one bar give 0.3.
        /// </summary>
        public static void CalculateMACDIndicator(CSymbol oSymbol, SOURCE_FIELD nField, ArrayList arData, int nPeriod1, int nPeriod2)
        {
            ArrayList arMAData1, arMAData2;

            arMAData1 = new ArrayList();
            arMAData2 = new ArrayList();

            CMAIndicator.CalculateMAIndicator(oSymbol, nField, arMAData1, MA_TYPE.EXPONENTIAL, nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(oSymbol, nField, arMAData2, MA_TYPE.EXPONENTIAL, nPeriod2, 0);

            // The caller's list is cleared only after both EMAs are computed, so it is always
            // rebuilt from scratch rather than appended to.
            arData.Clear();

            for (int i = 0; i < arMAData1.Count; i++)
            {
                float newValue = float.MinValue;

                // Caps the output at the shorter of the two EMA lists, so an index past arMAData2
                // is never read.
                if (i > arMAData2.Count - 1)
                    break;

                float fValue1 = (float)arMAData1[i];
                float fValue2 = (float)arMAData2[i];            

                // While either EMA is still in its warm-up (float.MinValue), the point keeps
                // float.MinValue instead of a meaningless difference.
                if (fValue1 != float.MinValue && fValue2 != float.MinValue)
                    newValue = fValue1 - fValue2;
                
                arData.Add(newValue);
            }
        }

        public override void CalculateData()
        {
            base.CalculateData();
            
            // calculate first line
            CalculateMACDIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData, m_nPeriod1, m_nPeriod2);       

            // calculate second line
            CMAIndicator.CalculateMAIndicator(m_arIndicatorLines[0].m_arData, m_arIndicatorLines[1].m_arData, m_nType, m_nPeriod3, 0);
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            
            try
            {
                // first data is always calculated so fill with correct first data
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                }

                ArrayList arMAData1, arMAData2;

                // Each EMA is computed over all bars, since it depends on the whole history.
                // With fewer bars than the period whatever error follows is caught below and only
                // logged.
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arMAData1,
                    MA_TYPE.EXPONENTIAL, m_nPeriod1, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                // The last argument limits the calculation to the final bar index, Count − 1.
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arMAData2,
                    MA_TYPE.EXPONENTIAL, m_nPeriod2, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);

                // Stays float.MinValue when either EMA has no value yet, matching the rule in
                // CalculateMACDIndicator.
                float newValue = float.MinValue;
                float fValue1 = (float)arMAData1[arMAData1.Count-1];
                float fValue2 = (float)arMAData2[arMAData2.Count-1];
           
                if (fValue1 != float.MinValue && fValue2 != float.MinValue)
                    newValue = fValue1 - fValue2;
                
                m_arIndicatorLines[0].m_arData.Add(newValue);

                // The signal point is the m_nType average of the MACD values, as in
                // CalculateData.
                List<float> arValues = CMathematics.CalculateMA(
                    m_arIndicatorLines[0].m_arData, m_nType,
                    m_nPeriod3, 0, m_arIndicatorLines[0].m_arData.Count - 1);

                // Only the last averaged value is used, since that is the point for the newest
                // bar.
                m_arIndicatorLines[1].m_arData.Add(arValues[arValues.Count - 1]);                
            }
            catch (Exception ex)
            {
                // Any failure is only logged. If it happens after the removal above, both lines
                // stay one point short until the next update or a full CalculateData.
                Program.Log("Ошибка при попытке обновления MACD-индикатора " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Setting a NumericUpDown Value outside its Minimum and Maximum throws. The period fields
        /// must therefore lie in 0–9999, and the widths within the width controls' default range.
        /// </summary>
        public override void ShowProperties()  
        {   
            ShortPeriodUpDown.Value = m_nPeriod1;
            LongPeriodUpDown.Value = m_nPeriod2;
            SignalPeriodUpDown.Value = m_nPeriod3;
            TypeCombo.SelectedIndex = ((int)m_nType);
            SourceFieldCombo.SelectedIndex = ((int)m_nField);
            
            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_nColor;

            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
            WidthUpDown2.Value = m_arIndicatorLines[1].m_nWidth;
        }

        /// <summary>
        /// The fields are written before the base call, so whatever the base class does on apply
        /// sees the new periods, type, field, colors and widths.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            m_nPeriod1 = (int)ShortPeriodUpDown.Value;
            m_nPeriod2 = (int)LongPeriodUpDown.Value;
            m_nPeriod3 = (int)SignalPeriodUpDown.Value;
            // The combos only offer their items, so SelectedIndex is the picked item's enum
            // value.
            m_nType = (MA_TYPE)TypeCombo.SelectedIndex;
            m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;

            m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
            m_arIndicatorLines[1].m_nColor = ColorBox2.BackColor;
            m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
            m_arIndicatorLines[1].m_nWidth = (int)WidthUpDown2.Value;            

            base.OnApplyProperties(sender, e);                      
        }
    }
}
