/*
 * Builds a zigzag line over the chart's bars: a state machine walks the bars and records a turning
 * point whenever the price moves beyond the reference price by the reversal threshold, either an
 * absolute amount or a percentage of that price, and it moves the latest turning point forward
 * while the price keeps extending in the same direction. Bars between turning points hold
 * float.MinValue until linear interpolation between consecutive turning-point indexes fills them.
 * CalculateData scans the whole series and leaves its state in fields (m_TopIndexes, m_result,
 * NextTop, the reference prices and thresholds); CalculateLastValue needs that state, rolls back
 * to the last confirmed turning point and rescans only the bars after it. Create must run before
 * ShowProperties and OnApplyProperties, which copy settings between the fields and the
 * property-page controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo.Indicators
{
    /// <summary>
    /// POINT uses m_fReversalParameter as a price distance; PERCENT uses that percentage of the
    /// reference price, e.g. 0.5 at 1.2000 gives 0.006. The values equal the positions of Point and
    /// Percent in the method combo box.
    /// </summary>
    public enum ZIGZAG_METHOD
    {
        POINT = 0,
        PERCENT = 1
    }
	 
	
    public class CZigzagIndicator : CIndicator
    {
        public  ZIGZAG_METHOD m_nMethod;

        /// <summary>
        /// Fixed culture so the reversal parameter is written and parsed with a dot as decimal
        /// separator, whatever the system culture is.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");
        /// <summary>
        /// Reversal threshold input; with POINT the default 0.001 is a price move of 0.001, with
        /// PERCENT it means 0.001 percent of the reference price.
        /// </summary>
        public float m_fReversalParameter = 0.001f;
        /// <summary>
        /// The up field is tested for new highs and the down field for new lows; the combo boxes
        /// list Open, High, Low, Close and their positions are cast to SOURCE_FIELD.
        /// </summary>
        public SOURCE_FIELD m_nFieldUp = SOURCE_FIELD.CLOSE;
        public SOURCE_FIELD m_nFieldDown = SOURCE_FIELD.CLOSE;


        // Скрытые переменные
        private List<int> m_TopIndexes;
        /// <summary>
        /// Turning point expected next: Up after a low has been recorded, Down after a high, None
        /// until the first move beyond bar 0's prices. It outlives CalculateData so
        /// CalculateLastValue can continue the scan; m_TopIndexes likewise keeps the turning-point
        /// bar indexes in ascending order, starting at 0.
        /// </summary>
        Top NextTop;
        /// <summary>
        /// Reference prices and thresholds: after a high, MinValue is that bar's down-field price
        /// and a low needs the down field to fall more than m_fReversalParameterForMin below it;
        /// after a low, MaxValue mirrors this with the up field.
        /// </summary>
        float MaxValue, MinValue, m_fReversalParameterForMin, m_fReversalParameterForMax;
        /// <summary>
        /// Turning-point prices with float.MinValue for the other scanned bars until interpolation
        /// fills them; kept so CalculateLastValue can truncate and rescan it.
        /// </summary>
        List<float> m_result;

        public CZigzagIndicator()
            : base()
        {
        }

        /// <summary>
        /// Конструктор индикатора 
        /// </summary>
        public CZigzagIndicator(CGraphic oGraphic)
            : base("ZigZag", oGraphic, true)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(true));
        }

        /// <summary>
        /// Функция создает свойства индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void Create()
        {
            base.Create();
            // Controls go on the base class's Page; top to bottom the rows are method, reversal
            // parameter, down field, up field, colour and line width.
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            oReversalParameterTextBox = new TextBox();
            oSourceFieldUpComboBox = new ComboBox();
            oSourceFieldDownComboBox = new ComboBox();
            oLineWidthUpDown = new NumericUpDown();
            oMethodComboBox = new ComboBox();
            oColorBox = new PictureBox();

            Page.Controls.Add(label1);
            Page.Controls.Add(label2);
            Page.Controls.Add(label3);
            Page.Controls.Add(label4);
            Page.Controls.Add(label5);
			Page.Controls.Add(label6);
            Page.Controls.Add(oSourceFieldUpComboBox);
            Page.Controls.Add(oSourceFieldDownComboBox);
            Page.Controls.Add(oReversalParameterTextBox);
            Page.Controls.Add(oMethodComboBox);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);
            label1.Location = new System.Drawing.Point(10, 69);
            label1.Size = new System.Drawing.Size(120, 20);
            label1.Text = Program.m_oLocalization.sSourceFieldDown;
            label2.Location = new System.Drawing.Point(10, 41);
            label2.Size = new System.Drawing.Size(120, 20);
            label2.Text = Program.m_oLocalization.sReversalParameter;
            label3.Location = new System.Drawing.Point(10, 97);
            label3.Size = new System.Drawing.Size(120, 20);
            label3.Text = Program.m_oLocalization.sSourceFieldUp;
            label4.Location = new System.Drawing.Point(10, 126);
            label4.Size = new System.Drawing.Size(120, 20);
            label4.Text = Program.m_oLocalization.sColor;
            label5.Location = new System.Drawing.Point(10, 155);
            label5.Size = new System.Drawing.Size(120, 20);
            label5.Text = Program.m_oLocalization.sLineWidth;
            label6.Location = new System.Drawing.Point(10, 17);
            label6.Size = new System.Drawing.Size(120, 20);
            label6.Text = Program.m_oLocalization.sMethod;
            oReversalParameterTextBox.Location = new System.Drawing.Point(133, 39);
            oReversalParameterTextBox.Size = new System.Drawing.Size(81, 22);
            oSourceFieldDownComboBox.Location = new System.Drawing.Point(133, 67);
            oSourceFieldDownComboBox.Size = new System.Drawing.Size(81, 22);
            oSourceFieldDownComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item order has to follow SOURCE_FIELD's numeric values, since the selected index is
            // cast straight to that enum and back.
            oSourceFieldDownComboBox.Items.Add("Open");
            oSourceFieldDownComboBox.Items.Add("High");
            oSourceFieldDownComboBox.Items.Add("Low");
            oSourceFieldDownComboBox.Items.Add("Close");
            oSourceFieldUpComboBox.Location = new System.Drawing.Point(133, 95);
            oSourceFieldUpComboBox.Size = new System.Drawing.Size(81, 22);
            oSourceFieldUpComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            oSourceFieldUpComboBox.Items.Add("Open");
            oSourceFieldUpComboBox.Items.Add("High");
            oSourceFieldUpComboBox.Items.Add("Low");
            oSourceFieldUpComboBox.Items.Add("Close");
            oMethodComboBox.Location = new System.Drawing.Point(133, 15);
            oMethodComboBox.Size = new System.Drawing.Size(81, 22);
            oMethodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            oMethodComboBox.Items.Add("Point");
            oMethodComboBox.Items.Add("Percent");
        
            oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
			// Width is limited to 1 to 5, so ShowProperties throws ArgumentOutOfRangeException for
			// a stored width outside that range.
			oLineWidthUpDown.Minimum = 1;
			oLineWidthUpDown.Maximum = 5;
            oColorBox.Location = new System.Drawing.Point(134, 124);
			oColorBox.Size = new System.Drawing.Size(80, 22);
            oColorBox.Click += new EventHandler(oColorBox_Click);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        void oColorBox_Click(object sender, EventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
            // The dialog starts from the current colour; only OK changes the box, and the line
            // takes it when the page is applied.
            dlg.Color = oColorBox.BackColor;
            if (dlg.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
            {
                oColorBox.BackColor = dlg.Color;
            }
        }
		
		/// <summary>
		/// Uses every entry from Start to End that is not float.MinValue as an anchor and
		/// interpolates between neighbouring anchors; entries before the first or after the last
		/// anchor keep their values.
		/// </summary>
		private void GetCorrectPeriodValues(List<float> Values, int Start, int End)
		{
			List<int> TopIndexes = new List<int>();
			for (int i = Start; i <= End; i++)
			{
				if (Values[i] != float.MinValue)
				{
					TopIndexes.Add(i);
				}
			}
			GetCorrectPeriodValues(Values, TopIndexes, Start, End);
		}

		/// <summary>
		/// Interpolates each consecutive pair of indexes in tTopIndexes; the covered range comes
		/// only from that list.
		/// </summary>
		private void GetCorrectPeriodValues(List<float> Values, List<int> tTopIndexes, int Start, int End)
		{
			for (int i = 0; i < tTopIndexes.Count - 1; i++)
			{
				LineIncrement(Values, tTopIndexes[i],tTopIndexes[i+1]);
			}
		}

        /// <summary>
        /// Fills the entries strictly between Start and End with evenly spaced steps, e.g.
        /// Values[2] = 1.0 and Values[6] = 1.4 give an increment of 0.1 and 1.1, 1.2, 1.3. When
        /// Start equals End the float division yields NaN but the loop body never runs.
        /// </summary>
        private void LineIncrement(List<float> Values, int Start, int End)
        {
            float Increment = (Values[End] - Values[Start]) / (End - Start);
            for (int i = Start + 1; i < End; i++)
            {
                Values[i] = Values[i - 1] + Increment;
            }
        }

        /// <summary>
        /// Same interpolation on an ArrayList of boxed floats, used for the indicator line's data;
        /// an entry that is not a boxed float makes the cast throw.
        /// </summary>
        private void LineIncrement(System.Collections.ArrayList Values, int Start, int End)
        {
            float Increment = ((float)Values[End] - (float)Values[Start]) / (End - Start);
            for (int i = Start + 1; i < End; i++)
            {
                Values[i] = (float)Values[i - 1] + Increment;
            }
        }

        /// <summary>
        /// Handles a bar that gives no reversal: CurrentTop and nField describe the last turning
        /// point. If this bar's nField price lies beyond that point's, the old point's entry
        /// becomes float.MinValue, the last turning index moves to Index, the bar's price is
        /// appended and its LastExtremumType price returned as the new reference; otherwise a
        /// float.MinValue placeholder is appended and LastExtremum returned. Either way exactly one
        /// entry is appended.
        /// </summary>
        private float CheckCurrent(SOURCE_FIELD nField,Top CurrentTop, int Index,
                                                   List<float> result,List<int> TopIndexes,float LastExtremum,
                                                                                     SOURCE_FIELD LastExtremumType)
        {
            // Если произошло новое продолжение движения,то мы должны убрать промежуточную точку
            float Current = m_oGraphic.m_oSymbol.GetFieldData(Index, nField);
            float Extremum = m_oGraphic.m_oSymbol.GetFieldData(TopIndexes[TopIndexes.Count - 1], nField);
            if ((CurrentTop == Top.Down && Current < Extremum) || (CurrentTop == Top.Up && Current > Extremum))
            {
                result[TopIndexes[TopIndexes.Count - 1]] = float.MinValue; ;
                TopIndexes[TopIndexes.Count - 1] = Index;
                result.Add(Current);
                return m_oGraphic.m_oSymbol.GetFieldData(Index, LastExtremumType);
            }
            result.Add(float.MinValue);
            return LastExtremum;
        }

        /// <summary>
        /// Функция расчитывает данные индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
			
			m_result = new List<float>();
			
			// When there are bars, bar 0 is the first anchor and gets its down-field price.
			if (m_oGraphic.m_oSymbol.m_arData.Count > 0) 
			{
				m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldDown));
			}
			
		    NextTop = Top.None;
            // Both references stay at bar 0 while NextTop is None, so the first turning point is
            // the first bar that moves more than the threshold beyond bar 0.
            MaxValue = m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldUp);
            MinValue = m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldDown);

            if (m_nMethod == ZIGZAG_METHOD.PERCENT)
            {
                // Percent thresholds scale with the reference price: MinValue 1.2000 and parameter
                // 0.5 give 0.006.
                m_fReversalParameterForMin = MinValue * m_fReversalParameter / 100;
                m_fReversalParameterForMax = MaxValue * m_fReversalParameter / 100;
            }
            else
            {
                m_fReversalParameterForMin = m_fReversalParameter;
                m_fReversalParameterForMax = m_fReversalParameter;
            }
			
            m_TopIndexes = new List<int>();
            m_TopIndexes.Add(0);
            float Current,Last;
            // Bars whose up-field value is float.MinValue are skipped and add no entry to
            // m_result.
            for (int i = 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                Current = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                Last = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                if (Current != float.MinValue)
                {
                    switch (NextTop)
                    {
                        case Top.None:
                            {
                                // POINT example with parameter 0.0010: bar 0's down price 1.2000
                                // and a later down price of 1.1985 differ by 0.0015, so that bar
                                // becomes a low and the next expected point is a high.
                                if (MinValue - Last > m_fReversalParameterForMin)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                    NextTop = Top.Up; MaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    {
                                        m_fReversalParameterForMax = MaxValue * m_fReversalParameter / 100;
                                    }
                                }
                                else if (Current - MaxValue > m_fReversalParameterForMax)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                    NextTop = Top.Down; MinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    {
                                        m_fReversalParameterForMin = MinValue * m_fReversalParameter / 100;
                                    }
                                }
                                else { m_result.Add(float.MinValue); }
                                break;
                            }

                        // A high is the last turning point: a low needs a drop below MinValue
                        // larger than the threshold; otherwise CheckCurrent tests whether this
                        // bar's up price tops the high. E.g. with the high at bar 10 at 1.2050 and
                        // its low 1.2030, bar 11 reaching 1.2060 moves the high to bar 11 and
                        // MinValue to bar 11's low.
                        case Top.Down:
                            {
                                if (MinValue - Last > m_fReversalParameterForMin)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                    NextTop = Top.Up; MaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    {
                                        m_fReversalParameterForMax = MaxValue * m_fReversalParameter / 100;
                                    }
                                }
                                else
                                {
                                    // In PERCENT mode the threshold stays as computed at the
                                    // turning point, even when CheckCurrent moves MinValue.
                                    MinValue = CheckCurrent(m_nFieldUp, Top.Up, i, m_result, m_TopIndexes, MinValue, m_nFieldDown);
                                }
                                break;
                            }

                        // Mirror of Down: a high needs the up price to rise more than
                        // m_fReversalParameterForMax above MaxValue, otherwise CheckCurrent tests
                        // whether the down price undercuts the last low.
                        case Top.Up:
                            {
                                if (Current - MaxValue > m_fReversalParameterForMax)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                    NextTop = Top.Down; MinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    {
                                        m_fReversalParameterForMin = MinValue * m_fReversalParameter / 100;
                                    }
                                }
                                else
                                {
                                    MaxValue = CheckCurrent(m_nFieldDown, Top.Down, i, m_result, m_TopIndexes, MaxValue, m_nFieldUp);
                                }
                                break;
                            }
                    }
                }
            }
			
			// Last bar before the trailing free-space candles: with 120 bars and 5 of them this is
			// bar 114.
			int iIndex = m_oGraphic.m_oSymbol.m_arData.Count-m_oGraphic.m_oSymbol.nFreeSpaceCandles-1;

            // The unfinished last leg is drawn to the last real bar using the field that matches
            // the pending direction (the down field, as for bar 0, while there is none yet), so
            // the line reaches the current price.
            if (iIndex > 0)
			{
				switch (NextTop)
				{
					case Top.None:
					case Top.Down:
						m_result[iIndex] = m_oGraphic.m_oSymbol.GetFieldData(iIndex,m_nFieldDown);
						break;
					case Top.Up:
						m_result[iIndex] = m_oGraphic.m_oSymbol.GetFieldData(iIndex, m_nFieldUp);
						break;
				}
				// That bar is recorded as a provisional turning point, also when it is a turning
				// point already; CalculateLastValue removes it first on each update.
				if (m_TopIndexes[m_TopIndexes.Count-1] <= iIndex) {m_TopIndexes.Add(iIndex);};
				
				
			}
			
			// Interpolation between all turning points, the provisional end point included,
			// replaces the placeholders between them; a repeated final index gives an empty
			// segment.
			GetCorrectPeriodValues(m_result, m_TopIndexes, 0, m_result.Count-1);
			
			// CalculateLastValue removes from the line and from m_result by the same indexes, so
			// it relies on the two having equal lengths.
			for (int i = 0; i < m_result.Count; i++) m_arIndicatorLines[0].m_arData.Add(m_result[i]);
        }

        /// <summary>
        /// Функция расчитывает данные индикатора применительно к последнему значению свечи на графике
        /// <returns>none</returns> 
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
			try{
				
				// Drops the provisional end point added by the previous calculation.
				m_TopIndexes.RemoveAt(m_TopIndexes.Count-1);
				
				// Trims the line and m_result back to the last confirmed turning point; e.g. with
				// turning points 0, 40, 57 and 61 entries, entries 60 down to 58 are removed,
				// leaving 58.
				for (int i = m_arIndicatorLines[0].m_arData.Count - 1; i > m_TopIndexes[m_TopIndexes.Count-1]; i--)
				{
					m_arIndicatorLines[0].m_arData.RemoveAt(i);
					m_result.RemoveAt(i);
				}
	
				float Current /*текущая цена*/, Last;
				// NextTop, the reference prices and thresholds still hold what the previous scan
				// ended with, and the same state machine as in CalculateData continues from the
				// bar after that turning point.
				for (int i = m_TopIndexes[m_TopIndexes.Count-1] + 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
				{
					Current = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
					Last = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
					if (Current != float.MinValue)
					{
						switch (NextTop)
						{
							case Top.None:
								{
									if (MinValue - Last > m_fReversalParameterForMin)
									{
										m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
										NextTop = Top.Up; MaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
										m_TopIndexes.Add(i);
										if (m_nMethod == ZIGZAG_METHOD.PERCENT)
										{
											m_fReversalParameterForMax = MaxValue * m_fReversalParameter / 100;
										}
									}
									else if (Current - MaxValue > m_fReversalParameterForMax)
									{
										m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
										NextTop = Top.Down; MinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
										m_TopIndexes.Add(i);
										if (m_nMethod == ZIGZAG_METHOD.PERCENT)
										{
											m_fReversalParameterForMin = MinValue * m_fReversalParameter / 100;
										}
									}
									else { m_result.Add(float.MinValue); }
									break;
								}
	
							case Top.Down:
								{
									if (MinValue - Last > m_fReversalParameterForMin)
									{
										m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
										NextTop = Top.Up; MaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
										m_TopIndexes.Add(i);
										if (m_nMethod == ZIGZAG_METHOD.PERCENT)
										{
											m_fReversalParameterForMax = MaxValue * m_fReversalParameter / 100;
										}
									}
									else
									{
										MinValue = CheckCurrent(m_nFieldUp, Top.Up, i, m_result, m_TopIndexes, MinValue, m_nFieldDown);
									}
									break;
								}
	
							case Top.Up:
								{
									if (Current - MaxValue > m_fReversalParameterForMax)
									{
										m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
										NextTop = Top.Down; MinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
										m_TopIndexes.Add(i);
										if (m_nMethod == ZIGZAG_METHOD.PERCENT)
										{
											m_fReversalParameterForMin = MinValue * m_fReversalParameter / 100;
										}
									}
									else
									{
										MaxValue = CheckCurrent(m_nFieldDown, Top.Down, i, m_result, m_TopIndexes, MaxValue, m_nFieldUp);
									}
									break;
								}
						}
					}
				}
				// Here the end point is the very last bar, Count - 1, and its value is written
				// into the last m_result entry.
				int iIndex = m_oGraphic.m_oSymbol.m_arData.Count - 1;
				if (iIndex > 0) 
				{
					switch (NextTop)
					{
						case Top.None:
						case Top.Down:
							m_result[m_result.Count - 1] = m_oGraphic.m_oSymbol.GetFieldData(iIndex,m_nFieldDown);
							break;
						case Top.Up:
							m_result[m_result.Count - 1] = m_oGraphic.m_oSymbol.GetFieldData(iIndex, m_nFieldUp);
							break;
					};
					if (m_TopIndexes[m_TopIndexes.Count - 1] <= iIndex) { m_TopIndexes.Add(iIndex); };
				}
				
				int CalculateStart;
				
				// Only the last two segments are re-interpolated: the rescan may have moved the
				// last confirmed turning point, changing the segment before it, and the
				// provisional segment is rebuilt on each update. E.g. turning points 0, 15, 40,
				// 57, 61 give CalculateStart 2, redoing 40 to 57 and 57 to 61.
				if (m_TopIndexes.Count == 2) {CalculateStart = 0;}
				else {CalculateStart = m_TopIndexes.Count -3;}
				
				// Only the entries beyond the current line length are copied in, and the last kept
				// one, the last turning point, which may be the forming candle; earlier ones stay.
				m_arIndicatorLines[0].m_arData[m_arIndicatorLines[0].m_arData.Count - 1] = m_result[m_arIndicatorLines[0].m_arData.Count - 1];
				for (int i = m_arIndicatorLines[0].m_arData.Count; i < m_result.Count; i++)
				{
					m_arIndicatorLines[0].m_arData.Add(m_result[i]);
				}
				
				for (int i = CalculateStart; i < m_TopIndexes.Count-1; i++)
				{
					LineIncrement(m_arIndicatorLines[0].m_arData,m_TopIndexes[i],m_TopIndexes[i+1]);
				}
			}
			catch(Exception e)
			{
				// Any exception, such as a NullReferenceException when CalculateData has not run
				// yet, is logged instead of passed on.
				Program.Log("Ошибка при попытке обновления ZigZag индикатора "+e.Message.ToString());
			}
        }

        /// <summary>
        /// Функция отображает окно свойств индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void ShowProperties()
        {
            // F4 in en-US shows the default 0.001 as 0.0010; applying the page parses this text
            // back, so digits past the fourth decimal are lost.
            oReversalParameterTextBox.Text = m_fReversalParameter.ToString("F4", m_oCulture);
            oSourceFieldUpComboBox.SelectedIndex = (int)m_nFieldUp;
            oSourceFieldDownComboBox.SelectedIndex = (int)m_nFieldDown;
            oMethodComboBox.SelectedIndex = (int)m_nMethod;
            oColorBox.BackColor = m_arIndicatorLines[0].m_nColor;
            oLineWidthUpDown.Value = m_arIndicatorLines[0].m_nWidth;
        }

        /// <summary>
        /// Функция обрабатывает изменения в окне свойств индикатора
        /// <returns>none</returns>
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // float.Parse throws FormatException on unreadable text before any field is changed,
            // so the old settings remain and base.OnApplyProperties is not reached.
            m_fReversalParameter = float.Parse(oReversalParameterTextBox.Text, m_oCulture);
            m_nFieldDown = (SOURCE_FIELD)oSourceFieldDownComboBox.SelectedIndex;
            m_nFieldUp = (SOURCE_FIELD)oSourceFieldUpComboBox.SelectedIndex;
            m_nMethod = (ZIGZAG_METHOD)oMethodComboBox.SelectedIndex;
            m_arIndicatorLines[0].m_nWidth = (int)oLineWidthUpDown.Value;
            m_arIndicatorLines[0].m_nColor = oColorBox.BackColor;
            base.OnApplyProperties(sender, e);
        }

        /// <summary>
        /// Property-page controls, null until Create runs.
        /// </summary>
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox oReversalParameterTextBox;
        private ComboBox oSourceFieldUpComboBox;
        private ComboBox oSourceFieldDownComboBox;
        private ComboBox oMethodComboBox;
        private NumericUpDown oLineWidthUpDown;
        private PictureBox oColorBox;
    }
}
