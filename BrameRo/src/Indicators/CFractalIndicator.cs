/*
 * Marks five-bar fractal highs and lows on a price chart and colors each bar by the kind of
 * fractals whose five-bar span covers it. FractalData keeps one FractalCover cell per bar of the
 * symbol and fills it by sliding a five-bar FractalWindow over the symbol's highs and lows,
 * painting each fractal it finds. CalculateData builds this list from scratch, and
 * CalculateLastValue pads it for new bars and rescans the most recent ones. Draw turns each cell
 * into a colored high-to-low line plus chevron markers. Create builds the property page controls,
 * which ShowProperties and OnApplyProperties then sync with the colors and line width, so Create
 * has to run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrameRo;

namespace BrameRo
{
	namespace Indicators
	{
		// -----------------------------------------
		///<summary>Фрактал</summary>
		public class CFractalIndicator : CIndicator
		{
			// -----------------------------------------
            #region Внутренние классы и перечисления
            private class ControlPair
            {
                /// <summary>
                /// Label and control shown on one row of the property page; Create places the label
                /// at LABEL_X and the control at CONTROL_X.
                /// </summary>
                public Control label;
                public Control control;
                public ControlPair(Control lb, Control ct)
                {
                    label = lb;
                    control = ct;
                }

            };

            /// <summary>
            /// Marker a bar carries: TOP for a fractal high, BOTTOM for a fractal low, BOTH when it
            /// is both, NONE otherwise. Draw turns these into chevrons above the high, below the
            /// low, or both.
            /// </summary>
            private enum FRACTAL_COVER_TYPE
            {
                TOP, BOTTOM, NONE, BOTH
            }

            /// <summary>
            /// Color of a bar's high-low line: UP or DOWN when it lies only in spans of up fractals
            /// or only in spans of down fractals, COMMON when it lies in spans of both kinds, EMPTY
            /// when it lies in none.
            /// </summary>
            private enum FRACTAL_COLOR_TYPE
            {
                DOWN, COMMON, UP, EMPTY
            }

            /// <summary>
            /// Per-bar cell of FractalData. Both fields change only through the methods below, and
            /// additions never move a cell out of COMMON or BOTH.
            /// </summary>
            private class FractalCover
            {
                public FRACTAL_COLOR_TYPE color;
                public FRACTAL_COVER_TYPE cover;


                public FractalCover(FRACTAL_COVER_TYPE cv, FRACTAL_COLOR_TYPE cl)
                {
                    color = cl;
                    cover = cv;
                }

                /// <summary>
                /// Добавить цвет, соответствующий переданному покрытию
                /// </summary>
                /// <param name="cv"></param>
                public void addColorForCover(FRACTAL_COVER_TYPE cv)
                {
                    // Maps TOP to UP and any other value to DOWN; PaintFractalRow only passes TOP
                    // or BOTTOM.
                    addColor((cv == FRACTAL_COVER_TYPE.TOP) ? FRACTAL_COLOR_TYPE.UP : FRACTAL_COLOR_TYPE.DOWN);
                }

                /// <summary>
                /// Добавить цвет в ячейку. В случае если ячейка уже содержит под
                /// другой цвет, даная ячейка получает общий цвет.
                /// </summary>
                /// <param name="cl"></param>
                public void addColor(FRACTAL_COLOR_TYPE cl)
                {
                    // COMMON absorbs everything and EMPTY adds nothing. For example, UP then DOWN
                    // gives COMMON, and a later UP leaves it COMMON; adding the same color twice
                    // changes nothing.
                    if ((color == FRACTAL_COLOR_TYPE.COMMON)||(cl == FRACTAL_COLOR_TYPE.EMPTY))
                        return;

                    if (color == FRACTAL_COLOR_TYPE.EMPTY)
                    {
                        color = cl;
                        return;
                    }

                     if (color != cl)
                        color = FRACTAL_COLOR_TYPE.COMMON;
                }

                /// <summary>
                /// Добавить покрытие в ячейку (покрытие вниз или покрытие вверх)
                /// В случае если ячейка уже содержит покрытие другого типа, даная ячейка
                /// получает покрытие в обе стороны.
                /// </summary>
                /// <param name="cv"></param>
                public void addCover(FRACTAL_COVER_TYPE cv)
                {
                    // Same merge rule as addColor: BOTH absorbs, NONE adds nothing, TOP then
                    // BOTTOM gives BOTH, and repeating a type keeps it.
                    if ((cover == FRACTAL_COVER_TYPE.BOTH)||(cv == FRACTAL_COVER_TYPE.NONE))
                        return;

                    if (cover == FRACTAL_COVER_TYPE.NONE)
                    {
                        cover = cv;
                        return;
                    }

                    if (cover != cv)
                        cover = FRACTAL_COVER_TYPE.BOTH; 
                }

                /// <summary>
                /// Удалить покрытие из ячейки
                /// </summary>
                /// <param name="cv"></param>
                public void removeCover(FRACTAL_COVER_TYPE cv)
                {
                    // A lone matching type is cleared to NONE, and BOTH keeps the opposite side,
                    // e.g. BOTH minus TOP gives BOTTOM. A type the cell does not hold leaves it
                    // unchanged.
                    if ((cv == FRACTAL_COVER_TYPE.NONE) || (cover == FRACTAL_COVER_TYPE.NONE))
                        return;

                    if (cover == cv)
                    {
                        cover = FRACTAL_COVER_TYPE.NONE;
                        return;
                    }

                    if (cover == FRACTAL_COVER_TYPE.BOTH)
                        cover =  (cv == FRACTAL_COVER_TYPE.TOP) ? FRACTAL_COVER_TYPE.BOTTOM : FRACTAL_COVER_TYPE.TOP;
                }
            }

            /// <summary>
            /// Property page layout in pixels. Each row sits 30 px below the previous one; labels
            /// start at y 20 and controls at y 15, so each control sits 5 px above its label.
            /// </summary>
            private const int    Y_CONTROL_OFFSET = 30;
            private const int FIRST_LABEL_Y = 20;
            private const int LABEL_X = 17;
            private const int LABEL_WIDTH = 110;
            private const int LABEL_HEIGHT = 22;
            private const int FIRST_CONTROL_Y = 15;
            private const int CONTROL_X = 134;
            private const int CONTROL_WIDTH = 80;
            private const int CONTROL_HEIGHT = 22;

            /// <summary>
            /// Holds one FractalCover per bar, indexed the same way as symbol.m_arData; the list
            /// only ever grows.
            /// </summary>
            private class FractalData : List<FractalCover>
            {
                private class FractalWindow
                {
                    /// <summary>
                    /// Width of the window in bars; the bar two in from either edge is the one
                    /// tested for a fractal.
                    /// </summary>
                    private const int width = 5;
                    private const int middle_pos = 2;

                    /// <summary>
                    /// Index in the symbol data of the window's first bar; the window holds bars
                    /// data_pos to data_pos+4.
                    /// </summary>
                    private int data_pos;
                    private List<PointData> window;

                    private struct PointData
                    {
                        public float low;
                        public float high;

                        public PointData(int low, int high)
                        {
                            this.low = low;
                            this.high = high;
                        }

                        /// <summary>
                        /// Reads the bar's high and low. Any exception while reading, such as a
                        /// position past the data, sets both to float.MinValue so that isValid
                        /// fails.
                        /// </summary>
                        public PointData(CSymbol sym, int pos)
                        {
                            try
                            {
                                high = sym.GetFieldData(pos, SOURCE_FIELD.HIGH);
                                low = sym.GetFieldData(pos, SOURCE_FIELD.LOW);
                            } catch (Exception)
                            { 
                                high = low = float.MinValue; 
                            }
                        }

                        public bool isValid()
                        {
                            return (low != float.MinValue) && (high != float.MinValue);
                        }
                    }

                    private CSymbol symbol;

                    /// <summary>
                    /// Индекс ячейки, появления которой мы дожидаемся
                    /// </summary>
                    public int IndexOfCover
                    {
                        get
                        {
                            // Bar index of the window centre, e.g. data_pos 7 gives 9;
                            // PaintFractalRow then paints bars 7 to 11 around it.
                            return data_pos + middle_pos;
                        }
                    }

                    public FractalWindow(CSymbol sym, int initial_pos)
                    {
                        symbol = sym;
                        data_pos = initial_pos;
                        window = new List<PointData>();
                        refresh();
                    }

                    /// <summary>
                    /// Обновить данные, согласно позиции окна в данных символа
                    /// </summary>
                    public void refresh()
                    {
                        // Reloads all five points. This picks up data that changed under the
                        // window and restores the fifth point that advance leaves out at end of
                        // data.
                        window.Clear();
                        for (int i = 0; i < width; i++)
                            window.Add(new PointData(symbol, data_pos + i));
                    }

                    /// <summary>
                    /// Все ли данные, которые входят в окно действительны
                    /// </summary>
                    public bool isDataValid
                    {
                        get
                        {
                            // True only if every bar has both a high and a low.
                            bool res = true;
                            foreach (PointData pd in window)
                                res = res && pd.isValid();

                            return res;
                        }
                    }

                    /// <summary>
                    /// Является ли центральная ячейка окна покрытием вверх
                    /// </summary>
                    public bool isCoverUp 
                    { 
                        get
                        {
                            float center_high = window[middle_pos].high;
                            // Comparisons are strict. Highs 1,2,5,3,4 make the centre a top, but
                            // 5,2,5,3,4 do not, because the centre has to beat every neighbour.
                            return ((center_high > window[0].high) &&
                                    (center_high > window[1].high) &&
                                    (center_high > window[3].high) &&
                                    (center_high > window[4].high));
                        }
                    }

                    /// <summary>
                    /// Является ли центральная ячейка окна покрытием вниз
                    /// </summary>
                    public bool isCoverDown
                    {
                        get
                        {
                            float center_low = window[middle_pos].low;
                            // Mirror of isCoverUp on lows: the centre low has to be strictly below
                            // all four other lows.
                            return ((center_low < window[0].low) &&
                                    (center_low < window[1].low) &&
                                    (center_low < window[3].low) &&
                                    (center_low < window[4].low));
                        }
                    }

                    /// <summary>
                    /// Сдвнгуться на "ячейку ряда" вправо
                    /// </summary>
                    public void advance()
                    {
                        // Drops the oldest point and appends the bar that enters at data_pos+4,
                        // but only while that bar exists. At end of data the window is left with
                        // four points; the loop in synchronizeWithSymbol stops on isEOD before
                        // reading them.
                        window.RemoveAt(0);
                        data_pos++;

                        if (!isEOD)
                            window.Add(new PointData(symbol, data_pos + width - 1));
                        else
                            data_pos = data_pos;
                    }

                    /// <summary>
                    /// Сдвинуться на заданное кол-во ячеек вправо (невлево кода увеличение < 0)
                    /// </summary>
                    /// <param name="increment"></param>
                    public void moveBy(int increment)
                    {
                        // Negative moves are clamped at bar 0, e.g. data_pos 4 moved by -10 gives
                        // 0.
                        data_pos += increment;
                        if (data_pos < 0)
                            data_pos = 0;

                        // Дополнительно обновить данные окна. На случай если именно на этот момент
                        // была нажата кнопка обновления данных по инструменту
                        refresh();
                    }

                    public bool isEOD
                    {
                        get
                        {
                            // End is reached once the five bars from data_pos are not all present,
                            // e.g. with 10 bars data_pos 5 is the last full window and 6 is EOD.
                            return (symbol.m_arData.Count < data_pos + width);
                        }
                    }
                }
                /// <summary>
                /// Kept between calls. After a scan it rests on the first EOD position, which
                /// synchronizeWithSymbol backs away from on the next call.
                /// </summary>
                private FractalWindow window;
                private CSymbol symbol;

                public FractalData(CSymbol sym)
                {
                    window = new FractalWindow(sym, 0);
                    symbol = sym;
                }

                public bool isEmpty()
                {
                    return (Count == 0);
                }

                public void AddEmptyCover()
                {
                    Add(new FractalCover(FRACTAL_COVER_TYPE.NONE, FRACTAL_COLOR_TYPE.EMPTY));
                }

                /// <summary>
                /// Шаблонный синхронизатор
                /// </summary>
                public void synchronizeWithSymbol()
                {
                    // Pads with empty cells up to the symbol's bar count, so every index the
                    // window can reach exists before painting starts.
                    for (int i = Count; i < symbol.m_arData.Count; i++)
                        AddEmptyCover();

                    try
                    {
                        // Rescans recent bars instead of starting over. With 20 bars the window
                        // rests at 16 and moves back to 6; with 21 bars the scan then tests
                        // centres 8 to 18, catching fractals that the new bar completes. On the
                        // first call the window is at 0 and the clamp keeps it there. Repainting a
                        // fractal that was already found leaves its cells as they were.
                        window.moveBy(-10);
                        while (!window.isEOD)
                        {
                            // Поиск соответстующих покрытий
                            if (window.isDataValid)
                            {
                                // One bar can pass both tests, which gives it BOTH after the two
                                // calls.
                                if (window.isCoverUp)
                                    PaintFractalRow(window.IndexOfCover, FRACTAL_COVER_TYPE.TOP);

                                if (window.isCoverDown)
                                    PaintFractalRow(window.IndexOfCover, FRACTAL_COVER_TYPE.BOTTOM);
                            }
                                

                            window.advance();
                        }
                    } catch (Exception ex)
                    {
                        // Any failure ends the scan for this call; cells painted before it keep
                        // their values.
                        Program.Log("Фрактал - Ошибка при попытке обновления индикатора: " + ex.Message.ToString());
                    }
                }

                /// <summary>
                /// Покрасить ячейки ряда определенного типа
                /// </summary>
                /// <param name="nIndex"></param>
                /// <param name="cover"></param>
                private void PaintFractalRow(int nIndex, FRACTAL_COVER_TYPE cover)
                {
                    // Colors the five bars of the fractal's span and removes that direction's
                    // marker from them, then sets the marker on the centre only, so within a span
                    // only the centre shows it. The indexes stay inside the list because it was
                    // padded to the symbol's bar count first.
                    for (int i = nIndex-2; i < nIndex+3; i++)
                    {
                        if (i > Count)
                            AddEmptyCover();

                        this[i].addColorForCover(cover);
                        this[i].removeCover(cover);
                    }

                    this[nIndex].addCover(cover);
                }
            }
            #endregion

            /// <summary>
            /// Property page controls created in Create; ShowProperties and OnApplyProperties use
            /// them.
            /// </summary>
            private Label labelUpColor, labelDownColor, labelCommonColor, labelEmptyColor, labelLineWidth;
            private NumericUpDown updownLineWidth;
            private PictureBox colorBoxUp, colorBoxDown, colorBoxCommon, colorBoxEmpty;
            /// <summary>
            /// Colors used for drawing. They change only in OnApplyProperties, not when a color box
            /// is clicked.
            /// </summary>
            private Color colorUp = Color.Blue, colorDown = Color.Red, colorCommon = Color.Green, colorEmpty = Color.Gray;
            public int m_nLineWidth = 2;
            /// <summary>
            /// Null until CalculateData runs. Draw draws nothing while it is null or empty, and
            /// CalculateLastValue needs it to be set.
            /// </summary>
            private FractalData fractal_data = null;

			// -----------------------------------------
			public CFractalIndicator(): base()
			{
			}
			// -----------------------------------------
			public CFractalIndicator( CGraphic oGraphic ): base("Fractal", oGraphic, true)
			{
			}
			// -----------------------------------------
			// Создать 
			public override void Create()
			{
				base.Create();

                // Создаем компоненты
                updownLineWidth = new NumericUpDown();
                colorBoxUp = new PictureBox();
                colorBoxDown = new PictureBox();
                colorBoxCommon = new PictureBox();
                colorBoxEmpty = new PictureBox();
                labelUpColor = new Label();
                labelDownColor = new Label();
                labelCommonColor = new Label();
                labelEmptyColor = new Label();
                labelLineWidth = new Label();

                // Настраиваем каждый из них
                int current_y = 0;
                // Each pair becomes one row in this order, which matches the texts Color 1 to 4
                // and the line width label set below.
                ControlPair[] control_pairs = new ControlPair[]
                            {
                                new ControlPair(labelUpColor, colorBoxUp),
                                new ControlPair(labelDownColor, colorBoxDown),
                                new ControlPair(labelCommonColor, colorBoxCommon),
                                new ControlPair(labelEmptyColor, colorBoxEmpty),
                                new ControlPair(labelLineWidth, updownLineWidth)
                            };
                foreach (ControlPair cp in control_pairs)
                {
                    // Добавить
                    Page.Controls.Add(cp.label);
                    Page.Controls.Add(cp.control);

                    // Поставить
                    cp.label.Location = new Point(LABEL_X, FIRST_LABEL_Y + current_y);
                    // Rows move down by Y_CONTROL_OFFSET, e.g. the third pair gets label y 80 and
                    // control y 75. Labels also use the control height.
                    cp.control.Location = new Point(CONTROL_X, FIRST_CONTROL_Y + current_y);
                    cp.control.Size = new Size(CONTROL_WIDTH, CONTROL_HEIGHT);
                    cp.label.Size = new Size(LABEL_WIDTH, CONTROL_HEIGHT);

                    // привязать обработчики
                    if (cp.control is PictureBox)
                        cp.control.Click += new EventHandler(onColorBoxClick);

                    current_y += Y_CONTROL_OFFSET;
                }
                    

                // Прописываем текст контролам
                labelUpColor.Text = Program.m_oLocalization.sColor + " 1";
                labelDownColor.Text = Program.m_oLocalization.sColor + " 2";
                labelCommonColor.Text = Program.m_oLocalization.sColor + " 3";
                labelEmptyColor.Text = Program.m_oLocalization.sColor + " 4";
                labelLineWidth.Text = Program.m_oLocalization.sLineWidth;
                // Line width is limited to 1 through 5. m_nLineWidth has to stay in that range, or
                // the assignment to Value in ShowProperties throws.
                updownLineWidth.Minimum = 1;
                updownLineWidth.Maximum = 5;

                // Делаем плеялм ресайзинг, чтобы все было корректно
				m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
            }

            private void onColorBoxClick(object sender, EventArgs e)
            {
                // Opens a color picker seeded with the box's current color and owned by the
                // properties form. Only OK changes the box, and the indicator's colors follow only
                // when the properties are applied.
                ColorDialog cd = new ColorDialog();
                PictureBox pb = (PictureBox)sender;
                cd.Color = pb.BackColor;
                if (cd.ShowDialog(m_oGraphic.m_oPropertiesForm) == DialogResult.OK)
                    pb.BackColor = cd.Color;
            }

			// -----------------------------------------
			// Выполнить расчет
			public override void Draw( System.Drawing.Graphics g, System.Drawing.Rectangle r, bool bDrawDataScale )
			{
				base.Draw( g, r, bDrawDataScale );

                // Не рисуем файл если данных не достает
                if (fractal_data == null || fractal_data.isEmpty())
                    return;

				CSymbol oSymbol = m_oGraphic.m_oSymbol;

				//vertical scale
				int nStartIndex = m_oGraphic.m_nStartIndex;
				int nDataPoints = m_oGraphic.m_nScreenDataPoints;
				// Price range comes from the graphic, so the lines match the scale of its other
				// content.
				m_fLocalMin		= m_oGraphic.m_fLocalMin;
				m_fLocalMax		= m_oGraphic.m_fLocalMax;	
				// Pixels per price unit, e.g. a height of 200 over the range 1.0 to 1.5 gives 400,
				// so a high of 1.25 is drawn 100 px above r.Bottom.
				float zoom  = r.Height / ( m_fLocalMax - m_fLocalMin );

                // Карандаши для рисования разноцветных покрытий
                Pen up_pen = new Pen(colorUp);
                Pen down_pen = new Pen(colorDown);
                Pen common_pen = new Pen(colorCommon);
                Pen empty_pen = new Pen(colorEmpty);
                down_pen.Width = m_nLineWidth;
                up_pen.Width = m_nLineWidth;
                common_pen.Width = m_nLineWidth;
                empty_pen.Width = m_nLineWidth;


				//horizontal scale
				float dx   = 0.9f * r.Width / nDataPoints;

				// Walks the visible bars. dx is 90% of one bar slot and is used to centre each
				// line and to size the markers.
				for( int x = nStartIndex; x < ( nDataPoints + nStartIndex ); x++ ) {


					try {
                        // При нажатии кнопки "показать все данные" в графике появляется пустое место,
                        // которое записано в данные. Во избежании ошибок, данную позицию мы пропускаем.
                        if (x < 0 || x > fractal_data.Count-1 ||  x > (fractal_data.Count-1))
                            continue;

						float high = oSymbol.GetFieldData(x, SOURCE_FIELD.HIGH);
						float low = oSymbol.GetFieldData(x, SOURCE_FIELD.LOW);

                        // Еще одна проверка, но уже от сбоя
                        if (high != float.MinValue && low != float.MinValue)
                        {
						    // Slot start plus half of dx. For example, width 500 with 50 points
						    // gives dx 9, so screen bar 3 is drawn at r.X + 34.
						    int pos_x     = ( (int)(dx / 2) ) + r.X + ( r.Width * (x - nStartIndex) ) / nDataPoints;
						    // Screen y grows downward, so higher prices give smaller y values
						    // below r.Bottom.
						    int height_hi = r.Bottom - ( int )(zoom * ( high - m_fLocalMin ) );
						    int height_low = r.Bottom - ( int )(zoom * ( low - m_fLocalMin ) );

                            // Vertical high-to-low line in the bar's fractal color.
                            switch (fractal_data[x].color)
                            {
                                case FRACTAL_COLOR_TYPE.DOWN:
                                    g.DrawLine(down_pen, pos_x, height_hi, pos_x, height_low);
                                    break;
                                case FRACTAL_COLOR_TYPE.COMMON:
                                    g.DrawLine(common_pen, pos_x, height_hi, pos_x, height_low);
                                    break;
                                case FRACTAL_COLOR_TYPE.UP:
                                    g.DrawLine(up_pen, pos_x, height_hi, pos_x, height_low);
                                    break;
                                case FRACTAL_COLOR_TYPE.EMPTY:
                                    g.DrawLine(empty_pen, pos_x, height_hi, pos_x, height_low);
                                    break;
                            }

                            // Markers are chevrons with their tip 8 px above the high for tops or
                            // 8 px below the low for bottoms, spreading dx/2 to each side; BOTH
                            // draws both.
                            switch (fractal_data[x].cover)
                            {
                                case FRACTAL_COVER_TYPE.TOP:
                                    g.DrawLine(up_pen, pos_x, height_hi - 8, pos_x - (int)(dx / 2), height_hi - 5);
                                    g.DrawLine(up_pen, pos_x, height_hi - 8, pos_x + (int)(dx / 2), height_hi - 5);
                                    break;
                                case FRACTAL_COVER_TYPE.BOTTOM:
                                    g.DrawLine(down_pen, pos_x, height_low + 8, pos_x - (int)(dx / 2), height_low + 5);
                                    g.DrawLine(down_pen, pos_x, height_low + 8, pos_x + (int)(dx / 2), height_low + 5);
                                    break;
                                case FRACTAL_COVER_TYPE.BOTH:
                                    g.DrawLine(up_pen, pos_x, height_hi - 8, pos_x - (int)(dx / 2), height_hi - 5);
                                    g.DrawLine(up_pen, pos_x, height_hi - 8, pos_x + (int)(dx / 2), height_hi - 5);
                                    g.DrawLine(down_pen, pos_x, height_low + 8, pos_x - (int)(dx / 2), height_low + 5);
                                    g.DrawLine(down_pen, pos_x, height_low + 8, pos_x + (int)(dx / 2), height_low + 5);
                                    break;
                            }

                        }


                    } catch (KeyNotFoundException)
                    {

                    } catch (Exception ex)
                    {
                        // Other failures are reported and the loop goes on to the next bar; a
                        // KeyNotFoundException skips the bar without a message.
                        Program.ExceptionMessage(ex);
                    }
				}
			}
			// -----------------------------------------
			// Расчитать 
			public override void CalculateData()
			{
                base.CalculateData();
                // Full rebuild: a new list whose window starts at bar 0 scans every bar.
                fractal_data = new FractalData(m_oGraphic.m_oSymbol);
                fractal_data.synchronizeWithSymbol();
			}
            // -----------------------------------------
            public override void CalculateLastValue()
            {
                base.CalculateLastValue();
                // Incremental update that pads for new bars and rescans the recent ones; it relies
                // on CalculateData having created fractal_data.
                fractal_data.synchronizeWithSymbol();
            }
			// -----------------------------------------
			// Показать диалог свойств 
			public override void ShowProperties()
			{
                // Loads the current settings into the controls built by Create.
                colorBoxUp.BackColor = colorUp;
                colorBoxDown.BackColor= colorDown ;
                colorBoxCommon.BackColor= colorCommon ;
                colorBoxEmpty.BackColor= colorEmpty ;
                updownLineWidth.Value = m_nLineWidth;
			}
			// -----------------------------------------
			// Обработка нажатий на кнопки 
			public override void OnApplyProperties( object sender, EventArgs e )
			{
				// Copies the edited settings back before the base handling runs.
				m_nLineWidth = (int)updownLineWidth.Value;
				colorUp = colorBoxUp.BackColor;
				colorDown = colorBoxDown.BackColor;
				colorCommon = colorBoxCommon.BackColor;
				colorEmpty = colorBoxEmpty.BackColor;
                
				base.OnApplyProperties(sender, e);
			}
			// -----------------------------------------
		};


	}
};
