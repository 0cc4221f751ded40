/*
 * Implements a moving-average chart indicator that keeps one line of values for a symbol, along
 * with a property page to edit its settings. The static CalculateMAIndicator overloads fill a line
 * in two steps: they pad it with float.MinValue entries for the time shift, then append the
 * averages returned by CMathematics.CalculateMA. CalculateData rebuilds the whole line that way,
 * while CalculateLastValue only replaces or appends the newest value. Create must run before
 * ShowProperties and OnApplyProperties, because it builds the controls those two copy settings
 * into and out of. The public settings fields are shared by every path and are serialized, while
 * the controls are excluded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Xml.Serialization;
using BrameRo.LogicMehanic;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Built with a graphic, it holds one indicator line, and every calculation and property method
    /// reads or writes m_arIndicatorLines[0].
    /// </summary>
    public class CMAIndicator: CIndicator
    {
        //поля 
        public int m_nAverangingPeriod = 20;
        /// <summary>
        /// Vertical shift in percent of each value; for example, 2 turns an average of 100 into
        /// 102, and -2 turns it into 98.
        /// </summary>
        public float m_fYShift;
        /// <summary>
        /// Number of bars the line is pushed right: that many float.MinValue entries lead the line,
        /// so it holds bar count plus m_nTimeShift values; the editor allows 0 to 9999.
        /// </summary>
        public int m_nTimeShift;
        /// <summary>
        /// Price field that is averaged; its numeric value doubles as the index into the source
        /// combo box (Open, High, Low, Close).
        /// </summary>
        public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Averaging method; its numeric value is likewise used as the index into the SMA, WMA, EMA
        /// list.
        /// </summary>
        public MA_TYPE m_nType;
	
        //конструкторы
        public CMAIndicator()
        { }

        /// <summary>
        /// Registers the indicator under the name MA with the given graphic and adds its single
        /// line; the parameterless constructor above does neither.
        /// </summary>
        public CMAIndicator(CGraphic oGraphic):base("MA" ,oGraphic, true)
        { m_arIndicatorLines.Add(new CIndicatorLine(true)); }

        /// <summary>
        /// Fixed en-US culture, so the Y shift is shown and parsed with a dot whatever the system
        /// locale; for example, 1.5 is shown as 1.50.
        /// </summary>
        [XmlIgnore]
        private System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");

        //методы
        public override void Create()
        {
            try
            {
                base.Create();

                //правильная позиция нужна для нормального отображения на устройствах с другим масштабом экрана, чем на компе
                label1 = new Label();
                label2 = new Label();
                label3 = new Label();
                label4 = new Label();
                label5 = new Label();
                label6 = new Label();
                label7 = new Label();

                // The fields keep references to these controls so that ShowProperties and
                // OnApplyProperties can reach them later.
                oAverangingPeriodUpDown = new NumericUpDown();
                oTimeShiftUpDown = new NumericUpDown();
                oSourceFieldComboBox = new System.Windows.Forms.ComboBox();
                oLineWidthUpDown = new NumericUpDown();
                oTypeComboBox = new ComboBox();
                oColorBox = new System.Windows.Forms.PictureBox();
                oYShiftTextBox = new System.Windows.Forms.TextBox();

                Page.Controls.Add(label1);
                Page.Controls.Add(label2);
                Page.Controls.Add(label3);
                Page.Controls.Add(label4);
                Page.Controls.Add(label5);
                Page.Controls.Add(label6);
                Page.Controls.Add(label7);
                Page.Controls.Add(oSourceFieldComboBox);
                Page.Controls.Add(oTimeShiftUpDown);
                Page.Controls.Add(oAverangingPeriodUpDown);
                Page.Controls.Add(oTypeComboBox);
                Page.Controls.Add(oLineWidthUpDown);
                Page.Controls.Add(oColorBox);
                Page.Controls.Add(oYShiftTextBox);

                // Labels sit in a column at x 17, in rows 30 pixels apart, from y 10 for the type
                // down to y 190 for the line width; each input sits at x 133 (the color box at
                // 134), 3 pixels above its label.
                label6.Location = new System.Drawing.Point(17, 10);
                label6.Size = new System.Drawing.Size(110, 20);
                label6.Text = Program.m_oLocalization.sType;

                label2.Location = new System.Drawing.Point(17, 40);
                label2.Size = new System.Drawing.Size(110, 20);
                label2.Text = Program.m_oLocalization.sAverangingPeriod;

                label1.Location = new System.Drawing.Point(17, 70);
                label1.Size = new System.Drawing.Size(110, 20);
                label1.Text = Program.m_oLocalization.sTimeShift;

                label7.Location = new System.Drawing.Point(17, 100);
                label7.Size = new System.Drawing.Size(110, 20);
                label7.Text = Program.m_oLocalization.sYShift;

                label3.Location = new System.Drawing.Point(17, 130);
                label3.Size = new System.Drawing.Size(110, 20);
                label3.Text = Program.m_oLocalization.sSourceField;

                label4.Location = new System.Drawing.Point(17, 160);
                label4.Size = new System.Drawing.Size(110, 20);
                label4.Text = Program.m_oLocalization.sColor;

                label5.Location = new System.Drawing.Point(17, 190);
                label5.Size = new System.Drawing.Size(110, 20);
                label5.Text = Program.m_oLocalization.sLineWidth;

                oTypeComboBox.Location = new System.Drawing.Point(133, 7);
                oTypeComboBox.Size = new System.Drawing.Size(100, 22);
                // DropDownList style lets the user only pick an item, so the enum casts never
                // receive -1 from typed text.
                oTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                // Item order is what maps to MA_TYPE: indices 0, 1 and 2 are cast to and from the
                // enum directly.
                oTypeComboBox.Items.Add("SMA");
                oTypeComboBox.Items.Add("WMA");
                oTypeComboBox.Items.Add("EMA");

                oAverangingPeriodUpDown.Location = new System.Drawing.Point(133, 37);
                oAverangingPeriodUpDown.Size = new System.Drawing.Size(81, 22);
                // These limits bound what ShowProperties may assign, since NumericUpDown.Value
                // throws ArgumentOutOfRangeException for a value outside Minimum to Maximum, such
                // as a stored period of 0.
                oAverangingPeriodUpDown.Minimum = 1;
                oAverangingPeriodUpDown.Maximum = 999;

                oTimeShiftUpDown.Location = new System.Drawing.Point(133, 67);
                oTimeShiftUpDown.Size = new System.Drawing.Size(81, 22);
                oTimeShiftUpDown.Minimum = 0;
                oTimeShiftUpDown.Maximum = 9999;

                oYShiftTextBox.Location = new System.Drawing.Point(133, 97);
                oYShiftTextBox.Size = new System.Drawing.Size(81, 22);

                oSourceFieldComboBox.Location = new System.Drawing.Point(133, 127);
                oSourceFieldComboBox.Size = new System.Drawing.Size(100, 22);
                oSourceFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                // The order Open, High, Low, Close is the SOURCE_FIELD numbering that the casts
                // rely on.
                oSourceFieldComboBox.Items.Add("Open");
                oSourceFieldComboBox.Items.Add("High");
                oSourceFieldComboBox.Items.Add("Low");
                oSourceFieldComboBox.Items.Add("Close");

                oColorBox.Location = new System.Drawing.Point(134, 157);
                oColorBox.Size = new System.Drawing.Size(81, 22);
                // The color is picked through a dialog on click and held in BackColor until it is
                // applied.
                oColorBox.Click += new EventHandler(oColorBox_Click);
					
                oLineWidthUpDown.Location = new System.Drawing.Point(133, 187);
                oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
                oLineWidthUpDown.Minimum = 1;
                oLineWidthUpDown.Maximum = 5;

                // ResumeLayout(false) resumes layout logic on the properties form without forcing
                // an immediate layout pass.
                m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
            }
            catch (Exception ex) { Program.ExceptionMessage(ex); }
        }

        private void oColorBox_Click(object sender, EventArgs e)
        {
            // The dialog starts from the box's current color and is owned by the properties form;
            // on Cancel the box keeps its old color, and nothing reaches the line until
            // OnApplyProperties.
            ColorDialog oColorDialog = new ColorDialog();
            oColorDialog.Color = oColorBox.BackColor;
            if (oColorDialog.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            { oColorBox.BackColor = oColorDialog.Color; }
        }

        /// <summary>
        /// Overload with a zero vertical shift.
        /// </summary>
        public static void CalculateMAIndicator(CSymbol oSymbol, SOURCE_FIELD nField, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift)
        { CalculateMAIndicator(oSymbol, nField, arData, nType, nAverangingPeriod, nTimeShift, 0); }

        public static void CalculateMAIndicator(CSymbol oSymbol, SOURCE_FIELD nField, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift, float fYShift)
        {
            // The output is rebuilt from scratch on each call, so earlier contents are discarded.
            arData.Clear();

            // Leading float.MinValue entries act as empty slots: with nTimeShift 3, the average
            // for bar 0 lands at index 3.
            for (int i = 0; i < nTimeShift; i++)
            { arData.Add(float.MinValue); }

            List<float> fMAValues = new List<float>();
            // The average covers all bars from index 0 to the last, and the returned list replaces
            // the one created on the line above.
            fMAValues = CMathematics.CalculateMA(oSymbol.GetListByField(nField), nType, nAverangingPeriod, 0, oSymbol.m_arData.Count - 1);

            //это нужно, чтобы минимальные и максимальные значения не искажались
            for (int i = 0; i < fMAValues.Count; i++)
            {
                // float.MinValue marks a bar with no average and is left as is, so the shift never
                // moves that marker.
                if (fMAValues[i] != float.MinValue)
                { fMAValues[i] += fMAValues[i] * fYShift / 100; }
            }

            try
            {
                // An exception while copying is logged rather than thrown, leaving arData with
                // whatever was appended so far.
                for (int i = 0; i < fMAValues.Count; i++)
                { arData.Add(fMAValues[i]); }
            }
            catch (Exception e) { Program.Log("CMAIndicator: " + e.Message); }
        }

        /// <summary>
        /// Overload passing a zero shift to the one below.
        /// </summary>
        public static void CalculateMAIndicator(ArrayList arSourceData, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift)
        { CalculateMAIndicator(arSourceData, arData, nType, nAverangingPeriod, nTimeShift, 0); }

        /// <summary>
        /// Works on a raw list instead of a symbol: it pads by nTimeShift and appends the
        /// three-argument CMathematics.CalculateMA result over the whole source.
        /// </summary>
        public static void CalculateMAIndicator(ArrayList arSourceData, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift, float fYShift)
        {
            arData.Clear();

            for (int i = 0; i < nTimeShift; i++)
            { arData.Add(float.MinValue); }

            List<float> fMAValues = CMathematics.CalculateMA(arSourceData, nType, nAverangingPeriod);

            for (int i = 0; i < fMAValues.Count; i++)
            { arData.Add(fMAValues[i]); }
        }

        public override void CalculateData()
        {
            base.CalculateData();
            CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData, m_nType, m_nAverangingPeriod, m_nTimeShift, m_fYShift);
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                // When the line already holds a value for the newest bar, that value is dropped so
                // it can be recomputed. With 100 bars, shift 5 and 105 values, the last is removed
                // and re-added, keeping 105; after a new bar makes 101, nothing is removed and the
                // line grows to 106.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count - m_nTimeShift)
                { m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1); }

                float fLastValue = 0;
                List<float> fMAValues = new List<float>();
                // All bars are read, since an exponential average depends on the whole history.
                fMAValues = LogicMehanic.CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData, m_nField, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                // The average is recomputed and only its final element is kept, shifted by
                // m_fYShift as in CalculateData.
                fLastValue = CMathematics.CalculateMA(fMAValues, m_nType, m_nAverangingPeriod, 0, fMAValues.Count - 1)[fMAValues.Count - 1];
                if (fLastValue != float.MinValue)
                { fLastValue += fLastValue * m_fYShift / 100; }
                // Appended after any removal above, so the line grows by one value per new bar and
                // otherwise keeps its length.
                m_arIndicatorLines[0].m_arData.Add(fLastValue);
            }
            catch (ArgumentOutOfRangeException e) { Program.Log("MA: Выход за границы массива " + e.Message.ToString()); }
            catch (Exception e) { Program.Log("Ошибка обновления последнего значения в MA " + e.Message.ToString()); }
        }

        //Properties
        public override void ShowProperties()
        {
            base.ShowProperties();
            
            // Controls are filled from the fields, so Create must have run first.
            oYShiftTextBox.Text = m_fYShift.ToString("F2",m_oCulture);
            oAverangingPeriodUpDown.Value = m_nAverangingPeriod;
            oTimeShiftUpDown.Value = m_nTimeShift;
            // These casts assume the enum values match the combo item order set in Create.
            oSourceFieldComboBox.SelectedIndex = (int)m_nField;
            oTypeComboBox.SelectedIndex = (int)m_nType;

            oColorBox.BackColor = m_arIndicatorLines[0].m_nColor;
            oLineWidthUpDown.Value = m_arIndicatorLines[0].m_nWidth;
        }

        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // Uses en-US parsing, so the shift needs a dot as decimal separator; text that
                // does not parse is reported before any other setting is applied.
                m_fYShift = float.Parse(oYShiftTextBox.Text, m_oCulture);
                m_nAverangingPeriod = (int)oAverangingPeriodUpDown.Value;
                m_nTimeShift = (int)oTimeShiftUpDown.Value;
                // SelectedIndex is cast straight to the enums; with DropDownList style the index
                // stays one of the listed items once ShowProperties has set it.
                m_nField = (SOURCE_FIELD)oSourceFieldComboBox.SelectedIndex;
                m_nType = (MA_TYPE)oTypeComboBox.SelectedIndex;

                m_arIndicatorLines[0].m_nWidth = (int)oLineWidthUpDown.Value;
                m_arIndicatorLines[0].m_nColor = oColorBox.BackColor;

                // The base is called only after every field and line setting is stored, so it
                // works with the new values; if any step throws, it is not called.
                base.OnApplyProperties(sender, e);
            }
            catch (Exception ex)
            {
                // Failures are shown to the user instead of being thrown; settings stored before
                // the failing step stay changed.
                Program.ExceptionMessage(ex);
            }
        }

        //служебные динамические контролы
        [XmlIgnore]
        public Label label1;
        [XmlIgnore]
        public Label label2;
        [XmlIgnore]
        public Label label3;
        [XmlIgnore]
        public Label label4;
        [XmlIgnore]
        public Label label5;
        [XmlIgnore]
        public Label label6;
        [XmlIgnore]
        public Label label7;
        /// <summary>
        /// Like the labels, the input controls are kept out of XML serialization and are null until
        /// Create runs.
        /// </summary>
        [XmlIgnore]
        public NumericUpDown oTimeShiftUpDown;
        [XmlIgnore]
        public NumericUpDown oAverangingPeriodUpDown;
        [XmlIgnore]
        public ComboBox oSourceFieldComboBox;
        [XmlIgnore]
        public ComboBox oTypeComboBox;
        [XmlIgnore]
        public NumericUpDown oLineWidthUpDown;
        [XmlIgnore]
        public PictureBox oColorBox;
        [XmlIgnore]
        public TextBox oYShiftTextBox;

    }
}
