/*
 * Computes and draws a MACD histogram: the difference between a MACD series and its signal line,
 * shown as bars around a zero line. CalculateData builds the whole series from the symbol's bars.
 * CalculateLastValue runs on each tick, rebuilds or appends only the final point, and relies on
 * CalculateData having filled the two private lists first. A missing value is carried as
 * float.MinValue, and any bar where either input is missing stores that marker. Create builds the
 * property page controls, ShowProperties copies the fields into them, and OnApplyProperties copies
 * them back before handing over to the base class.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace BrameRo.Indicators
{
    public class CMACDHistoIndicator : CIndicator
    {
        // переменные окна свойств
        private Label Signallabel;  
        private Label LongPeriodLabel;
        private Label ShortPeriodLabel;
        private Label SignalPeriodlabel;
        private Label WidthLabel1;
        private Label ColorLabel1;
        private PictureBox ColorBox1;
        private NumericUpDown SignalPeriodUpDown;
        private NumericUpDown WidthUpDown1;
        private NumericUpDown LongPeriodUpDown;
        private NumericUpDown ShortPeriodUpDown;
        private ComboBox SourceFieldCombo;
        private ComboBox TypeCombo;
        private Label SourceFieldLabel;
        private Label TypeLabel;

        //данные
        private ArrayList arMACDData;
        /// <summary>
        /// Per-bar MACD values and their signal average, kept index-aligned with the symbol's bars
        /// so CalculateLastValue can compare counts; float.MinValue marks bars with no value yet.
        /// </summary>
        private ArrayList arMACDSignalData;

        //тип скользящей средней
        public MA_TYPE m_nType;

        // константы описания индикатора
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE; // используемое поле
        /// <summary>
        /// m_nPeriod1 is the short average period and m_nPeriod2 the long one, as the property page
        /// maps them; m_nPeriod3 is the signal average period. The property page lets each range
        /// from 0 to 9999.
        /// </summary>
        public Int32 m_nPeriod1 = 5;  // первый период
        public Int32 m_nPeriod2 = 7;  // второй период 
        public Int32 m_nPeriod3 = 3;  // третий период 

        /// <summary>
        /// Adds no indicator line itself, while the other methods index m_arIndicatorLines[0].
        /// </summary>
        public CMACDHistoIndicator()
        {

        }
        /// <summary>
        /// Sets up a single blue histogram line with a horizontal level at 0, so bars above it mean
        /// MACD is over its signal and bars below mean it is under.
        /// </summary>
        public CMACDHistoIndicator(CGraphic oGraphic)
            : base("MACDHisto", oGraphic, false)
        {
            // одна линия индикатора синего цвета
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines[0].m_nColor = Color.Blue;
            m_arIndicatorLines[0].m_nLineType = LINE_TYPE.HISTOGRAM;
            m_arIndicatorLines[0].AddHorisontalLine(0F);
            m_arIndicatorLines[0].m_nHorisontalLinesColor = Color.Blue;

        }
        // внутреннее создание
        public override void Create()
        {
            // Runs before any control is added to Page.
            base.Create();
            // создаем контролы окна свойств
            Signallabel = new Label();
            LongPeriodLabel = new Label();
            ShortPeriodLabel = new Label();
            SignalPeriodlabel = new Label();
            ColorLabel1 = new Label();
            WidthLabel1 = new Label();
            TypeLabel = new Label();
            SourceFieldLabel = new Label();
            ShortPeriodUpDown = new NumericUpDown();
            LongPeriodUpDown = new NumericUpDown();
            ColorBox1 = new PictureBox();
            WidthUpDown1 = new NumericUpDown();
            SignalPeriodUpDown = new NumericUpDown();
            TypeCombo = new ComboBox();
            SourceFieldCombo = new ComboBox();        

            // группируем контролы
            Page.Controls.Add(SourceFieldCombo);
            Page.Controls.Add(TypeCombo);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(SignalPeriodUpDown);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(LongPeriodUpDown);
            Page.Controls.Add(ShortPeriodUpDown);
            Page.Controls.Add(Signallabel);
            Page.Controls.Add(SignalPeriodlabel);
            Page.Controls.Add(SourceFieldLabel);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(LongPeriodLabel);
            Page.Controls.Add(ShortPeriodLabel);

            // свойства и расположение контролов
       

            ColorBox1.Location = new Point(50, 84);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new System.Drawing.Size(61, 20);

            SignalPeriodUpDown.Location = new System.Drawing.Point(130, 128);
            SignalPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            SignalPeriodUpDown.TabIndex = 9;
            SignalPeriodUpDown.Minimum = 0;
            SignalPeriodUpDown.Maximum = 9999;
          
            WidthUpDown1.Location = new Point(180, 84);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            WidthUpDown1.TabIndex = 9;
       

            LongPeriodUpDown.Location = new System.Drawing.Point(133, 33);
            LongPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            LongPeriodUpDown.TabIndex = 9;
       
            LongPeriodUpDown.Minimum = 0;
            LongPeriodUpDown.Maximum = 9999;

            ShortPeriodUpDown.Location = new Point(133, 10);
            ShortPeriodUpDown.Name = "ShorPeriodUpDown";
            ShortPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            ShortPeriodUpDown.TabIndex = 9;
          
            ShortPeriodUpDown.Minimum = 0;
            ShortPeriodUpDown.Maximum = 9999;
            Signallabel.Location = new Point(8, 111);
            Signallabel.Size = new System.Drawing.Size(159, 17);
            SignalPeriodlabel.Location = new Point(11, 130);
            SignalPeriodlabel.Size = new System.Drawing.Size(110, 16);
            WidthLabel1.Location = new Point(116, 86);
            WidthLabel1.Size = new System.Drawing.Size(58, 17);
            ColorLabel1.Location = new Point(12, 85);
            ColorLabel1.Size = new System.Drawing.Size(34, 17);
            LongPeriodLabel.Location = new Point(13, 37);
            LongPeriodLabel.Size = new System.Drawing.Size(110, 16);
            ShortPeriodLabel.Location = new Point(13, 14);
            ShortPeriodLabel.Size = new System.Drawing.Size(110, 16);

            // ShowProperties and OnApplyProperties cast SelectedIndex to and from MA_TYPE, so
            // items 0, 1, 2 must keep the same order as the enum's numeric values.
            TypeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            TypeCombo.Items.Add("SMA");  
            TypeCombo.Items.Add("WMA");
            TypeCombo.Items.Add("EMA");
        
            TypeCombo.Location = new Point(118, 156);
            TypeCombo.Size = new System.Drawing.Size(100, 22);
            TypeCombo.TabIndex = 19;
            TypeLabel.Location = new Point(11, 156);
            TypeLabel.Size = new System.Drawing.Size(51, 22);
            SourceFieldLabel.Location = new Point(14, 60);
            SourceFieldLabel.Size = new System.Drawing.Size(51, 22);

            // The same index cast is used with SOURCE_FIELD, so Open, High, Low, Close must match
            // that enum's numeric order.
            SourceFieldCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            SourceFieldCombo.Items.Add("Open");
           
            SourceFieldCombo.Items.Add("High");
            SourceFieldCombo.Items.Add("Low");
            SourceFieldCombo.Items.Add("Close");

            SourceFieldCombo.Location = new Point(118, 57);
            SourceFieldCombo.Name = "SourceFieldCombo";
            SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
            SourceFieldCombo.TabIndex = 19;

            // заполняем текстовок
            Signallabel.Text = Program.m_oLocalization.sSignalLine;
            LongPeriodLabel.Text = Program.m_oLocalization.sLongPeriod;
            ShortPeriodLabel.Text = Program.m_oLocalization.sShortPeriod;
            SignalPeriodlabel.Text = Program.m_oLocalization.sPeriod;
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            TypeLabel.Text = Program.m_oLocalization.sType;
            SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;

            // подписываемся на клик для выбора цвета
            ColorBox1.Click += new EventHandler(ColorBox1_Click);
            // возвращаем размещение панелей на место, т.к. они были изменены для отображения имени индикатора
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);

        }
        // выбор цвета
        private void ColorBox1_Click(object sender, EventArgs e)
        {
            // The dialog starts from the box's current color; cancelling leaves it unchanged, and
            // the line itself takes the color only when OnApplyProperties runs.
            ColorDialog oColorDlg = new ColorDialog();
            oColorDlg.Color = ColorBox1.BackColor;
            if (oColorDlg.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox1.BackColor = oColorDlg.Color;
            }
        }
        // внешнее создание индикатора (перерасчет данных индикатора)
        public override void CalculateData()
        {
            base.CalculateData();
            // New lists are made on every full recalculation, so points appended by
            // CalculateLastValue are discarded and rebuilt here.
            arMACDData = new ArrayList();
            arMACDSignalData = new ArrayList();

            // Fills arMACDData from the symbol's bars with the two periods, then averages that
            // series with m_nType over m_nPeriod3 to get the signal line.
            CMACDIndicator.CalculateMACDIndicator(m_oGraphic.m_oSymbol, m_nField, arMACDData, m_nPeriod1, m_nPeriod2);
            CMAIndicator.CalculateMAIndicator(arMACDData, arMACDSignalData, m_nType, m_nPeriod3, 0);

            for (Int32 i = 0; i < arMACDData.Count; i++)
            {
                // Starts as the missing marker and stays so when either input at this index is
                // float.MinValue.
                float fValue = float.MinValue;

                // Only indices that the signal series also covers get a histogram point; for
                // example, MACD 1.5 and signal 1.2 give a bar of 0.3.
                if (i <= arMACDSignalData.Count - 1)
                {
                    float fValue1 = (float)arMACDData[i];
                    float fValue2 = (float)arMACDSignalData[i];
                    if (fValue1 != float.MinValue && fValue2 != float.MinValue)
                    {
                        fValue = fValue1 - fValue2;
                    }

                    m_arIndicatorLines[0].m_arData.Add(fValue);
                }

            }

        }
        // обновление последней точки индикатора. вызывается по приходу каждого тика
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                // Equal counts mean the current bar already has a point, so this tick replaces it:
                // with 100 bars and 100 MACD values, the last entry of all three lists is dropped
                // and rebuilt, leaving 100. With 101 bars nothing is dropped and one point is
                // appended for the new bar.
                if (m_oGraphic.m_oSymbol.m_arData.Count == arMACDData.Count)
                {
                    // удаляем последнее значение
                    arMACDData.RemoveAt(arMACDData.Count - 1);
                    arMACDSignalData.RemoveAt(arMACDSignalData.Count - 1);
                    //
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);

                }

                ArrayList arMAData1;
                ArrayList arMAData2;
                // рассчитываем новую точку
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, this.m_nField, out arMAData1, MA_TYPE.EXPONENTIAL, m_nPeriod1, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                // Both averages run over all bars, since an exponential average depends on the
                // whole history.
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, this.m_nField, out arMAData2, MA_TYPE.EXPONENTIAL, m_nPeriod2, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                float fValue1 = float.MinValue;

                float fValue2 = (float)arMAData1[arMAData1.Count - 1];
                float fValue3 = (float)arMAData2[arMAData2.Count - 1];

                if (fValue2 != float.MinValue && fValue3 != float.MinValue)
                {
                    // MACD is the short average minus the long one, e.g. 10.4 - 10.1 = 0.3; if
                    // either average is missing, the point stays float.MinValue.
                    fValue1 = fValue2 - fValue3;
                }
                arMACDData.Add(fValue1);

                // The signal point is the m_nType average of the MACD values, which include the
                // value just appended, so the append must come first.
                List<float> arValues = CMathematics.CalculateMA(arMACDData, m_nType, m_nPeriod3, 0, arMACDData.Count - 1);
                arMACDSignalData.Add(arValues[arValues.Count - 1]);

                // Runs exactly once, for the index just appended to both lists, and repeats the
                // histogram step of CalculateData for that single bar.
                for (Int32 i = arMACDData.Count - 1; i < arMACDData.Count; i++)
                {
                    float fValue = float.MinValue;

                    {
                        fValue1 = (float)arMACDData[i];
                        fValue2 = (float)arMACDSignalData[i];
                        if (fValue1 != float.MinValue && fValue2 != float.MinValue)
                        {
                            fValue = fValue1 - fValue2;
                        }

                        m_arIndicatorLines[0].m_arData.Add(fValue);
                    }

                }

            }
            catch (Exception oEx)
            {
                // Any exception, including a null list when CalculateData has not run yet, is
                // logged with its message instead of being thrown to the caller.
                Program.Log("Ошибка при попытке обновления MACDHist-индикатора " + oEx.Message.ToString());
            }
        }
        // отображение свойств индикатора в окне
        public override void ShowProperties()
        {
            // NumericUpDown.Value throws if given a number outside Minimum..Maximum, so periods
            // must stay within 0 to 9999 and the width within the box's default 0 to 100.
            ShortPeriodUpDown.Value = m_nPeriod1;
            LongPeriodUpDown.Value = m_nPeriod2;
            SignalPeriodUpDown.Value = m_nPeriod3;
            // The enum's numeric value is used directly as the list index, relying on the item
            // order set in Create.
            TypeCombo.SelectedIndex = (Int32)m_nType;
            SourceFieldCombo.SelectedIndex = (Int32)m_nField;

            ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
            WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
        }
        // подтверждение изменения свойств индикатора в окне
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // меняем константы, отвечающие за описание индикатора
            m_nPeriod1 = (Int32)ShortPeriodUpDown.Value;
            // The short box feeds m_nPeriod1 and the long box m_nPeriod2, mirroring
            // ShowProperties; changing one mapping without the other would swap the periods on
            // every apply.
            m_nPeriod2 = (Int32)LongPeriodUpDown.Value;
            m_nPeriod3 = (Int32)SignalPeriodUpDown.Value;
            m_nType = (MA_TYPE)TypeCombo.SelectedIndex;
            m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
            // The zero line takes the same color and width as the histogram bars.
            m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
            m_arIndicatorLines[0].m_nWidth = (Int32)WidthUpDown1.Value;
            m_arIndicatorLines[0].m_nHorisontalLinesColor = ColorBox1.BackColor;
            m_arIndicatorLines[0].m_nHorisontalLinesWidth = (Int32)WidthUpDown1.Value;

            // применяем варииации окна
            base.OnApplyProperties(sender, e);
        }
    }

}
