/*
 * Draws a candlestick chart of one symbol into an off-screen bitmap and handles the mouse,
 * context-menu and properties-form actions on it. Update renders everything in a fixed order:
 * caption, scroll bar, price scale (which first recomputes the visible price range), time scale,
 * candles, indicator areas stacked below the symbol area, line studies, trading overlays,
 * last-close marker and locator. OnPaint only copies that bitmap, so handlers that change state
 * call m_oForm.UpdateGraphic afterwards. The visible window is the pair m_nStartIndex and
 * m_nScreenDataPoints over m_oSymbol.m_arData; drawing, scrolling, zooming and click-to-candle
 * mapping all share it. Area heights and the indicator and line study lists live in
 * Program.m_config, so the mouse handlers edit shared configuration directly.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using BrameRo.Indicators;
using BrameRo.LineStudies;
using CustumisationsM;

namespace BrameRo
{
	public class CGraphic
	{
		/// <summary>
		/// Number of stacked chart areas, stored in the shared config. UpdateLocalMinMax recounts
		/// it as one for the symbol area plus one for each indicator that is not drawn in the
		/// symbol area.
		/// </summary>
		public int m_nAreaCount { get { return Program.m_config.m_iAreaCount; } set { Program.m_config.m_iAreaCount = value; } }
		
		/// <summary>
		/// Read-only view of the number of candles requested when a symbol is loaded.
		/// </summary>
		public int GetCandlesCount { get { return CandlesCount; } }
		
		/// <summary>
		/// Fixed en-US culture, so price labels always use '.' as the decimal separator whatever
		/// the system locale is.
		/// </summary>
		CultureInfo  m_oCulture     = new CultureInfo("en-US");
		/// <summary>
		/// Number of candles requested at startup and when the instrument is changed.
		/// </summary>
		int          CandlesCount   = 100;
		/// <summary>
		/// True from a press within 5 px of the symbol area's bottom border until mouse up. While
		/// it is set, OnMouseMove moves that border.
		/// </summary>
		bool         m_bSymbolAreaHeightChange;


		/// <summary>
		/// Index into m_arData of the candle last chosen by a click. The locator reads it, and
		/// Update checks that it is in range before using it.
		/// </summary>
		int          m_nLastClickedIndex                  = 10;
		/// <summary>
		/// Which indicator border is being dragged, counted from 1 among indicators that have their
		/// own area. Value k means the border between the k-th and (k+1)-th such areas. Zero means
		/// no indicator border drag is active.
		/// </summary>
		int          m_nIndicatorAreaHeightChangeNumber;
		/// <summary>
		/// Height of the strip at the bottom of the chart that holds the scroll bar. Update draws a
		/// 5 px thumb inside it.
		/// </summary>
		public int   m_nScrollBarHeight                   = 9;
		
		/// <summary>
		/// How many control points of the most recently added line study still need a click. Zero
		/// means clicks do not place points.
		/// </summary>
		public int   m_nSetControlPoints;
		/// <summary>
		/// Whole chart rectangle. The bitmap is sized from it once, in the constructor.
		/// </summary>
		public Rectangle m_rect;
		/// <summary>
		/// Off-screen image that Update draws into and OnPaint copies to the screen.
		/// </summary>
		private Bitmap  m_bitmap;
		public CSymbol   m_oSymbol;

		/// <summary>
		/// Number of candles in the visible window. ZoomIn keeps it at 5 or more. ZoomOut caps it
		/// at 200 and at the data count.
		/// </summary>
		public int   m_nScreenDataPoints;
		/// <summary>
		/// Index of the leftmost visible candle. Scrolling clamps it to
		/// 0..Count-m_nScreenDataPoints.
		/// </summary>
		public int   m_nStartIndex;
		/// <summary>
		/// Width in pixels reserved for the right price scale. DrawDataScale sets it to the widest
		/// label plus 2. ApplyProperties resets it to 0.
		/// </summary>
		public int   m_nRightScaleWidth;
		public int   m_nLeftScaleWidth;
		public MainForm   m_oForm;
		public GraphicPropertiesForm m_oPropertiesForm;
		/// <summary>
		/// Lowest low of the visible non-placeholder candles, padded by 5%. It stays float.MaxValue
		/// when no such candle exists, and drawing code tests for that value.
		/// </summary>
		public float m_fLocalMin;
		/// <summary>
		/// Highest high of the visible candles, padded by 5%. It stays float.MinValue when none
		/// exist.
		/// </summary>
		public float m_fLocalMax;
		/// <summary>
		/// Last press or drag position. Drags measure their movement from it. The order menu
		/// handlers turn its Y into a price.
		/// </summary>
		Point m_mouseDownLocation;
		/// <summary>
		/// True while a horizontal scroll drag is in progress; OnMouseUp clears it.
		/// </summary>
		bool  m_bMouseDown;

		/// <summary>
		/// Height of the caption strip: the 8 pt caption text height plus 4. Update recomputes it
		/// on every pass.
		/// </summary>
		public int    m_nCaptionHeight;
		/// <summary>
		/// Height of the time scale strip: 1.8 times the height of the caption text at the
		/// configured font size. Update recomputes it on every pass.
		/// </summary>
		public int    m_nTimeScaleHeight;
		/// <summary>
		/// Rectangle covering all plot areas between the two scales, below the caption and above
		/// the time scale. Update sets it, and indicators read its height.
		/// </summary>
		public Rectangle   rAreasRect;

		/// <summary>
		/// Sets up the chart for the configured symbol, loads its data and shows the last 30
		/// candles. With 100 candles the start index becomes 70; with fewer than 30 candles it is
		/// clamped to 0. The min and max start as sentinels until the first Update. The properties
		/// form is created hidden here and then reused.
		/// </summary>
		public CGraphic(Rectangle rect, MainForm oForm)
		{
			m_oForm   = oForm;
			m_mouseDownLocation = new Point(0,0);
			m_bitmap          = new Bitmap(rect.Width, rect.Height);
			m_rect            = rect;
			m_oPropertiesForm = new GraphicPropertiesForm();
			m_oPropertiesForm.Hide();

			// Symbols must be loaded before GetSymbol can find the configured symbol.
			Program.LoadSymbols();

			m_oSymbol = Program.GetSymbol(Program.m_config.GraphicsCurrentSymbolName, Program.m_config.GraphicsCurrentSymbolField, Program.m_config.GraphicsCurrentSymbolPeriod);
			// If the configured name, field and period are not found, a fixed default symbol is
			// used instead.
			if (m_oSymbol == null)
			{
				m_oSymbol = Program.GetSymbol("CHF", 'B', "H");
			}

			// Stored data is loaded first, then CandlesCount candles are requested.
			m_oSymbol.Load();
			m_oSymbol.RequestData(CandlesCount);
			m_nScreenDataPoints = 30;
			m_nStartIndex       = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
			if (m_nStartIndex < 0)
			{
				m_nStartIndex = 0;
			}
			m_fLocalMin = float.MaxValue;
			m_fLocalMax = float.MinValue;
			m_bMouseDown = false;

			// Builds the chart's context menu; the menu depends on the config flags.
			UpdateContextMenu();
		}

		/// <summary>
		/// Rebuilds the chart's context menu from scratch. The menu is cleared first, so calling
		/// this again (ApplyProperties does) does not duplicate items. Category captions come from
		/// localization; indicator names are literal. Each leaf item is wired to one of the add,
		/// zoom, trading or properties handlers below.
		/// </summary>
		public void UpdateContextMenu()
		{
			m_oForm.m_oGraphicContextMenu.MenuItems.Clear();
			MenuItem item;

			item = new MenuItem();
			item.Text = Program.m_oLocalization.sZoomIn;
			item.Click += new System.EventHandler(OnZoomIn);
			m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);

			item = new MenuItem();
			item.Text = Program.m_oLocalization.sZoomOut;
			item.Click += new System.EventHandler(OnZoomOut);
			m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);

			// The "add indicator" item has no click handler of its own. It only holds four
			// category submenus: trend, oscillators, volatility and other.
			item = new MenuItem();
			item.Text = Program.m_oLocalization.sAddIndicator;
			m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);
			{
				MenuItem item1 = new MenuItem();
				item1.Text = Program.m_oLocalization.sTrendIndicators;
				item.MenuItems.Add(item1);
				{
					MenuItem item2;
					
					item2 = new MenuItem ();
					item2.Text = "Moving Average";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddMAIndicator);
					
					item2 = new MenuItem ();
					item2.Text = "Alligator";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddAlligatorIndicator);
					
					item2 = new MenuItem ();
					item2.Text = "Ichimoku";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddIchimokuIndicator);

					item2 = new MenuItem ();
					item2.Text = "RAVI";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddRAVIIndicator);

					item2 = new MenuItem ();
					item2.Text = "Fractal";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddFractalIndicator);
				}

				item1 = new MenuItem();
				item1.Text = Program.m_oLocalization.sOscillators;
				item.MenuItems.Add(item1);
				{
					MenuItem item2;

					item2 = new MenuItem ();
					item2.Text = "MACD";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddMACDIndicator);

					item2 = new MenuItem ();
					item2.Text = "MACD Histogram";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddMACDHistoIndicator);

					item2 = new MenuItem ();
					item2.Text = "RSI";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddRSIIndicator);

					item2 = new MenuItem ();
					item2.Text = "Stochastic";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddStochasticIndicator);
					
					item2 = new MenuItem ();
					item2.Text = "Price Oscillator";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddPriceOscillatorIndicator);

					item2 = new MenuItem ();
					item2.Text = "Momentum";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddMomentumIndicator);
				}

				item1 = new MenuItem();
				item1.Text = Program.m_oLocalization.sVolatilityIndicators;
				item.MenuItems.Add(item1);
				{
					MenuItem item2;
					
					item2 = new MenuItem ();
					item2.Text = "Bollinger";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddBollingerIndicator);
					
					item2 = new MenuItem ();
					item2.Text = "Price Channel";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddPriceChannelIndicator);
				}

				item1 = new MenuItem();
				item1.Text = Program.m_oLocalization.sOtherIndicators;
				item.MenuItems.Add(item1);
				{
					MenuItem item2;
					
					item2 = new MenuItem ();
					item2.Text = "Volume";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddVolumeIndicator);
					
					item2 = new MenuItem ();
					item2.Text = "ZigZag";
					item1.MenuItems.Add(item2);
					item2.Click +=new System.EventHandler(OnAddZigzagIndicator);
				}
			}

			// Each line study item adds a study that then waits for its control points to be
			// clicked (see m_nSetControlPoints).
			item = new MenuItem();
			item.Text = Program.m_oLocalization.sLineStudies;
			m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);
			{
				MenuItem item1;
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sHorizontalLineLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddHorizontalLineLS);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sVerticalLineLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddVerticalLineLS);

					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sLineLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddLineLS);

					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sTextLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddTextLS);

					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sFibonacciFanLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddFibonacciFanLS);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sFibonacciLevelsLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddFibonacciLevelsLS);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sFibonacciExpancionLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddFibonacciExpancionLS);

					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sChannelLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddChannelLS);

					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sRectangleLS;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnAddRectangleLS);

			}

			// The trading submenu exists only when both flags are set. Because ApplyProperties
			// rebuilds the menu, toggling the trading checkbox adds or removes it.
			if (Program.m_config.GraphicsEnable && Program.m_config.GraphicsTradingEnable)
			{
				item = new MenuItem();
				item.Text = Program.m_oLocalization.sTrading;
				m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);
				{
					MenuItem item1;
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sDeal;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnTradingDeal);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sOrder;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnOrder);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sOCO;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnTradingOCO);
					
					item1 = new MenuItem ();
					item1.Text = Program.m_oLocalization.sIfDone;
					item.MenuItems.Add(item1);
					item1.Click +=new System.EventHandler(OnTradingIfDone);
				}
			}

			// The properties item is always added last.
			item = new MenuItem();
			item.Text = Program.m_oLocalization.sProperties;
			item.Click +=new System.EventHandler(OnProperties);
			m_oForm.m_oGraphicContextMenu.MenuItems.Add(item);
		}

		/// <summary>
		/// Recomputes the visible price range and the area count. It scans only the visible window,
		/// skips indices outside the data, and skips candles whose fOpen equals float.MinValue,
		/// which mark empty placeholders. With no data at all, neither the range nor m_nAreaCount
		/// changes.
		/// </summary>
		void UpdateLocalMinMax()
		{
			if (m_oSymbol.m_arData.Count > 0)
			{
				m_fLocalMin = float.MaxValue;
				m_fLocalMax = float.MinValue;

				for (int i = m_nStartIndex; i < m_nScreenDataPoints + m_nStartIndex; i++)
				{
					// Each candle is read inside its own try. A KeyNotFoundException skips that
					// index silently; any other error is reported, and the loop continues.
					try
					{
						if (i < 0 || i > m_oSymbol.m_arData.Count - 1)
							continue;

						CCandle candle = (CCandle)m_oSymbol.m_arData[i];
						if (candle.fOpen != float.MinValue)
						{
							if (candle.fLow < m_fLocalMin)
								{ m_fLocalMin = candle.fLow; }

							if (candle.fHigh > m_fLocalMax)
								{ m_fLocalMax = candle.fHigh; }
						}
					}
					catch (System.Collections.Generic.KeyNotFoundException) { }
					catch (Exception ex) { Program.ExceptionMessage(ex); }
				}

				// Padding is applied only when at least one real candle was found; otherwise the
				// sentinels stay for the drawing checks.
				if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
				{
					// Example: low 1.00 and high 1.10. The max becomes 1.105. The min step then
					// uses the already padded max, so it subtracts 0.00525, giving 0.99475.
					m_fLocalMax += (m_fLocalMax - m_fLocalMin) * 0.05f;
					m_fLocalMin -= (m_fLocalMax - m_fLocalMin) * 0.05f;
				}

				// The count restarts at 1 for the symbol area. Each indicator with its own area
				// adds one. Indicators in the symbol area update their own range instead.
				m_nAreaCount = 1;

				foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
				{
					if (oIndicator.m_bSymbolArea)
					{
						oIndicator.UpdateLocalMinMax();
					}
					else
					{
						m_nAreaCount++;
					}
				}
			}
		}

		/// <summary>
		/// Draws the horizontal price grid and the labels on the enabled left and right scales, and
		/// records the widest label as the scale width. It calls UpdateLocalMinMax first, so Update
		/// must call it before anything that uses m_fLocalMin, m_fLocalMax or the scale widths.
		/// </summary>
		private void DrawDataScale(Graphics g)
		{
			UpdateLocalMinMax();

			Color  scaleColor     = Program.m_config.m_cGridColor;
			int    maxLengthRight = 0;
			Font   drawFont       = new Font("Tahoma", Program.m_config.FontSize, FontStyle.Regular);
			SizeF  size;
			size = new SizeF();
			size = g.MeasureString("00", drawFont);

			// Smallest price increment for the instrument: with 4 precision digits it is 0.0001.
			float minstep = (float)Math.Pow(10, -m_oSymbol.oInstrument.nPrecisionDigits);
			// How many label rows fit in the symbol area. Example: area height 300 and text height
			// 14 give 300 / 18 = 16.
			int   maxCount = (int)(Program.m_config.m_nSymbolAreaHeight / (size.Height + 4));
			// Labels are confined to the range shrunk by 2% at each end.
			float distance = (float)((m_fLocalMax - m_fLocalMin) * 0.02);
			float priceLow = m_fLocalMin + distance;
			float priceHigh = m_fLocalMax - distance;

			// Raw step that would spread maxCount labels over the range. It is rounded below to
			// 10^n, 10^n/2 or 10^n/4.
			float pricestep = (priceHigh - priceLow) / maxCount;
			float powStep;

			if (pricestep > minstep)
			{
				// Casting Log10 to int truncates toward zero. Together with the times-ten below,
				// this makes powStep equal 10^ceil(log10(step)). Example: 0.0023 gives log10
				// -2.64, which truncates to -2, so powStep is 0.01.
				powStep = (float)Math.Pow(10, (int)Math.Log10(pricestep));

				if (powStep < pricestep)
				{
					powStep = powStep * 10;
				}

				// Each halving is applied only while half still exceeds the raw step. Examples:
				// 0.0023 goes 0.01 → 0.005 → 0.0025, and 23 goes 100 → 50 → 25. The result is
				// never below the raw step.
				if ((powStep / 2) > pricestep)
					{ powStep = powStep / 2;}

				if ((powStep / 2) > pricestep)
					{ powStep = powStep / 2;}

				pricestep = powStep;
			}
			else
			{
				// When the raw step is finer than the instrument can quote, the step becomes one
				// price increment.
				pricestep = minstep;
			}
	
			// For positive prices both lines round down to a multiple of the step. Example: step
			// 0.0025, low 0.996955 and high 1.102795 become 0.995 and 1.1025. Negative prices use
			// different offsets.
			priceLow = (int)(priceLow / pricestep + (priceLow < 0 ? -0.5 : 1.0) - 1) * pricestep;
			priceHigh = (int)(priceHigh / pricestep - (priceHigh < 0 ? 2.0 : 1.0) + 1) * pricestep;
	
			// The 0.2 absorbs float error, so a quotient of 42.9999 still counts as 43 lines. The
			// loop adds one step before drawing, so lines run from 0.9975 to 1.1025.
			int   count    = (int)((priceHigh - priceLow) / pricestep + 0.2);
			// Pixels per price unit across the full padded range. Price-to-y mapping here and in
			// Update uses it.
			float kY       = Program.m_config.m_nSymbolAreaHeight / (m_fLocalMax - m_fLocalMin);
			
			{
				// The grid colour is darkened by 40 per channel, clamped at 0. Levels on "round"
				// prices use this darker colour.
				int nRed = scaleColor.R - 40;
				int nGreen = scaleColor.G - 40;
				int nBlue = scaleColor.B - 40;
				if (nRed < 0) { nRed = 0; }
				if (nGreen < 0) { nGreen = 0; }
				if (nBlue < 0) { nBlue = 0; }
				Color oDarkGridColor = Color.FromArgb(nRed, nGreen, nBlue);

				Color oFontColor = Program.m_config.m_cFontColor;
				nRed = oFontColor.R - 40;
				nGreen = oFontColor.G - 40;
				nBlue = oFontColor.B - 40;
				if (nRed < 0) { nRed = 0; }
				if (nGreen < 0) { nGreen = 0; }
				if (nBlue < 0) { nBlue = 0; }
				Color oDarkFontColor = Color.FromArgb(nRed, nGreen, nBlue);

				Pen gridPen1          = new Pen(scaleColor);
				Pen gridPen2          = new Pen(oDarkGridColor);
				Brush blackTextBrush  = new SolidBrush(oFontColor);
				Brush grayTextBrush   = new SolidBrush(oDarkFontColor);
				
				// Nothing is drawn while the range still holds its sentinels, that is, when no
				// real candle is visible.
				if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
				{
					float   kPrice = priceLow;
					for (int i=0; i < count; i++)
					{
						kPrice += pricestep;
						// Maps the price to y: the bottom of the symbol area (top, plus caption,
						// plus area height) minus kY times the distance above the min, plus one
						// pixel.
						int y = 1 + (int)(m_rect.Top + Program.m_config.m_nSymbolAreaHeight + m_nCaptionHeight - kY * (kPrice - m_fLocalMin));
						// Only levels strictly between the caption and the time scale are drawn
						// and measured.
						if (y > (m_rect.Top + m_nCaptionHeight) && y < (m_rect.Bottom - m_nTimeScaleHeight - m_nScrollBarHeight))
						{
							string str = kPrice.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture);
							size = g.MeasureString(str, drawFont);

							if (maxLengthRight < (size.Width + 2))
								maxLengthRight = ((int)(size.Width + 2));

							// True when kPrice lies within 0.9 of a price increment of a multiple
							// of 100 increments. Example with 4 digits: 1.0000 / 0.01 + 0.5
							// truncates to 100, the difference is 0, so the level gets the darker
							// pen and text.
							if (Math.Abs(100 * minstep * (int)(Math.Abs(kPrice) / (100 * minstep) + 0.5) - Math.Abs(kPrice)) < minstep - minstep/10)
							{
								g.DrawLine(gridPen2, m_rect.Right - 3, y, m_rect.Left, y);

								// The label goes just below its line and is skipped when it would
								// cross the bottom of the symbol area.
								if ((y + 2 + size.Height) < (m_rect.Top + Program.m_config.m_nSymbolAreaHeight + m_nCaptionHeight))
								{
									if (Program.m_config.GraphicRightScaleEnable)
										g.DrawString(str, drawFont, grayTextBrush, m_rect.Right - maxLengthRight + 1, y + 2);

									if (Program.m_config.GraphicLeftScaleEnable)
										g.DrawString(str, drawFont, grayTextBrush, m_rect.Left + 1, y + 2);
								}
							}
							else
							{
								g.DrawLine(gridPen1, m_rect.Right - 3, y, m_rect.Left, y);

								if ((y + 2 + size.Height) < (m_rect.Top + Program.m_config.m_nSymbolAreaHeight + m_nCaptionHeight))
								{
									if (Program.m_config.GraphicRightScaleEnable)
										g.DrawString(str, drawFont, blackTextBrush, m_rect.Right - maxLengthRight + 1, y + 2);

									if (Program.m_config.GraphicLeftScaleEnable)
										g.DrawString(str, drawFont, blackTextBrush, m_rect.Left + 1, y + 2);
								}
							}
						}
					}
	
					// Vertical separators at the inner edges of the scales. The left one uses the
					// same measured width as the right one.
					if (Program.m_config.GraphicRightScaleEnable)
						g.DrawLine(gridPen1, m_rect.Right - maxLengthRight, m_rect.Top + m_nCaptionHeight, m_rect.Right - maxLengthRight, m_rect.Bottom - 7 - m_nTimeScaleHeight);

					if (Program.m_config.GraphicLeftScaleEnable)
						g.DrawLine(gridPen1, m_rect.Left + maxLengthRight, m_rect.Top + m_nCaptionHeight, m_rect.Left + maxLengthRight, m_rect.Bottom - 7 - m_nTimeScaleHeight);
				}
			}

			// Only enabled scales record a width; a disabled one keeps its last value until
			// ApplyProperties zeroes it.
			if (Program.m_config.GraphicRightScaleEnable) {m_nRightScaleWidth = maxLengthRight;}
			if (Program.m_config.GraphicLeftScaleEnable)  {m_nLeftScaleWidth  = maxLengthRight;}
		}

		/// <summary>
		/// Draws the time strip r and the vertical time grid. The span between the first and last
		/// visible candle picks the label level: under 5 days it uses days plus hours or minutes,
		/// under 70 days months plus weeks or days, otherwise years plus months.
		/// </summary>
		private void DrawTimeScale(Graphics g, Rectangle r)
		{

			Color  scaleColor = Program.m_config.m_cGridColor;
			Pen    gridPen1   = new Pen(scaleColor);

			g.DrawLine(gridPen1, r.Left, r.Top, r.Right, r.Top);
			// Height of the plot above the strip. Grid lines that start at r.Top - t reach up to
			// the caption.
			int     t          = m_rect.Height - m_nScrollBarHeight - m_nCaptionHeight - m_nTimeScaleHeight;

			// The strip's top border is drawn even when the method returns early for empty data or
			// a window that runs past the data.
			if (m_oSymbol.m_arData.Count == 0)
				return;

			Font    drawFont   = new Font("Tahoma", Program.m_config.FontSize, FontStyle.Regular);
			
			if (m_nStartIndex < 0 || m_nStartIndex > m_oSymbol.m_arData.Count - 1)
				return;

			if (m_nScreenDataPoints + m_nStartIndex - 1 < 0 || m_nScreenDataPoints + m_nStartIndex - 1 > m_oSymbol.m_arData.Count - 1)
				return;

			DateTime  startDate  = ((CCandle)m_oSymbol.m_arData[m_nStartIndex]).dtDateTime;
			DateTime  oldDate    = startDate;
			DateTime  dtDateTime = ((CCandle)m_oSymbol.m_arData[m_nScreenDataPoints + m_nStartIndex - 1]).dtDateTime;
			SizeF     size;
			size = new SizeF();
			size = g.MeasureString("000.000.0000", drawFont);
			// A candle's body width is 90% of its slot. Every x below is r.Left + kX/2 +
			// r.Width*i/n, the same slot layout the candles use.
			float     kX         = 0.9f * r.Width / m_nScreenDataPoints;
			int       x, oldX;
			Brush     textBrush  = new SolidBrush(Program.m_config.m_cFontColor);

			TimeSpan timeDelta = dtDateTime.Subtract(startDate);
			// Whole days between the first and last visible candle; the thresholds below compare
			// against it.
			int period = timeDelta.Days;
			string str;
			if (period < 5)
			{
				// A window inside one calendar day gets one centred full date instead of day
				// marks.
				if (startDate.Date == dtDateTime.Date)
				{
					str  = startDate.ToString("dd MMM yyyy");
					size = g.MeasureString(str, drawFont);
					g.DrawString(str, drawFont, textBrush, r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
				}
				else
				{
					// On each new calendar date, a full-height line is drawn. The previous
					// boundary's label goes just right of it, once the gap to this boundary is
					// known: "dd MMM", else "dd", else nothing. oldX 0 means no boundary yet, so
					// the part before the first boundary gets no label.
					oldX      = 0;
					oldDate   = startDate;
					for (int i = 0; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						
						CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
						DateTime  curDateTime = oCCandle.dtDateTime;
						if (curDateTime.Date != oldDate.Date)
						{
							if (oldX != 0)
							{
								str   = oldDate.ToString("dd MMM");
								size  = g.MeasureString(str, drawFont);
								if (size.Width > (x - oldX))
								{
									str   = oldDate.ToString("dd");
									size  = g.MeasureString(str, drawFont);
									if (size.Width < (x - oldX))
										g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
								}
								else
								{
									g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);

								}
							}
							
							oldX      = x;
							g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom);
							oldDate   = curDateTime;
						}
					}

					// The last day's label is drawn without a width check.
					if (oldX != 0)
					{
						str   = oldDate.ToString("dd MMM");
						size  = g.MeasureString(str, drawFont);
						g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
					}
				}
				
				int seconds;
				seconds = (int)timeDelta.TotalSeconds;
				// Spans over one day (but under five) put marks at hours 0 and 12 in the upper
				// half of the strip. The branches below grow finer: every 6 h above 18 h, every 3
				// h above 7 h, every hour above 3 h, then 30, 10, 5 and 1 minute.
				if (seconds > 86400) {
					oldX      = 0;
					oldDate   = startDate;
					// Starting at -1 includes the candle just left of the window when it exists,
					// so a boundary at the left edge is detected. Its x lies left of r.
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Hour != oldDate.Hour)
							{
								if (curDateTime.Hour == 12 || curDateTime.Hour == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH") + "h";
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									// Hour and minute marks stop at the middle of the strip,
									// leaving the lower half for the day row.
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH") + "h";
						size  = g.MeasureString(str, drawFont);
						g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
					}
				}
				else if (seconds > 64800)  //18 hours
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Hour != oldDate.Hour)
							{
								if (curDateTime.Hour%6 == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH:mm");
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						// The trailing label is drawn only when it fits before the strip's right
						// edge.
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else if (seconds > 25200)  //7 hours
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Hour != oldDate.Hour)
							{
								if (curDateTime.Hour%3 == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH:mm");
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else if (seconds > 10800)  //3 hours
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Hour != oldDate.Hour)
							{
								if (oldX != 0)
								{
									str   = oldDate.ToString("HH:mm");
									size  = g.MeasureString(str, drawFont);
									// In this branch every hour change is marked, and "HH:mm"
									// falls back to "HHh" when the gap is too narrow.
									if (size.Width > (x - oldX))
									{
										str   = oldDate.ToString("HH")+"h";
										size  = g.MeasureString(str, drawFont);
									}
									if (size.Width < (x - oldX))
										g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
								}
								
								oldX      = x;
								g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
								oldDate   = curDateTime;
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else if (seconds > 3600)
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Minute != oldDate.Minute)
							{
								if (curDateTime.Minute%30 == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH:mm");
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else if (seconds > 1200)
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							
							if (curDateTime.Minute != oldDate.Minute)
							{
								if (curDateTime.Minute%10 == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH:mm");
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else if (seconds > 300)
				{
					oldX      = 0;
					oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							if (curDateTime.Minute != oldDate.Minute)
							{
								if (curDateTime.Minute%5 == 0)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("HH:mm");
										size  = g.MeasureString(str, drawFont);
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
									}
									
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}
				else
				{
						oldX      = 0;
						oldDate   = startDate;
					for (int i = -1; i < m_nScreenDataPoints; i++)
					{
						x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
						if ((i + m_nStartIndex) >= 0)
						{
							CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
							DateTime  curDateTime = oCCandle.dtDateTime;
							if (curDateTime.Minute != oldDate.Minute)
							{
								if (oldX != 0)
								{
									str   = oldDate.ToString("HH:mm");
									size  = g.MeasureString(str, drawFont);
									if (size.Width < (x - oldX))
										g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
								}
								
								oldX      = x;
								g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
								oldDate   = curDateTime;
							}
						}
					}
					if (oldX != 0)
					{
						str   = oldDate.ToString("HH:mm");
						size  = g.MeasureString(str, drawFont);
						if ((oldX+size.Width) < r.Right)
						{
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50);
						}
					}
				}				
			}
			else
			{
				// Spans of 5 to 69 days: month labels go in the lower half, or a single centred
				// "MMM yyyy" when the window stays in one month. Above 10 days the upper row marks
				// Mondays; otherwise it marks every date.
				if (period >= 5 && period < 70)
				{
					if (startDate.Date.Year == dtDateTime.Date.Year && startDate.Date.Month == dtDateTime.Date.Month)
					{
						str  = startDate.ToString("MMM yyyy");
						size = g.MeasureString(str, drawFont);
						g.DrawString(str, drawFont, textBrush, r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
					}
					else
					{
						oldX      = 0;
						oldDate   = startDate;

						for (int i = -1; i < m_nScreenDataPoints; i++)
						{
							x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);

							if ((i + m_nStartIndex) >= 0)
							{
								CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
								DateTime  curDateTime = oCCandle.dtDateTime;
								if (curDateTime.Date.Month != oldDate.Date.Month)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("MMM yyyy");
										size  = g.MeasureString(str, drawFont);
										if (size.Width > (x - oldX))
										{
											str   = oldDate.ToString("MMM");
											size  = g.MeasureString(str, drawFont);
											if (size.Width < (x - oldX))
												g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
										}
										else
										{
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
										}
									}
									oldX      = x;
									// Month lines are drawn only within the lower half of the
									// strip, not across the chart.
									g.DrawLine(gridPen1, x, r.Top + r.Height / 2 + 3, x, r.Bottom + 3);
									oldDate   = curDateTime;
								}
							}
						}
						if (oldX != 0)
						{
							str   = oldDate.ToString("MMM yyyy");
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
						}
					}

					if (period > 10)
					{
						oldX      = 0;
						oldDate   = startDate;
						for (int i = -1; i < m_nScreenDataPoints; i++)
						{
							x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
							if ((i + m_nStartIndex) >= 0)
							{
								CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
								DateTime  curDateTime = oCCandle.dtDateTime;
								// A Monday mark goes on the first candle of a new date that falls
								// on a Monday.
								if (curDateTime.Date != oldDate.Date && curDateTime.DayOfWeek == DayOfWeek.Monday)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("dd.MM");
										size  = g.MeasureString(str, drawFont);
										if (size.Width > (x - oldX))
										{
											str   = oldDate.ToString("dd");
											size  = g.MeasureString(str, drawFont);
										}
	
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
									}
	
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}

						if (oldX != 0)
						{
							str  = oldDate.ToString("dd.MM");
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
						}
					}
					else
					{
						oldX      = 0;
						oldDate   = startDate;
						for (int i = -1; i < m_nScreenDataPoints; i++)
						{
							x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
							if ((i + m_nStartIndex) >= 0)
							{
								CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
								DateTime  curDateTime = oCCandle.dtDateTime;
								if (curDateTime.Date != oldDate.Date)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("dd.MM");
										size  = g.MeasureString(str, drawFont);
										if (size.Width > (x - oldX))
										{
											str   = oldDate.ToString("dd");
											size  = g.MeasureString(str, drawFont);
										}
	
										if (size.Width < (x - oldX))
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
									}
	
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
									oldDate   = curDateTime;
								}
							}
						}
	
						if (oldX != 0)
						{
							str  = oldDate.ToString("dd.MM");
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
						}
					}
				}
				else
				{
					// Spans of 70 days or more: year boundaries get full-height lines, or a single
					// centred year when the window stays in one year.
					if (startDate.Date.Year == dtDateTime.Date.Year)
					{
						str  = startDate.ToString("yyyy");
						size = g.MeasureString(str, drawFont);
						g.DrawString(str, drawFont, textBrush, r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
					}
					else
					{
						oldX      = 0;
						oldDate   = startDate;
	
						for (int i = -1; i < m_nScreenDataPoints; i++)
						{
							x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
							if ((i + m_nStartIndex) >= 0)
							{
								CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
								DateTime  curDateTime = oCCandle.dtDateTime;
								if (curDateTime.Date.Year != oldDate.Date.Year)
								{
									if (oldX != 0)
									{
										str   = oldDate.ToString("yyyy");
										g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
									}
									oldX      = x;
									g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom);
									oldDate   = curDateTime;
								}
							}
						}
	
						if (oldX != 0)
						{
							str  = oldDate.ToString("yyyy");
							g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 2 + 2);
						}					
					}
					// Below 900 days, month marks are added to the upper row. Above 500 days only
					// months with Month % 6 == 1 get marks (January, July). Above 240 days it is
					// Month % 4 == 1 (January, May, September). Otherwise every month is marked.
					// At 900 days or more there is no month row.
					if (period < 900)
					{
						if (period > 500)
						{
							oldX      = 0;
							oldDate   = startDate;
	
							for (int i = -1; i < m_nScreenDataPoints; i++)
							{
								x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
								if ((i + m_nStartIndex) >= 0)
								{
									CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
									DateTime  curDateTime = oCCandle.dtDateTime;
									if (curDateTime.Date.Month != oldDate.Date.Month && (curDateTime.Date.Month % 6) == 1)
									{
										if (oldX != 0)
										{
											str   = oldDate.ToString("MMM");
											size  = g.MeasureString(str, drawFont);
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
										}
	
										oldX      = x;
										g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
										oldDate   = curDateTime;
									}
								}
							}
	
							if (oldX != 0)
							{
								str  = oldDate.ToString("MMM");
								g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
							}					
						} 
						else if (period > 240)
						{
							oldX      = 0;
							oldDate   = startDate;
	
							for (int i = -1; i < m_nScreenDataPoints; i++)
							{
								x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);
								if ((i + m_nStartIndex) >= 0)
								{
									CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
									DateTime  curDateTime = oCCandle.dtDateTime;
									if (curDateTime.Date.Month != oldDate.Date.Month && (curDateTime.Date.Month % 4) == 1)
									{
										if (oldX != 0)
										{
											str   = oldDate.ToString("MMM");
											size  = g.MeasureString(str, drawFont);
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
										}
	
										oldX      = x;
										g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
										oldDate   = curDateTime;
									}
								}
							}
	
							if (oldX != 0)
							{
								str  = oldDate.ToString("MMM");
								g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
							}					
						}
						else
						{
							oldX      = 0;
							oldDate   = startDate;

							for (int i = -1; i < m_nScreenDataPoints; i++)
							{
								x         = (int)(r.Left + kX / 2 + r.Width * i / m_nScreenDataPoints);

								if ((i + m_nStartIndex) >= 0)
								{
									CCandle oCCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
									DateTime  curDateTime = oCCandle.dtDateTime;
									if (curDateTime.Date.Month != oldDate.Date.Month)
									{
										if (oldX != 0)
										{
											str   = oldDate.ToString("MMM");
											size  = g.MeasureString(str, drawFont);
											g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
										}

										oldX      = x;
										g.DrawLine(gridPen1, x, r.Top - t, x, r.Bottom - r.Height / 2);
										oldDate   = curDateTime;
									}
								}
							}

							if (oldX != 0)
							{
								str  = oldDate.ToString("MMM");
								g.DrawString(str, drawFont, textBrush, oldX + 1, r.Top + r.Height / 50 + 2);
							}					
						}
					}
				}
			}
		}

		/// <summary>
		/// Redraws the whole chart into m_bitmap. The order matters: caption sizes first, then
		/// DrawDataScale (range and scale widths), then rectangles built from those widths,
		/// candles, indicators, line studies and the overlays. Pass-local rectangles are rebuilt
		/// from the fields on each call.
		/// </summary>
		public void Update()
		{
			Color scaleColor = Program.m_config.m_cGridColor;

			Graphics g       = Graphics.FromImage(m_bitmap);
			Pen p            = new Pen(scaleColor);

			g.FillRectangle(new SolidBrush(Program.m_config.m_cBGColor), 0, 0, m_bitmap.Width, m_bitmap.Height);

			Font drawFont = new Font("Tahoma", 8, FontStyle.Regular);

			string s;
			s = m_oSymbol.oInstrument.sName + " " + m_oSymbol.oInstrument.cField.ToString() + " " + m_oSymbol.sPeriod;

			// Each indicator name is prepended, so the last indicator in the list appears first.
			// With indicators A then B the caption reads "B, A, " followed by name, field and
			// period.
			foreach (CIndicator indicator in Program.m_config.m_arIndicators)
			{
			  s = indicator.m_sName + ", " + s;
			}

			SizeF strSize;
			strSize = new SizeF();
			{
				Font drawFont1 = new Font("Tahoma", Program.m_config.FontSize, FontStyle.Regular);
				strSize = g.MeasureString(s, drawFont1);
				// The time strip's height follows the configured font size, while the caption
				// below uses a fixed 8 pt font.
				m_nTimeScaleHeight = (int)(strSize.Height * 1.8);
			}

			strSize = g.MeasureString(s, drawFont);

			m_nCaptionHeight = (int)strSize.Height + 4;

			g.DrawLine(p, m_rect.Left, m_rect.Top + m_nCaptionHeight, m_rect.Right, m_rect.Top + m_nCaptionHeight);

			g.DrawString(s, drawFont, new SolidBrush(Color.Black), m_rect.Right - strSize.Width - 10, m_rect.Top + 2);

			g.DrawLine(p, m_rect.Left, m_rect.Bottom - 3, m_rect.Right, m_rect.Bottom - 3);

			if (m_oSymbol.m_arData.Count > 0)
			{
				int   w;
				int   t;
				// Scroll thumb proportional to the window. Example: width 600, 30 of 100 candles
				// starting at 70 gives a 180 px thumb at x 420. The thumb is at least 3 px and
				// kept inside the right edge.
				w = m_rect.Width * m_nScreenDataPoints / m_oSymbol.m_arData.Count;
				t = m_rect.Left + m_rect.Width * m_nStartIndex / m_oSymbol.m_arData.Count;
				if (w < 3)
					{w = 3;}

				if (t > m_rect.Right - w)
					{t = m_rect.Right - w;}

				g.FillRectangle(new SolidBrush(Color.Gray), t, m_rect.Bottom - 5, w, 5);
			}

			// With only the symbol area, that area takes all the height left over. With indicator
			// areas, the configured height is kept as dragging and deleting have set it.
			if (m_nAreaCount == 1)
				{Program.m_config.m_nSymbolAreaHeight = m_rect.Height - m_nTimeScaleHeight - m_nScrollBarHeight - m_nCaptionHeight;}
			
			// Must run before the rectangles below, because it sets the scale widths and the price
			// range they use.
			DrawDataScale(g);

			Rectangle r;
			// Time strip under the plot, between the scales and 3 px wider.
			r    = new Rectangle(m_rect.Left + m_nLeftScaleWidth, m_rect.Bottom - m_nScrollBarHeight - m_nTimeScaleHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth + 3, m_nTimeScaleHeight);
			DrawTimeScale(g, r);

			if (m_oSymbol.m_arData.Count > 0)
			{
				rAreasRect = new Rectangle(m_rect.Left + m_nLeftScaleWidth, m_rect.Top + m_nCaptionHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
				Config.m_nAreaHeight = rAreasRect.Height;
				Rectangle rAreas;
				// Symbol area: the top part of the plot, with its height taken from config.
				rAreas = new Rectangle(rAreasRect.Left, rAreasRect.Top, rAreasRect.Width + 3, Program.m_config.m_nSymbolAreaHeight);

				// A double black line separates the symbol area from the indicator areas below.
				if (m_nAreaCount > 1)
				{
					g.DrawLine(new Pen(Color.Black), rAreasRect.Left, rAreas.Bottom, rAreasRect.Right, rAreas.Bottom);
					g.DrawLine(new Pen(Color.Black), rAreasRect.Left, rAreas.Bottom - 1, rAreasRect.Right, rAreas.Bottom - 1);
				}

				// Pixels per price unit in the symbol area. Every price-to-y mapping in this pass
				// uses it with m_fLocalMin.
				float  kY = rAreas.Height / (m_fLocalMax - m_fLocalMin);

				Pen   redPen1    = new Pen(Program.m_config.m_cColorDown);
				Pen   greenPen1  = new Pen(Program.m_config.m_cColorUp);
				Brush redBrush   = new SolidBrush(Program.m_config.m_cColorDown);

				float    kX         = 0.9f * rAreas.Width / m_nScreenDataPoints;

				for (int i = m_nStartIndex; i < m_nScreenDataPoints + m_nStartIndex; i++)
				{
					try{
						if (i < 0 || i > m_oSymbol.m_arData.Count - 1)
							continue;

						CCandle candle = (CCandle)m_oSymbol.m_arData[i];
						// Placeholder candles (fOpen == float.MinValue) are not drawn.
						if (candle.fOpen == float.MinValue)
							continue;

						switch (Program.m_config.m_nShowType)
						{
							case SHOW_TYPE.CANDLE:
							{
								// y = area bottom - kY*(price - min). Example: height 300, range
								// 1.0 to 1.1, so kY = 3000, and a price of 1.05 lands 150 px above
								// the bottom.
								int x    = (int)(kX/2) + rAreas.X + rAreas.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
								int yOpen = rAreas.Bottom - (int)(kY * (candle.fOpen - m_fLocalMin));
								int yClose = rAreas.Bottom - (int)(kY * (candle.fClose - m_fLocalMin));
								int yHigh = rAreas.Bottom - (int)(kY * (candle.fHigh - m_fLocalMin));
								int yLow = rAreas.Bottom - (int)(kY * (candle.fLow - m_fLocalMin));

								// A falling candle (open above close) gets a full red wick and a
								// filled body from yOpen down to yClose. When open and close map
								// to the same pixel, a line replaces the body.
								if (candle.fOpen > candle.fClose)
								{
									g.DrawLine(redPen1, x, yHigh, x, yLow);
									if (yOpen == yClose)
										g.DrawLine(redPen1, x - (int)(kX/2) + 1, yOpen, x + (int)(kX/2) - 1, yClose);
									else
										g.FillRectangle(redBrush, x - (int)(kX/2) + 1, yOpen, (int)(kX) - 1, yClose - yOpen + 1);
								}
								else
								{
									// A rising candle's wick is drawn in two pieces, open to low
									// and close to high, so the outlined body stays hollow.
									g.DrawLine(greenPen1, x, yOpen, x, yLow);
									g.DrawLine(greenPen1, x, yClose, x, yHigh);
									if (yOpen == yClose)
										g.DrawLine(greenPen1, x - (int)(kX/2), yClose, x + (int)(kX/2), yClose);
									else
										g.DrawRectangle(greenPen1, x - (int)(kX/2), yClose, (int)(kX) - 1, yOpen - yClose);
								}
							}
							break;

							case SHOW_TYPE.BAR:
							{
								// Bar mode: a high-low line with an open tick to the left and a
								// close tick to the right.
								int x    = (int)(kX/2) + rAreas.X + rAreas.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
								int yOpen = rAreas.Bottom - (int)(kY * (candle.fOpen - m_fLocalMin));
								int yClose = rAreas.Bottom - (int)(kY * (candle.fClose - m_fLocalMin));
								int yHigh = rAreas.Bottom - (int)(kY * (candle.fHigh - m_fLocalMin));
								int yLow = rAreas.Bottom - (int)(kY * (candle.fLow - m_fLocalMin));

								if (candle.fOpen > candle.fClose)
								{
									g.DrawLine(redPen1, x, yHigh, x, yLow);
									g.DrawLine(redPen1, x - (int)(kX/2), yOpen, x, yOpen);
									g.DrawLine(redPen1, x, yClose, x + (int)(kX/2) - 1, yClose);
								}
								else
								{
									g.DrawLine(greenPen1, x, yHigh, x, yLow);
									g.DrawLine(greenPen1, x - (int)(kX/2), yOpen, x, yOpen);
									g.DrawLine(greenPen1, x, yClose, x + (int)(kX/2) - 1, yClose);
								}
							}
							break;

							case SHOW_TYPE.LINE:
							{
								// Line mode joins the previous close to this close in the down
								// colour. It needs a previous non-placeholder candle; for the
								// first visible candle that one lies left of the window.
								if (i >= 1)
								{
									CCandle candle0 = (CCandle)m_oSymbol.m_arData[i - 1];
									if (candle0.fOpen != float.MinValue)
									{
										int x     = (int)(kX/2) + rAreas.X + rAreas.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
										int x0    = (int)(kX/2) + rAreas.X + rAreas.Width * (i - 1 - m_nStartIndex) / m_nScreenDataPoints;

										int y    = rAreas.Bottom - (int)(kY * (candle.fClose - m_fLocalMin));
										int y0   = rAreas.Bottom - (int)(kY * (candle0.fClose - m_fLocalMin));
								
										g.DrawLine(redPen1, x0, y0, x, y);
									}
								}
							}
							break;
						}
					}
					catch (System.Collections.Generic.KeyNotFoundException) { }
					catch (Exception ex) { Program.ExceptionMessage(ex); }
				}

				// Indicators read the total plot height through this static field.
				CIndicator.AreaHeight = Program.m_oMainForm.m_oGraphic.rAreasRect.Height;
				Rectangle  r1;
				// Rectangle for indicator areas. It starts at the symbol area's bottom, spans both
				// scales, takes each indicator's height in turn, and moves down by that height, so
				// the areas stack in list order.
				r1 = new Rectangle(rAreas.Left - m_nLeftScaleWidth, rAreas.Bottom, rAreas.Width + m_nRightScaleWidth + m_nLeftScaleWidth, 0);
				foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
				{
					if (oIndicator.m_bSymbolArea)
					{
						// Symbol-area indicators draw over the candles, using the symbol area's
						// rectangle.
						oIndicator.Draw(g, rAreas, false);
					}
					else
					{
						r1.Height = oIndicator.m_nIndicatorAreaHeight;
						oIndicator.Draw(g, r1, true);
						
						if (r.Top != (r1.Bottom + 1) || r.Top != r1.Bottom)
						{
							g.DrawLine(new Pen(Color.Black), rAreasRect.Left, r1.Bottom, rAreasRect.Right, r1.Bottom);
							g.DrawLine(new Pen(Color.Black), rAreasRect.Left, r1.Bottom - 1, rAreasRect.Right, r1.Bottom - 1);
						}
						foreach (CLineStudy oLineStudy in Program.m_config.m_arLineStudies)
						{
							// A line study whose area number matches this indicator's nonzero area
							// is bound to the indicator and drawn in its rectangle. Area 0 stands
							// for the symbol area.
							if (oLineStudy.m_nArea != 0 && oLineStudy.m_nArea == oIndicator.m_nArea)
							{
								oLineStudy.m_oIndicator = oIndicator;
								oLineStudy.Draw(g, r1);
							}
						}
						r1.Offset(0, oIndicator.m_nIndicatorAreaHeight);
					}
				}
				// Studies that are still not bound to an indicator are drawn in the symbol area.
				foreach (CLineStudy oLineStudy in Program.m_config.m_arLineStudies)
				{
					if (oLineStudy.m_oIndicator == null)
						oLineStudy.Draw(g, rAreas);
				}

				// Trading overlay: positions and orders of the charted instrument, matched by name
				// and limited to the visible price range. A positive lot is drawn in light blue,
				// otherwise light green, with the label 14 px above the line.
				if (Program.m_config.DealingEnable && Program.m_config.GraphicsTradingEnable && Program.m_oClient != null && Program.m_oClient.oAccount != null && m_oSymbol != null && m_oSymbol.oInstrument != null)
				{
					Color     blueColor       = Color.LightBlue;
					Color     greenColor      = Color.LightGreen;
					Pen       bluepen1        = new Pen(blueColor);
					Pen       greenpen1       = new Pen(greenColor);
					Brush     blueBrush      = new SolidBrush(blueColor);
					Brush     greenBrush      = new SolidBrush(greenColor);
					Pen       Pen             = null;
					Brush     Brush           = null;
					foreach (CPosition oPosition in Program.m_oClient.oAccount.m_arPositions)
					{
						if (oPosition == null)
							continue;
						if (oPosition.oInstrument == null)
							continue;
						if (oPosition.fCorrectRate < m_fLocalMin || oPosition.fCorrectRate > m_fLocalMax)
							continue;

						if (oPosition.oInstrument.sName == m_oSymbol.oInstrument.sName)
						{
							int y = rAreas.Bottom - (int)(kY * (oPosition.fCorrectRate - m_fLocalMin));

							Font drawPosFont = new Font("Tahoma", 8, FontStyle.Regular);
							string posStr = "";

							if (oPosition.fLot > 0)
							{
								Pen     = bluepen1;
								Brush   = blueBrush;
								posStr += Program.m_oLocalization.sBought;
							}
							else
							{
								Pen     = greenpen1;
								Brush   = greenBrush;
								posStr += Program.m_oLocalization.sSold;
							}

							g.DrawLine(Pen, rAreasRect.Left, y, rAreasRect.Right, y);

							g.DrawString(posStr, drawPosFont, Brush, rAreasRect.Left + 1, y - 14);
						}
					}
					// The dash style is set after the positions loop, so position lines are solid
					// and order lines are dashed.
					bluepen1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
					greenpen1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

					foreach (COrder oOrder in Program.m_oClient.oAccount.m_arOrders)
					{
						if (oOrder.oInstrument.sName == m_oSymbol.oInstrument.sName)
						{
							if (oOrder.fCorrectPrice < m_fLocalMin || oOrder.fCorrectPrice > m_fLocalMax)
								continue;

							int y = rAreas.Bottom - (int)(kY * (oOrder.fCorrectPrice - m_fLocalMin));

							Font drawOrderFont = new Font("Tahoma", 8, FontStyle.Regular);
							string ordStr = "#" + oOrder.nID.ToString() + " ";

							if (oOrder.fLot > 0)
							{
								Pen     = bluepen1;
								Brush   = blueBrush;
								ordStr += Program.m_oLocalization.sBuy;
							}
							else
							{
								Pen     = greenpen1;
								Brush   = greenBrush;
								ordStr += Program.m_oLocalization.sSell;
							}

							g.DrawLine(Pen, rAreasRect.Left, y, rAreasRect.Right, y);
							// An order's label reads "#id", buy or sell, then its type. Linked
							// order ids go on a second label at the line itself.
							ordStr += " " + oOrder.sType;

							g.DrawString(ordStr, drawOrderFont, Brush, rAreasRect.Left + 1, y - 14);

							if (oOrder.nLinkedOrder1ID != 0)
							{
								string linkedStr = "#" + oOrder.nLinkedOrder1ID.ToString();
								if (oOrder.nLinkedOrder2ID != 0)
									linkedStr += ", #" + oOrder.nLinkedOrder2ID.ToString(); 

								g.DrawString(linkedStr, drawOrderFont, Brush, rAreasRect.Left + 1, y);
							}
						}
					}
				}

				if (Program.m_config.LastCandleIndicatorEnable && m_oSymbol.m_arData.Count > 0)
				{
					// Walks back from the newest candle to the last real one. If that candle's
					// close is outside the visible range, nothing is drawn. Otherwise a line and
					// price boxes mark the close on the enabled scales. Index 0 is never examined.
					for (int i = m_oSymbol.m_arData.Count - 1; i > 0; i--)
					{
						CCandle candle1 = (CCandle)m_oSymbol.m_arData[i];
						if (candle1.fOpen == float.MinValue)
							continue;
						if (candle1.fClose < m_fLocalMin || candle1.fClose > m_fLocalMax)
							break;
						int y = rAreas.Bottom - (int)(kY * (candle1.fClose - m_fLocalMin));

						g.DrawLine(redPen1, rAreasRect.Left, y, rAreasRect.Right, y);

						Font drawFont1 = new Font("Tahoma", Program.m_config.FontSize, FontStyle.Regular);
						string     str     = candle1.fClose.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture);
						strSize = g.MeasureString(str, drawFont1);
						int   nTextHeight = (int)strSize.Height;

						if (m_nRightScaleWidth != 0)
						{
							g.FillRectangle(redBrush, rAreasRect.Right, y - (nTextHeight / 2), m_nRightScaleWidth, nTextHeight);
							g.DrawString(str, drawFont1, new SolidBrush(Color.White), rAreasRect.Right + 2, y - (nTextHeight / 2));
						}
						// The left box is drawn only when the left scale has width; break ends the
						// search after the first real candle either way.
						if (m_nLeftScaleWidth == 0)
							break;
						g.FillRectangle(redBrush, rAreasRect.Left - m_nLeftScaleWidth, y - (nTextHeight / 2), m_nLeftScaleWidth, nTextHeight);
						g.DrawString(str, drawFont1, new SolidBrush(Color.White), rAreasRect.Left - m_nLeftScaleWidth + 2, y - (nTextHeight / 2));
						break;
					}
				}

				// While a line study is being placed, a prompt in the top-left corner shows how
				// many points remain.
				if (m_nSetControlPoints > 0)
				{
					string str = Program.m_oLocalization.sSetControlPoint + " " + m_nSetControlPoints.ToString();
					Font smallFont = new Font("Arial", 7, FontStyle.Regular);
					g.DrawString(str, smallFont, new SolidBrush(Color.Black), rAreasRect.Left, rAreasRect.Top);
				}

				// The locator box lists the clicked candle's time, the instrument, OHLC (only when
				// close is not the placeholder value), then each indicator's name and value at
				// that index. The box sits at the left edge and reaches into the time strip.
				if (Program.m_config.LocatorEnable && m_nLastClickedIndex >= 0 && m_nLastClickedIndex < m_oSymbol.m_arData.Count)
				{
					CCandle oLocCandle = (CCandle)m_oSymbol.m_arData[m_nLastClickedIndex];
					string    sLocCan  = oLocCandle.dtDateTime.ToString("dd.MM.yyyy HH:mm") + "\r\n";
					sLocCan   = sLocCan + m_oSymbol.oInstrument.sName + " " + m_oSymbol.oInstrument.sField.ToString() + " " + m_oSymbol.sPeriod + "\r\n";
					if (oLocCandle.fClose != float.MinValue)
					{
						sLocCan   = sLocCan +  " Open " + oLocCandle.fOpen.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
						sLocCan   = sLocCan +  " High " + oLocCandle.fHigh.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
						sLocCan   = sLocCan +  " Low "  + oLocCandle.fLow.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
						sLocCan   = sLocCan +  " Close "+ oLocCandle.fClose.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
					}
					foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
					{
						sLocCan = sLocCan + oIndicator.m_sName + "\r\n";
						sLocCan += oIndicator.GetIndicatorString(m_nLastClickedIndex);
					}

					Font smallFont = new Font("Arial", 7, FontStyle.Regular);
					strSize = g.MeasureString(sLocCan, smallFont);
					Rectangle rLoc = new Rectangle(1, rAreasRect.Bottom - (int)strSize.Height + m_nTimeScaleHeight - m_nScrollBarHeight, (int)strSize.Width + 10, (int)strSize.Height + m_nTimeScaleHeight - m_nScrollBarHeight);

					// The vertical marker is drawn only when the clicked candle is in the visible
					// window.
					if (m_nLastClickedIndex >= m_nStartIndex && m_nLastClickedIndex < m_nStartIndex + m_nScreenDataPoints)
					{
						int x0 = (int)(kX/2) + rAreas.X + rAreas.Width * (m_nLastClickedIndex - m_nStartIndex) / m_nScreenDataPoints;
						g.DrawLine(new Pen(Color.Black), x0, rAreasRect.Top, x0, rAreasRect.Bottom);
					}
					if (!Program.m_config.GraphicLocatorTransparent)
						g.FillRectangle(new SolidBrush(Color.White), rLoc);
					g.DrawRectangle(p, rLoc);
					g.DrawString(sLocCan, smallFont, new SolidBrush(Color.Black), rLoc.Left + 3, rLoc.Top + 3);
				}
			}
			g.Dispose();
		}

		/// <summary>
		/// Only copies the last rendered bitmap; nothing is recomputed here.
		/// </summary>
		public void OnPaint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImage(m_bitmap, 0, 0);
		}

		/// <summary>
		/// Applies the active drag mode: the symbol-area border first, then an indicator border,
		/// then horizontal scrolling. Each mode measures movement from m_mouseDownLocation and
		/// moves that point forward, so every event applies only the new delta.
		/// </summary>
		public void OnMouseMove(object sender, MouseEventArgs e)
		{
			
			if (m_bSymbolAreaHeightChange)
			{
				int   nX = e.X;
				int   nY = e.Y;

				// Moving up by 10 px gives dif = 10. The first separate indicator area grows by 10
				// and the symbol area shrinks by 10, so the total height stays the same.
				int   dif = m_mouseDownLocation.Y - nY;
				
				if (dif != 0)
				{
					foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
					{
						if (!oIndicator.m_bSymbolArea)
						{
							oIndicator.m_nIndicatorAreaHeight  += dif;
							break;
						}
					}

					Program.m_config.m_nSymbolAreaHeight -= dif;
					m_oForm.UpdateGraphic();
					m_mouseDownLocation.X = nX;
					m_mouseDownLocation.Y = nY;
				}
			}
			else if (m_nIndicatorAreaHeightChangeNumber > 0)
			{
				int   nX = e.X;
				int   nY = e.Y;

				int   dif = m_mouseDownLocation.Y - nY;
				
				if (dif != 0)
				{
					int nCount = 0;
					CIndicator  oPrevIndicator = null;
					foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
					{
						if (!oIndicator.m_bSymbolArea)
						{
							// Reaching nCount == k means oIndicator is the (k+1)-th separate area
							// and oPrevIndicator the k-th. Dragging up grows the lower area and
							// shrinks the upper one by the same amount.
							if (nCount == m_nIndicatorAreaHeightChangeNumber && oPrevIndicator != null)
							{
								oIndicator.m_nIndicatorAreaHeight      += dif;
								oPrevIndicator.m_nIndicatorAreaHeight  -= dif;
								break;
							}
							nCount++;
							oPrevIndicator = oIndicator;
						}
					}

					m_oForm.UpdateGraphic();
					m_mouseDownLocation.X = nX;
					m_mouseDownLocation.Y = nY;
				}
			}
			else if (m_bMouseDown)
			{
				int   nX = e.X;
				int   nY = e.Y;

				// Pixel movement converted to candles. Example: 30 visible candles, width 600,
				// drag left by 40 px gives 2, so the window moves 2 candles later.
				int   dif = m_nScreenDataPoints * (m_mouseDownLocation.X - nX) / m_rect.Width;
				
				// The anchor is kept while dif is 0, so slow movement accumulates until it adds up
				// to a whole candle.
				if (dif != 0)
				{
					int   nPrevStartIndex = m_nStartIndex;
					m_nStartIndex += dif;
					if (m_nStartIndex < 0)
					{
						m_nStartIndex = 0;
					}
					// The start is clamped so the window ends at the last candle at most. With
					// fewer candles than the window, this can go negative, and the clamp to 0
					// comes before it.
					if (m_nStartIndex > m_oSymbol.m_arData.Count - m_nScreenDataPoints)
					{
						m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
					}

					if (nPrevStartIndex != m_nStartIndex)
					{
						m_oForm.UpdateGraphic();
					}

					m_mouseDownLocation.X = nX;
					m_mouseDownLocation.Y = nY;
				}
			}
		}

		/// <summary>
		/// Handles a press: it may select a candle and place a pending control point, then starts
		/// the action for where the press landed (symbol menu in the caption, jump in the scroll
		/// bar, border or scroll drag elsewhere). The whole handler runs inside one try, and errors
		/// are reported.
		/// </summary>
		public void OnMouseDown(object sender, MouseEventArgs e)
		{
			try{
			Rectangle rAreasRect;
			// Rebuilds the same plot and symbol-area rectangles that Update uses, from the current
			// scale and caption sizes.
			rAreasRect = new Rectangle( m_rect.Left + m_nLeftScaleWidth, m_rect.Top + m_nCaptionHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
			Rectangle rAreas = new Rectangle(rAreasRect.Left, rAreasRect.Top, rAreasRect.Width + 3, Program.m_config.m_nSymbolAreaHeight);
			
			// Candle under the cursor. Example: plot width 540 and x 270 px into the plot with 30
			// visible candles give start + 15.
			int    mouseIndex = m_nStartIndex + (e.X - m_rect.Left - m_nLeftScaleWidth) * m_nScreenDataPoints / (m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth);
			
			// Selection changes only for a new index that is above 0, below Count, and no more
			// than one past the visible window.
			if (m_nLastClickedIndex != mouseIndex && mouseIndex <= (m_nStartIndex + m_nScreenDataPoints) && mouseIndex > 0 && mouseIndex < (m_oSymbol.m_arData.Count))
			{
				m_nLastClickedIndex = mouseIndex;

				if (m_nSetControlPoints > 0 && Program.m_config.m_arLineStudies.Count > 0)
				{
					// Points always go to the most recently added study, filled first to last.
					// With 2 points and 2 remaining, point 0 comes first, then point 1.
					CLineStudy oLineStudy = Program.m_config.m_arLineStudies[Program.m_config.m_arLineStudies.Count - 1];
					int        nControlPointNumber = oLineStudy.m_arControlPoints.Count - m_nSetControlPoints;
					CControlPoint      oControlPoint       = oLineStudy.m_arControlPoints[nControlPointNumber];

					oControlPoint.m_nIndex      = m_nLastClickedIndex;

					// In the symbol area, the click's y is inverted back to a price: value = min +
					// (bottom - y) / k. Example: k 3000 px per unit, 150 px above the bottom and
					// min 1.0 give 1.05.
					if (e.Y < rAreas.Bottom && e.Y > rAreas.Top && oLineStudy.m_oIndicator == null)
					{
						float k = rAreas.Height / (m_fLocalMax - m_fLocalMin);
						oControlPoint.m_fValue      = m_fLocalMin + (rAreas.Bottom - e.Y) / k;
						m_nSetControlPoints--;
					}
					else
					{
						// Otherwise the indicator areas are walked in the same stacking order as
						// Update. A hit inside an area takes its value from that indicator's range
						// and binds the study and its area number to it. A click outside every
						// area sets the point's index but leaves the count unchanged.
						Rectangle r1;
						r1 = new Rectangle(rAreas.Left - m_nLeftScaleWidth, rAreas.Bottom, rAreas.Width + m_nRightScaleWidth + m_nLeftScaleWidth, 0);
						foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
						{
							if (!oIndicator.m_bSymbolArea)
							{
								r1.Height     = oIndicator.m_nIndicatorAreaHeight;
	
								if (r1.Contains(new Point(e.X, e.Y)))
								{
									if (oLineStudy.m_oIndicator == null || oLineStudy.m_oIndicator == oIndicator)
									{
										float k                   = r1.Height / (oIndicator.m_fLocalMax - oIndicator.m_fLocalMin);
										oControlPoint.m_fValue          = oIndicator.m_fLocalMin + (r1.Bottom - e.Y) / k;
										m_nSetControlPoints--;
										oLineStudy.m_oIndicator   = oIndicator;
										oLineStudy.m_nArea        = oIndicator.m_nArea;
										break;
									}
								}
								r1.Offset(0, oIndicator.m_nIndicatorAreaHeight);
							}
						}
					}
				}

				m_oForm.UpdateGraphic();
			}

			if (!m_bMouseDown)
			{
				// A click in the caption opens a menu of instruments. Instruments with the same
				// name are grouped under one item, each field gets a submenu, and each period is a
				// leaf wired to ChangeCurrentSymbolMenuClick.
				if (e.Y < m_nCaptionHeight && Program.m_arQuotesInstruments != null)
				{
					ContextMenu oSymbolMenu = new ContextMenu();
					foreach (CQuotesInstrument oQuotesInstrument in Program.m_arQuotesInstruments)
					{
            // Only instruments whose field is one of these four letters are offered.
            if (oQuotesInstrument.cField != 'A' && oQuotesInstrument.cField != 'B' && oQuotesInstrument.cField != 'L' && oQuotesInstrument.cField != 'P')
            {
              continue;
            }
						MenuItem  foundItem = null;
						foreach (MenuItem item1 in oSymbolMenu.MenuItems)
						{
							if (item1.Text == oQuotesInstrument.sName)
							{
								foundItem = item1;
								break;
							}
						}
						if (foundItem == null)
						{
							foundItem = new MenuItem();
							foundItem.Text = oQuotesInstrument.sName;
							oSymbolMenu.MenuItems.Add(foundItem);
						}
            
						MenuItem fieldMenu;
						fieldMenu = new MenuItem();
						fieldMenu.Text = oQuotesInstrument.sField;
						foundItem.MenuItems.Add(fieldMenu);
						{
							foreach (CSymbol oSymbol in oQuotesInstrument.m_arSymbols)
							{
								MenuItem item2;
								item2 = new MenuItem();
								item2.Text = oSymbol.sPeriod;
								item2.Click +=new System.EventHandler(ChangeCurrentSymbolMenuClick);
								fieldMenu.MenuItems.Add(item2);
							}
						}
					}
					if (m_oForm != null && oSymbolMenu.MenuItems.Count > 0)
					{
						oSymbolMenu.Show(m_oForm, new Point(e.X, m_nCaptionHeight));
					}
				}
				else if (e.Y > (m_rect.Height - m_nScrollBarHeight))
				{
					// A scroll-bar click jumps proportionally. Example: width 600, 100 candles, x
					// 300 gives 50; the start is then clamped to Count - visible and to 0.
					m_nStartIndex = e.X * m_oSymbol.m_arData.Count / m_rect.Width;
					if (m_nStartIndex > (m_oSymbol.m_arData.Count - m_nScreenDataPoints))
					{	
						m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
					}
					if (m_nStartIndex < 0)
					{
						m_nStartIndex = 0;
					}
					m_oForm.UpdateGraphic();
				}
				else
				{
					// A press within 5 px of the symbol area's bottom border starts the border
					// drag, but only when indicator areas exist.
					if (m_nAreaCount > 1 && Math.Abs(e.Y - rAreas.Bottom) < 5)
					{
						m_bSymbolAreaHeightChange = true;
					}
					else
					{
						Rectangle  rIndicatorAreaRect;
						rIndicatorAreaRect = new Rectangle(rAreas.Left + m_nLeftScaleWidth, rAreas.Bottom, rAreas.Width + m_nRightScaleWidth + m_nLeftScaleWidth, 0);
						int nCount = 0;
						int nChangeIndicatorCount = 0;
						foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
						{
							if (!oIndicator.m_bSymbolArea)
							{
                // nCount numbers the separate areas from 1. The last one matching within 5 px
                // wins.
                nCount++;
                rIndicatorAreaRect.Height     = oIndicator.m_nIndicatorAreaHeight;
                if (Math.Abs(e.Y - rIndicatorAreaRect.Bottom) < 5)
                {
                    nChangeIndicatorCount = nCount;
                }
                rIndicatorAreaRect.Offset(0, oIndicator.m_nIndicatorAreaHeight);
							}
						}

            // The bottom border of the last area cannot be dragged: a match on it equals nCount
            // and is ignored.
            if (nChangeIndicatorCount < nCount)
            {
                m_nIndicatorAreaHeightChangeNumber = nChangeIndicatorCount;
            }
						
					  // With no border hit, the press starts a scroll drag instead.
					  if (m_nIndicatorAreaHeightChangeNumber == 0)
					  {
						  m_bMouseDown          = true;
					  }
					}
					
					m_mouseDownLocation.X = e.X;
					m_mouseDownLocation.Y = e.Y;
				}
			}
			}
			catch (Exception ex) {Program.ExceptionMessage(ex);}
		}

		/// <summary>
		/// Ends every drag mode, so the next move does nothing until another press.
		/// </summary>
		public void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (m_bMouseDown)
			{
				m_bMouseDown = false;
			}

			if (m_bSymbolAreaHeightChange)
			{
				m_bSymbolAreaHeightChange = false;
			}

			if (m_nIndicatorAreaHeightChangeNumber > 0)
			{
				m_nIndicatorAreaHeightChangeNumber = 0;
			}
		}

		/// <summary>
		/// Switches the chart to the symbol picked in the caption menu. The menu path gives the
		/// period (this item), the field (first character of the parent's text) and the name (the
		/// grandparent's text). The old symbol is saved before the switch.
		/// </summary>
		void ChangeCurrentSymbolMenuClick(object sender, System.EventArgs e) 
		{
			MenuItem item   = (MenuItem)sender;
			string   sGroup = item.Text;
			char	 cField = ((MenuItem)item.Parent).Text[0];
			string   sName  = ((MenuItem)((MenuItem)item.Parent).Parent).Text;

      m_oSymbol.Save();

      m_oSymbol = Program.GetSymbol(sName, cField, sGroup);
			// Indicator line data is cleared before the new symbol's data is loaded.
			CIndicator.ClearLinesData();
			
			m_oSymbol.Load();
			m_oSymbol.RequestData(CandlesCount);

			bool bSubscribed = false;
			// The instrument counts as subscribed when "name field" matches the subscribed list
			// for any configured tick field. Otherwise the name is subscribed for fields 'A' and
			// 'B', and the subscription views are refreshed.
			for (int i = 0; i < Program.m_config.arSubscribedInstruments.Count; i++)
			{
				foreach (string sTickField in Program.m_config.arTickGraphField)
				{
					string sInstrument = sName + " " + sTickField;
					if (Program.m_config.arSubscribedInstruments[i] == sInstrument)
					{
						bSubscribed = true;
						break;
					}
				}
				if (bSubscribed)
				{
					break;
				}
			}

			if (!bSubscribed)
			{
				Program.m_oQuotesServer.SubscribeInstrument(sName, 'A');
				Program.m_oQuotesServer.SubscribeInstrument(sName, 'B');
				Program.m_oQuotesServer.UpdateInstrumentsData();
				Program.m_oMainForm.UpdateSubscribedInstrument();
			}
			
			m_oForm.UpdateGraphic();

			// The choice is written to config only after the redraw; the constructor reads it back
			// at startup.
			Program.m_config.GraphicsCurrentSymbolName      = sName;
			Program.m_config.GraphicsCurrentSymbolField     = cField;
			Program.m_config.GraphicsCurrentSymbolPeriod    = sGroup;
		}

		/// <summary>
		/// Recomputes every indicator in list order over the current data.
		/// </summary>
		public void CalculateIndicators()
		{
			foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
			{
				oIndicator.CalculateData();
			}
		}

		private void OnZoomIn(object sender, EventArgs e)
		{
			ZoomIn();
		}

		/// <summary>
		/// Divides the window by 1.3, rounded: 30 becomes 23. The floor is 5 candles. The start
		/// index is unchanged, so the view shrinks toward its left edge.
		/// </summary>
		public void ZoomIn()
		{
			m_nScreenDataPoints = (int)Math.Round(m_nScreenDataPoints / 1.3f);
			
			if (m_nScreenDataPoints < 5)
			{
				m_nScreenDataPoints = 5;
			}
			
			m_oForm.UpdateGraphic();
		}

		private void OnZoomOut(object sender, EventArgs e)
		{
			ZoomOut();
		}

		/// <summary>
		/// Multiplies the window by 1.3, rounded: 30 becomes 39. It is capped at 200 and at the
		/// data count. If the window would run past the end, the start is pulled back. Example: 100
		/// candles, start 70 and 39 visible give start 61.
		/// </summary>
		public void ZoomOut()
		{
			m_nScreenDataPoints = (int)Math.Round(m_nScreenDataPoints * 1.3f);

			if (m_nScreenDataPoints > 200)
			{
				m_nScreenDataPoints = 200;
			}

			if (m_nScreenDataPoints > m_oSymbol.m_arData.Count)
			{
				m_nScreenDataPoints = m_oSymbol.m_arData.Count;
			}

			if (m_nStartIndex + m_nScreenDataPoints > m_oSymbol.m_arData.Count)
				{m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;}
			
			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Every add-indicator handler follows the same pattern: append a new indicator bound to
		/// this chart to the shared list, recompute all indicators, redraw.
		/// </summary>
		private void OnAddMAIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CMAIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddMACDIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CMACDIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddMACDHistoIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CMACDHistoIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddRSIIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CRSIIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddBollingerIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CBollingerIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddAlligatorIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CAlligatorIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddIchimokuIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CIchimokuIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddStochasticIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CStochasticIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddPriceOscillatorIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CPriceOscillatorIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddRAVIIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CRAVIIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddVolumeIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CVolumeIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddMomentumIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CMomentumIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddZigzagIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CZigzagIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}
		
		private void OnAddPriceChannelIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CPriceChannelIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		private void OnAddFractalIndicator(object sender, EventArgs e)
		{
			Program.m_config.m_arIndicators.Add(new CFractalIndicator(this));
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Every line study handler appends the study and sets the pending count to its number of
		/// control points. The next clicks in OnMouseDown then place them. Adding another study
		/// before finishing retargets the clicks, because OnMouseDown uses the last study in the
		/// list.
		/// </summary>
		private void OnAddHorizontalLineLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CHorizontalLineLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddVerticalLineLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CVerticalLineLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddLineLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CLineLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddTextLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CTextLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddFibonacciLevelsLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CFibonacciLevelsLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddFibonacciFanLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CFibonacciFanLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddFibonacciExpancionLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CFibonacciExpancionLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddChannelLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CChannelLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		private void OnAddRectangleLS(object sender, EventArgs e)
		{
			CLineStudy oLineStudy = new CRectangleLS(this);
			Program.m_config.m_arLineStudies.Add(oLineStudy);
			m_nSetControlPoints   = oLineStudy.m_arControlPoints.Count;
			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Opens a new position form, preset to the charted instrument, and stores it in the shared
		/// Program field.
		/// </summary>
		private void OnTradingDeal(object sender, EventArgs e)
		{
			Program.m_oNewPositionForm = new NewPositionForm();
			Program.m_oNewPositionForm.SetInstrumentAsDefault(m_oSymbol.oInstrument.sName);
			Program.m_oNewPositionForm.Show();
		}

		private void OnOrder(object sender, EventArgs e)
		{
			Rectangle rAreasRect;
			rAreasRect = new Rectangle( m_rect.Left + m_nLeftScaleWidth, m_rect.Top + m_nCaptionHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
			Rectangle rAreas = new Rectangle(rAreasRect.Left, rAreasRect.Top, rAreasRect.Width + 3, Program.m_config.m_nSymbolAreaHeight);
			float   kY = rAreas.Height / (m_fLocalMax - m_fLocalMin);
			// Price at the last press: the symbol-area mapping inverted. Example: range 1.0 to 1.1
			// over 300 px, 150 px above the bottom, gives 1.05. The OCO and if-done handlers below
			// use the same calculation.
			float   price = m_fLocalMin + (rAreas.Bottom - m_mouseDownLocation.Y) / kY;
			
			Program.m_oNewOrderForm = new NewOrderForm();
			Program.m_oNewOrderForm.SetCurrentInstrumentPrice(m_oSymbol.oInstrument, price);
			Program.m_oNewOrderForm.Show();
		}

		private void OnTradingOCO(object sender, EventArgs e)
		{
			Rectangle rAreasRect;
			rAreasRect = new Rectangle( m_rect.Left + m_nLeftScaleWidth, m_rect.Top + m_nCaptionHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
			Rectangle rAreas = new Rectangle(rAreasRect.Left, rAreasRect.Top, rAreasRect.Width + 3, Program.m_config.m_nSymbolAreaHeight);
			float   kY = rAreas.Height / (m_fLocalMax - m_fLocalMin);
			float   price = m_fLocalMin + (rAreas.Bottom - m_mouseDownLocation.Y) / kY;
			
			Program.m_oNewOCOOrderForm = new NewOCOOrderForm();
			Program.m_oNewOCOOrderForm.SetCurrentInstrumentPrice(m_oSymbol.oInstrument, price);
			Program.m_oNewOCOOrderForm.Show();
		}

		private void OnTradingIfDone(object sender, EventArgs e)
		{
			Rectangle rAreasRect;
			rAreasRect = new Rectangle( m_rect.Left + m_nLeftScaleWidth, m_rect.Top + m_nCaptionHeight, m_rect.Width - m_nRightScaleWidth - m_nLeftScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
			Rectangle rAreas = new Rectangle(rAreasRect.Left, rAreasRect.Top, rAreasRect.Width + 3, Program.m_config.m_nSymbolAreaHeight);
			float   kY = rAreas.Height / (m_fLocalMax - m_fLocalMin);
			float   price = m_fLocalMin + (rAreas.Bottom - m_mouseDownLocation.Y) / kY;
			
			Program.m_oNewIDOrderForm = new NewIDOrderForm();
			Program.m_oNewIDOrderForm.SetCurrentInstrumentPrice(m_oSymbol.oInstrument, price);
			Program.m_oNewIDOrderForm.Show();
		}

		private void OnProperties(object sender, EventArgs e)
		{
			ShowProperties();
		}

		/// <summary>
		/// Copies config values into the properties form's controls, lets each indicator and line
		/// study fill its own page, then shows the form. Any error is reported and the form is not
		/// shown.
		/// </summary>
		public void ShowProperties()
		{
			try
			{
				string s;
				s = m_oSymbol.oInstrument.sName + " " + m_oSymbol.oInstrument.cField.ToString() + " " + m_oSymbol.sPeriod;
				m_oPropertiesForm.CandlesPage.Text = s;
				m_oPropertiesForm.RightScaleCheckBox.Checked = Program.m_config.GraphicRightScaleEnable;
				m_oPropertiesForm.LeftScaleCheckBox.Checked  = Program.m_config.GraphicLeftScaleEnable;
				m_oPropertiesForm.LastCandleIndicatorCheckBox.Checked = Program.m_config.LastCandleIndicatorEnable;
				m_oPropertiesForm.LocatorCheckBox.Checked            = Program.m_config.LocatorEnable;
				m_oPropertiesForm.LocatorTransparentCheckBox.Checked = Program.m_config.GraphicLocatorTransparent;
				m_oPropertiesForm.TradingCheckBox.Checked            = Program.m_config.GraphicsTradingEnable;
				m_oPropertiesForm.comboBox5.SelectedIndex            = (int)Program.m_config.m_nShowType;
				// The date picker starts at the first loaded candle's time and is disabled when
				// there is no data; ApplyProperties compares against it.
				if (m_oSymbol.m_arData.Count > 0)
				{
					m_oPropertiesForm.dateTimePicker1.Enabled = true;
					m_oPropertiesForm.dateTimePicker1.Value   = ((CCandle)m_oSymbol.m_arData[0]).dtDateTime;
				}
				else
				{
					m_oPropertiesForm.dateTimePicker1.Enabled = false;
				}
				
				m_oPropertiesForm.pictureBox3.BackColor    = Program.m_config.m_cColorUp;
				m_oPropertiesForm.pictureBox4.BackColor    = Program.m_config.m_cColorDown;
				m_oPropertiesForm.GridColorPictureBox.BackColor    = Program.m_config.m_cGridColor;
				m_oPropertiesForm.FontColorPictureBox.BackColor    = Program.m_config.m_cFontColor;
				m_oPropertiesForm.BGColorPictureBox.BackColor    = Program.m_config.m_cBGColor;

				m_oPropertiesForm.FontSizeComboBox.Text = Program.m_config.FontSize.ToString(); 

				foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
				{
					oIndicator.ShowProperties();
				}

				foreach (CLineStudy oLineStudy in Program.m_config.m_arLineStudies)
				{
					oLineStudy.ShowProperties();
				}

				m_oPropertiesForm.Show();
			}
			catch (Exception ex) {Program.ExceptionMessage(ex);}
		}

		/// <summary>
		/// Writes the form's values back to config, adjusts how far back the loaded data goes,
		/// rebuilds the menu, recomputes indicators and redraws. The two int.Parse calls are not
		/// inside a try, so non-numeric text throws a FormatException to the caller.
		/// </summary>
		public void ApplyProperties()
		{
			Program.m_config.GraphicRightScaleEnable = m_oPropertiesForm.RightScaleCheckBox.Checked;
			Program.m_config.GraphicLeftScaleEnable  = m_oPropertiesForm.LeftScaleCheckBox.Checked;
			Program.m_config.LastCandleIndicatorEnable = m_oPropertiesForm.LastCandleIndicatorCheckBox.Checked;
			Program.m_config.LocatorEnable           = m_oPropertiesForm.LocatorCheckBox.Checked;
			Program.m_config.GraphicLocatorTransparent = m_oPropertiesForm.LocatorTransparentCheckBox.Checked;
			Program.m_config.GraphicsCurrentSymbolCandlesCount = int.Parse(m_oPropertiesForm.textBox1.Text.ToString());
			Program.m_config.GraphicsTradingEnable   = m_oPropertiesForm.TradingCheckBox.Checked;
			Program.m_config.m_nShowType             = (SHOW_TYPE)m_oPropertiesForm.comboBox5.SelectedIndex;
			if (m_oPropertiesForm.dateTimePicker1.Enabled && m_oSymbol.m_arData.Count > 0)
			{
				if (m_oPropertiesForm.dateTimePicker1.Value < ((CCandle)m_oSymbol.m_arData[0]).dtDateTime)
				{
					// An earlier date requests the candles between the picked date and the current
					// first candle.
					m_oSymbol.RequestData(m_oPropertiesForm.dateTimePicker1.Value, ((CCandle)m_oSymbol.m_arData[0]).dtDateTime);
				}
				else if (m_oPropertiesForm.dateTimePicker1.Value > ((CCandle)m_oSymbol.m_arData[0]).dtDateTime)
				{
					try
					{
						// A later date drops candles from the front until the first one is later
						// than the picked date, or one remains. Example: 10:00, 11:00, 12:00 with
						// 11:00 picked removes both 10:00 and 11:00. Errors here are swallowed.
						while (m_oSymbol.m_arData.Count != 1)
						{
							m_oSymbol.m_arData.RemoveAt(0);
							if (m_oPropertiesForm.dateTimePicker1.Value < ((CCandle)m_oSymbol.m_arData[0]).dtDateTime)
							{
								break;
							}
						}
						CalculateIndicators();
					}
					catch {}
				}
			}		 

			Program.m_config.m_cColorUp     = m_oPropertiesForm.pictureBox3.BackColor;
			Program.m_config.m_cColorDown   = m_oPropertiesForm.pictureBox4.BackColor;
			Program.m_config.m_cFontColor   = m_oPropertiesForm.FontColorPictureBox.BackColor;
			Program.m_config.m_cBGColor     = m_oPropertiesForm.BGColorPictureBox.BackColor;
			Program.m_config.m_cGridColor   = m_oPropertiesForm.GridColorPictureBox.BackColor;
			Program.m_config.FontSize        = int.Parse(m_oPropertiesForm.FontSizeComboBox.Text);

			// Both widths are zeroed so a scale disabled in the form loses its space. The next
			// DrawDataScale measures the enabled ones again.
			m_nRightScaleWidth = 0;
			m_nLeftScaleWidth = 0;

			UpdateContextMenu();
			CalculateIndicators();

			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Removes an indicator and everything tied to it. Line studies bound to its nonzero area
		/// go first; i is stepped back because DeleteLineStudy removes from the list being walked.
		/// </summary>
		public void DeleteIndicator(CIndicator oIndicator)
		{
			for (int i = 0; i < Program.m_config.m_arLineStudies.Count; i++)
			{
				CLineStudy oLineStudy = Program.m_config.m_arLineStudies[i];
				if (oLineStudy.m_nArea == oIndicator.m_nArea && oIndicator.m_nArea != 0)
				{
					DeleteLineStudy(oLineStudy);
					i--;
				}
			}
			
			// Mono's tab control reads its selection while the selected page goes (the last page
			// then throws); the first page is selected first, where Windows puts the selection.
			m_oPropertiesForm.tabControl1.SelectedIndex = 0;
			m_oPropertiesForm.tabControl1.Controls.Remove(oIndicator.Page);

			if (!oIndicator.m_bSymbolArea)
			{
				// A separate area's height is given back to the symbol area, so the total plot
				// height stays the same.
				Program.m_config.m_nSymbolAreaHeight += oIndicator.m_nIndicatorAreaHeight;
			}

			Program.m_config.m_arIndicators.Remove(oIndicator);
			// Recounts the areas and the range before the indicators are recomputed and the chart
			// is redrawn.
			UpdateLocalMinMax();
			CalculateIndicators();
			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Applies an incoming tick to the current symbol. The tick conversion and the indicators'
		/// last-value updates run between RemoveEmptyFreeSpaceCandles and AddEmptyFreeSpaceCandles;
		/// then the chart is redrawn.
		/// </summary>
		public void TickReceived()
		{
			m_oSymbol.RemoveEmptyFreeSpaceCandles();
			CTickToCandleConverter.OnTickReceive(m_oSymbol);
			
			foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
			{
				oIndicator.CalculateLastValue();
			}
			
			m_oSymbol.AddEmptyFreeSpaceCandles();
			m_oForm.UpdateGraphic();
		}

		/// <summary>
		/// Removes a study's properties page and the study itself, then redraws. The first tab is
		/// selected first, for the same reason as in DeleteIndicator.
		/// </summary>
		public void DeleteLineStudy(CLineStudy oLineStudy)
		{
			m_oPropertiesForm.tabControl1.SelectedIndex = 0;
			m_oPropertiesForm.tabControl1.Controls.Remove(oLineStudy.Page);
			Program.m_config.m_arLineStudies.Remove(oLineStudy);
			m_oForm.UpdateGraphic();
		}
	}
}
