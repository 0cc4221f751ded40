/*
 * Computes a price oscillator, the simple moving average of closing prices over m_nPeriod1 bars
 * minus the one over m_nPeriod2 bars, and builds the property-page controls that edit the periods,
 * average type, line colour and width. CalculateData fills the single indicator line with one
 * value per bar, while CalculateLastValue recomputes only the newest value from the last window of
 * each period. Create must run before ShowProperties or OnApplyProperties, because those read and
 * write the controls it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    public class CPriceOscillatorIndicator : CIndicator
    {
        /// <summary>
        /// Average type chosen on the property page; its integer value is used directly as the
        /// combo box index, so it lines up with the SMA, WMA, EMA item order.
        /// </summary>
        public MA_TYPE m_nType;

        /// <summary>
        /// Averaging periods in bars; the oscillator is the period-1 average minus the period-2
        /// average, and the property page allows 0 to 9999 for each.
        /// </summary>
        public int m_nPeriod1 = 5;
        public int m_nPeriod2 = 7;

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        public CPriceOscillatorIndicator()
            : base()
        {
        }

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        public CPriceOscillatorIndicator(CGraphic oGraphic) :
            base("Price Oscillator", oGraphic, false)
        {
            // Four decimal places are shown, and the one line added here is the
            // m_arIndicatorLines[0] that both calculations write to.
            m_nPrecisionDigits = 4;
            m_arIndicatorLines.Add(new CIndicatorLine(true));
            m_arIndicatorLines[0].m_nColor = System.Drawing.Color.Red;
        }

        /// <summary>
        /// Функция создает свойства индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void Create()
        {
            base.Create();
            
            // New controls are created on every call and added to the Page supplied by the base
            // class; the fields below then refer to them.
            TypeComboBox = new ComboBox();
            ColorBox1 = new PictureBox();
            Period2UpDown = new NumericUpDown();
            Period1UpDown = new NumericUpDown();
            WidthUpDown1 = new NumericUpDown();
            TypeLabel = new Label();
            WidthLabel1 = new Label();
            ColorLabel1 = new Label();
            Periodlabel2 = new Label();
            Periodlabel1 = new Label();

            Page.Controls.Add(TypeComboBox);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(Period2UpDown);
            Page.Controls.Add(Period1UpDown);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(Periodlabel2);
            Page.Controls.Add(Periodlabel1);
            TypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            TypeComboBox.Items.Add("SMA");
            TypeComboBox.Items.Add("WMA");
            TypeComboBox.Items.Add("EMA");
            TypeComboBox.Location = new System.Drawing.Point(80, 110);
            TypeComboBox.Size = new System.Drawing.Size(100, 22);
            TypeComboBox.TabIndex = 26;
            ColorBox1.Location = new System.Drawing.Point(58, 77);
            ColorBox1.Size = new System.Drawing.Size(61, 20);
            Period2UpDown.Location = new System.Drawing.Point(132, 46);
            Period2UpDown.Size = new System.Drawing.Size(85, 22);
            Period2UpDown.TabIndex = 9;
			Period2UpDown.Minimum = 0;
            Period2UpDown.Maximum = 9999;

            Period1UpDown.Location = new System.Drawing.Point(133, 17);
            Period1UpDown.Size = new System.Drawing.Size(85, 22);
            Period1UpDown.TabIndex = 9;
            Period1UpDown.Minimum = 0;
            Period1UpDown.Maximum = 9999;
            // The width box keeps NumericUpDown's default range of 0 to 100, and assigning a
            // stored width outside it in ShowProperties throws.
            WidthUpDown1.Location = new System.Drawing.Point(185, 76);
            WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            WidthUpDown1.TabIndex = 9; 
            TypeLabel.Location = new System.Drawing.Point(10, 112);
            TypeLabel.Size = new System.Drawing.Size(64, 16);
            TypeLabel.Text = Program.m_oLocalization.sType;
            WidthLabel1.Location = new System.Drawing.Point(123, 79);
            WidthLabel1.Size = new System.Drawing.Size(56, 16);
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            ColorLabel1.Location = new System.Drawing.Point(10, 79);
            ColorLabel1.Size = new System.Drawing.Size(45, 16);
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            Periodlabel2.Location = new System.Drawing.Point(10, 46);
            Periodlabel2.Size = new System.Drawing.Size(79, 16);
            Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";

            Periodlabel1.Location = new System.Drawing.Point(10, 19);
            Periodlabel1.Size = new System.Drawing.Size(82, 16);
            Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";

            // A picked colour lives only in the box's BackColor until OnApplyProperties copies it
            // into the line.
            ColorBox1.Click += new EventHandler(ColorBox1_Click);
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        void ColorBox1_Click(object sender, EventArgs e)
        {
            // The dialog opens on the box's current colour, and cancelling it leaves the box
            // unchanged.
            ColorDialog dlg = new ColorDialog();
			dlg.Color = ColorBox1.BackColor;

            if (dlg.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                ColorBox1.BackColor = dlg.Color;
            }
        }

        /// <summary>
        /// Функция расчитывает данные индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
			
			CSymbol Symbol = m_oGraphic.m_oSymbol;
            System.Collections.ArrayList arResult = new System.Collections.ArrayList();
            System.Collections.ArrayList arResult2 = new System.Collections.ArrayList();
            // Both averages are simple ones over closing prices, whatever m_nType holds; the loop
            // below treats float.MinValue entries and indexes past the end of either result as
            // missing.
            CMAIndicator.CalculateMAIndicator(Symbol, SOURCE_FIELD.CLOSE, arResult, MA_TYPE.SIMPLE, m_nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(Symbol, SOURCE_FIELD.CLOSE, arResult2, MA_TYPE.SIMPLE, m_nPeriod2, 0);
			
			// One value is added per bar: the difference when both averages exist there, otherwise
			// float.MinValue; e.g. averages 1.2050 and 1.2030 give 0.0020.
			for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
			{
				float Current= float.MinValue;
				
				if ( i < arResult.Count) 
					{
						float Current1 = (float)arResult[i];
						if (i < arResult2.Count)
						{
							float Current2 = (float)arResult2[i];
							if (Current1 != float.MinValue && Current2 != float.MinValue)
							{
								Current = Current1 - Current2;
							} 
						}
					}
				
				m_arIndicatorLines[0].m_arData.Add(Current);
			}
        }

        /// <summary>
        /// Функция расчитывает данные индикатора применительно к последнему значению свечи на графике
        /// <returns>none</returns> 
        /// </summary>
        public override void CalculateLastValue()
        {
			base.CalculateLastValue();
			try
			{
				CSymbol Symbol = m_oGraphic.m_oSymbol;
				System.Collections.ArrayList arResult = new System.Collections.ArrayList();
				System.Collections.ArrayList arResult2 = new System.Collections.ArrayList();
				// If the line already has a value for every bar, the last one belongs to the
				// forming candle and is replaced; if a new bar has arrived, the line is one short
				// and the value is simply appended. E.g. 100 bars and 100 values leave 99 and then
				// 100 again; 101 bars and 100 values give 101.
				if(m_arIndicatorLines[0].m_arData.Count == Symbol.m_arData.Count) m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count-1);

			    // Each average covers only its last window, bars Count - period to Count - 1, and
			    // only the final element of each result is used; with 100 bars and period 5 that
			    // is bars 95 to 99.
			    CMathematics.CalculateMA(Symbol.m_arData, SOURCE_FIELD.CLOSE, out arResult, MA_TYPE.SIMPLE, m_nPeriod1, Symbol.m_arData.Count - m_nPeriod1, Symbol.m_arData.Count - 1);
				CMathematics.CalculateMA(Symbol.m_arData, SOURCE_FIELD.CLOSE, out arResult2, MA_TYPE.SIMPLE, m_nPeriod2, Symbol.m_arData.Count - m_nPeriod2, Symbol.m_arData.Count - 1);
				
				m_arIndicatorLines[0].m_arData.Add((float)arResult[arResult.Count-1] - (float)arResult2[arResult2.Count-1]);	
			}
			catch(Exception e)
			{
				// Any exception is logged with its message instead of being passed to the caller.
				Program.Log("Ошибка при попытке обновления PriceOscillator "+e.Message.ToString());
			}
        }

        /// <summary>
        /// Функция отображает окно свойств индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void ShowProperties()
        {
            // Needs the controls from Create, and assigning a Value outside a box's Minimum and
            // Maximum throws ArgumentOutOfRangeException.
            Period1UpDown.Value = m_nPeriod1;
            Period2UpDown.Value = m_nPeriod2;
            TypeComboBox.SelectedIndex = (int)m_nType;
			ColorBox1.BackColor = m_arIndicatorLines[0].m_nColor;
			WidthUpDown1.Value = m_arIndicatorLines[0].m_nWidth;
        }

        /// <summary>
        /// Функция обрабатывает изменения в окне свойств индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // The decimal control values are truncated to int, and the combo index is cast
            // straight to MA_TYPE, before the base class handles the apply.
            m_nPeriod1 = (int)Period1UpDown.Value;
            m_nPeriod2 = (int)Period2UpDown.Value;
            m_nType = (MA_TYPE)TypeComboBox.SelectedIndex;
			m_arIndicatorLines[0].m_nColor = ColorBox1.BackColor;
			m_arIndicatorLines[0].m_nWidth = (int)WidthUpDown1.Value;
			
            base.OnApplyProperties(sender, e);
        }
		
		/// <summary>
		/// Property-page controls, null until Create runs.
		/// </summary>
		private NumericUpDown Period1UpDown;
        private PictureBox ColorBox1;
        private NumericUpDown WidthUpDown1;
        private NumericUpDown Period2UpDown;
        private Label Periodlabel2;
        private Label ColorLabel1;
        private Label WidthLabel1;
        private ComboBox TypeComboBox;
        private Label Periodlabel1;
        private Label TypeLabel;
    }
}
