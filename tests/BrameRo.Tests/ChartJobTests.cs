/*
 * Drives the whole program through its chart, using reflection to raise protected mouse, toolbar
 * and menu handlers and to read private fields, and asserts on config values, candle data and
 * pixels of the chart's bitmap. Each test logs in through LogIn, which first deletes the Data
 * folder, so every run begins with no candles on disk; the using block disposes the session when
 * the test ends. Anything that touches controls or chart state goes through UI, which runs it on
 * the main window's thread with Invoke. CandleX and PriceY repeat the chart's layout arithmetic,
 * so clicks land on a chosen candle and price and pixels can be checked there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrameRo.Indicators;
using BrameRo.LineStudies;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The chart jobs from the start of the program against the stand-ins (login 1001), driven
    /// through the Graph tab's mouse events, its context menu, the toolbar and the dialogs.
    /// </summary>
    public class ChartJobTests
    {
        /// <summary>
        /// Logs in on a fresh install (no candles kept from earlier runs) and waits for the
        /// chart's candles.
        /// </summary>
        private static StandInSession LogIn(Action<Config> oSetup = null)
        {
            // The Exists check is needed because Directory.Delete throws
            // DirectoryNotFoundException on a missing folder; recursive true also removes the
            // candle files inside.
            if (System.IO.Directory.Exists(System.IO.Path.Combine(StandInSession.m_sFolder, "Data")))
                System.IO.Directory.Delete(System.IO.Path.Combine(StandInSession.m_sFolder, "Data"), true);
            StandInSession oSession = new StandInSession(oSetup);
            try
            {
                oSession.Start();
                oSession.LogIn("1001", "demo");
                // Any MessageForm the login raises is closed before the wait for the main window.
                StandInSession.Close(o => o is MessageForm);
                oSession.WaitForMainForm();
                // Candles counts only filled slots, so 100 of them means the history reply has
                // been applied to the chart.
                StandInSession.WaitFor(() => UI(() => Candles().Count >= 100));
                // the reply's redraw was queued before this
                UI(() => { });
                return oSession;
            }
            catch
            {
                // a start that failed ends here, or the next test's program would run beside it
                oSession.Dispose();
                // A bare throw rethrows the original exception with its stack, so the test fails
                // with the start's own error.
                throw;
            }
        }

        /// <summary>
        /// Read anew on each use, so after a symbol change or a restart it gives whatever chart
        /// MainForm holds at that moment.
        /// </summary>
        private static CGraphic Chart { get { return Program.m_oMainForm.m_oGraphic; } }

        /// <summary>
        /// Invoke blocks the test thread until the delegate has run on the window's thread and
        /// returns the result as object, hence the cast; an exception thrown inside, such as a
        /// failed Assert, comes back to the caller.
        /// </summary>
        private static T UI<T>(Func<T> oGet)
        {
            return (T)Program.m_oMainForm.Invoke(oGet);
        }

        private static void UI(Action oDo)
        {
            Program.m_oMainForm.Invoke(oDo);
        }

        /// <summary>
        /// Slots whose fOpen is float.MinValue hold no candle and are left out, so Count and the
        /// indexes of this list are over filled candles only, while m_arData.Count counts every
        /// slot.
        /// </summary>
        private static List<CCandle> Candles()
        {
            return Chart.m_oSymbol.m_arData.Cast<CCandle>().Where(o => o.fOpen != float.MinValue).ToList();
        }

        /// <summary>
        /// A mouse event on the Graph tab ("Down", "Move", "Up").
        /// </summary>
        private static void Mouse(string sEvent, int nX, int nY, MouseButtons nButton = MouseButtons.Left)
        {
            // OnMouseDown, OnMouseMove and OnMouseUp are protected on Control, so they are found
            // by name with a NonPublic instance lookup and invoked on GraphPage; for example
            // Mouse("Move", 120, 100) calls OnMouseMove with X 120 and Y 100, one click and delta
            // 0.
            UI(() => typeof(Control).GetMethod("OnMouse" + sEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Program.m_oMainForm.GraphPage, new object[] { new MouseEventArgs(nButton, 1, nX, nY, 0) }));
        }

        /// <summary>
        /// A Down then an Up at the same point, with no Move between them.
        /// </summary>
        private static void Click(int nX, int nY, MouseButtons nButton = MouseButtons.Left)
        {
            Mouse("Down", nX, nY, nButton);
            Mouse("Up", nX, nY, nButton);
        }

        /// <summary>
        /// Clicks the item at the end of the path of texts in the Graph tab's context menu.
        /// </summary>
        private static void Menu(params string[] arPath)
        {
            // Each text selects the first child with that text, starting from the context menu,
            // and the last item found is clicked; the path needs at least one text, because with
            // none the ContextMenu itself would be cast to MenuItem.
            UI(() =>
            {
                Menu oMenu = Program.m_oMainForm.GraphPage.ContextMenu;
                foreach (string sText in arPath)
                    oMenu = oMenu.MenuItems.Cast<MenuItem>().First(o => o.Text == sText);
                ((MenuItem)oMenu).PerformClick();
            });
        }

        private static T Get<T>(object oObject, string sField)
        {
            // Looks up a field by name on the object's runtime type, public or not, and casts the
            // boxed value to T; private fields declared only on a base type are not found by this
            // GetField call.
            return (T)oObject.GetType().GetField(sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(oObject);
        }

        /// <summary>
        /// Clicks a button on a page of the open properties dialog, focused as a click focuses it.
        /// </summary>
        private static void PageButton(TabPage oPage, string sButton)
        {
            UI(() =>
            {
                // Selecting the page first puts the button on the shown tab; Focus then takes
                // focus away from any box being edited before the click's handler runs.
                Chart.m_oPropertiesForm.tabControl1.SelectedTab = oPage;
                Button oButton = oPage.Controls.OfType<Button>().First(o => o.Text == sButton);
                oButton.Focus();
                oButton.PerformClick();
            });
        }

        private static Bitmap Picture()
        {
            // The copy is made on the window's thread, so the test examines a snapshot that later
            // redraws of m_bitmap do not change.
            return UI(() => new Bitmap(Get<Bitmap>(Chart, "m_bitmap")));
        }

        /// <summary>
        /// The x of a candle's middle, as Update draws it.
        /// </summary>
        private static int CandleX(int nIndex)
        {
            // Worked example: with an area width of 797, 30 points on screen and start index 100,
            // candle 105 gives 0.9 * 800 / 30 / 2 = 12 plus 800 * 5 / 30 = 133, so X + 145; the
            // multiplication comes before the integer division, so rounding does not add up across
            // candles.
            return UI(() => (int)(0.9f * (Chart.rAreasRect.Width + 3) / Chart.m_nScreenDataPoints / 2) + Chart.rAreasRect.X
                + (Chart.rAreasRect.Width + 3) * (nIndex - Chart.m_nStartIndex) / Chart.m_nScreenDataPoints);
        }

        /// <summary>
        /// The y of a price in the price pane, as Update draws it.
        /// </summary>
        private static int PriceY(float fPrice)
        {
            // m_fLocalMin maps to the pane's bottom row and m_fLocalMax to its top: with height
            // 300, min 1.10 and max 1.13, price 1.12 is 300 / 0.03 * 0.02 = 200 pixels up, so Top
            // + 100. The cast truncates, which is why values read back from clicks are checked
            // within a pixel's price or two.
            return UI(() => Chart.rAreasRect.Top + Program.m_config.m_nSymbolAreaHeight
                - (int)(Program.m_config.m_nSymbolAreaHeight / (Chart.m_fLocalMax - Chart.m_fLocalMin) * (fPrice - Chart.m_fLocalMin)));
        }

        [Fact]
        public void ChartShowsTheSavedSymbolsHistoryAndItsLastCandleFollowsTheTicks()
        {
            using (LogIn(o =>
            {
                o.GraphicsCurrentSymbolName = "EUR";
                o.GraphicsCurrentSymbolPeriod = "M5";
                // The chart's symbol is set in the config before start; without it the chart opens
                // on CHF bid hourly candles, as the CHF dialogs and the CHFBH.dat file in the
                // later tests show.
                o.arSubscribedInstruments.Add("EUR B");
            }))
            {
                List<CCandle> arCandles = UI(() => Candles());
                Assert.Equal("EUR B M5", UI(() => Chart.m_oSymbol.oInstrument.sName + " " + Chart.m_oSymbol.oInstrument.cField + " " + Chart.m_oSymbol.sPeriod));
                // 100 candles, stamped at the ends of their 5 minutes, up to the one still open
                Assert.Equal(100, arCandles.Count);
                // Zip pairs each candle with the one before it, so every gap between neighbours
                // must be exactly 5 minutes, and a missing or doubled candle fails here.
                Assert.All(arCandles.Skip(1).Zip(arCandles, (o1, o0) => o1.dtDateTime - o0.dtDateTime), o => Assert.Equal(TimeSpan.FromMinutes(5), o));
                // Five minutes either way of now allows for the open candle being stamped at the
                // end of its interval.
                Assert.InRange(arCandles.Last().dtDateTime, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

                // a tick moves the last candle to its price (the quote itself is set before the chart
                // takes it, and may be the next tick's already)
                CQuotesInstrument oQuote = Program.GetInstrument("EUR", 'B');
                float fClose = arCandles.Last().fClose;
                StandInSession.WaitFor(() => UI(() => Candles().Last().fClose != fClose), 90);
                CCandle oLast = UI(() => Candles().Last());
                Assert.Contains(oLast.fClose, oQuote.mTickHistory.ToArray().Select(o => o.fValue));
                // High and low must bound the new close, so a tick beyond the old range has
                // widened it.
                Assert.True(oLast.fHigh >= oLast.fClose && oLast.fLow <= oLast.fClose);

                // scrolled to the newest: the scales, the caption and the last price on both scales
                Click(Chart.m_rect.Width - 2, Chart.m_rect.Height - 2);
                Bitmap oBitmap = Picture();
                int nY = PriceY(UI(() => Candles().Last().fClose));
                Assert.True(UI(() => Chart.m_nCaptionHeight > 0 && Chart.m_nLeftScaleWidth > 0 && Chart.m_nRightScaleWidth > 0));
                // One pixel just right of the areas, on the right scale, and one pixel into the
                // left scale must both carry m_cColorDown on the close's row.
                Assert.Equal(Program.m_config.m_cColorDown.ToArgb(), oBitmap.GetPixel(Chart.rAreasRect.Right + 1, nY).ToArgb());
                Assert.Equal(Program.m_config.m_cColorDown.ToArgb(), oBitmap.GetPixel(Chart.rAreasRect.Left - Chart.m_nLeftScaleWidth + 1, nY).ToArgb());
            }
        }

        /// <summary>
        /// The caption's menu (name, field, period) as OnMouseDown builds it; Mono shows it
        /// modally, so its handler is called with the chosen item.
        /// </summary>
        private static void ChooseSymbol(string sName, string sField, string sPeriod)
        {
            // The period item is the sender the handler gets; the outer MenuItem exists only as
            // its grandparent, reached through the Parent links that the constructors set when
            // they adopt their children.
            MenuItem oPeriod = new MenuItem(sPeriod);
            new MenuItem(sName, new[] { new MenuItem(sField, new[] { oPeriod }) });
            // ChangeCurrentSymbolMenuClick is private on CGraphic, so it is found by name and
            // invoked on the window's thread.
            UI(() => typeof(CGraphic).GetMethod("ChangeCurrentSymbolMenuClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Chart, new object[] { oPeriod, EventArgs.Empty }));
        }

        [Fact]
        public void FourHourCandlesAreBuiltFromHourlyOnesAndTheChoiceIsKept()
        {
            using (LogIn())
            {
                ChooseSymbol("EUR", "Bid", "H4");
                // The field chosen by its text "Bid" is stored as the char 'B'; boxed objects let
                // char and string values be compared in one Equal.
                Assert.Equal(new object[] { "EUR", 'B', "H4" }, new object[] { Program.m_config.GraphicsCurrentSymbolName, Program.m_config.GraphicsCurrentSymbolField, Program.m_config.GraphicsCurrentSymbolPeriod });
                // After the change to the bid field, the ask record "EUR A" is still among the
                // subscribed instruments.
                Assert.Contains("EUR A", Program.m_config.arSubscribedInstruments);
                StandInSession.WaitFor(() => UI(() => Candles().Count >= 100));
                CSymbol oHourly = Program.GetSymbol("EUR", 'B', "H");
                // The four-hour symbol's source must be the very object GetSymbol gives for the
                // hourly period, as GetInstrument keeps one record per name and field.
                Assert.Same(oHourly, UI(() => Chart.m_oSymbol.m_oSourceSymbol));
                List<CCandle> arHours = UI(() => oHourly.m_arData.Cast<CCandle>().Where(o => o.fOpen != float.MinValue).ToList());
                // At least 400 hourly candles fill 100 four-hour candles at 4 hours each.
                Assert.True(arHours.Count >= 400);
                Assert.All(arHours.Skip(1).Zip(arHours, (o1, o0) => o1.dtDateTime - o0.dtDateTime), o => Assert.Equal(TimeSpan.FromHours(1), o));
                // each candle ends on a multiple of 4 hours and holds the hours up to it (the first
                // may hold fewer, ticks go on in the last)
                foreach (CCandle oCandle in UI(() => Candles()).Skip(1).Reverse().Skip(1))
                {
                    Assert.Equal(0, oCandle.dtDateTime.Hour % 4);
                    // For a candle stamped 12:00 the hours taken are those stamped 09:00, 10:00,
                    // 11:00 and 12:00, since the range excludes its start 4 hours back and
                    // includes the candle's own time.
                    CCandle[] arIn = arHours.Where(o => o.dtDateTime > oCandle.dtDateTime.AddHours(-4) && o.dtDateTime <= oCandle.dtDateTime).ToArray();
                    // Open is the first hour's open, high and low are the extremes, close is the
                    // last hour's close, and volume is the sum.
                    Assert.Equal(new object[] { arIn[0].fOpen, arIn.Max(o => o.fHigh), arIn.Min(o => o.fLow), arIn.Last().fClose, arIn.Sum(o => o.nVolume) },
                        new object[] { oCandle.fOpen, oCandle.fHigh, oCandle.fLow, oCandle.fClose, oCandle.nVolume });
                }
            }
        }
    
        [Fact]
        public void ZoomScrollPaneSizesAndLocatorFollowTheMouseMenuAndToolbar()
        {
            using (LogIn(o => o.LocatorEnable = true))
            {
                Menu(Program.m_oLocalization.sZoomIn);
                // One zoom in leaves 23 candles on screen, and one zoom out from there leaves 30.
                Assert.Equal(23, Chart.m_nScreenDataPoints);
                // The toolbar's OnButtonClick is protected, so it is raised by reflection with the
                // zoom-out button, as a click on it would raise it.
                UI(() => typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ToolBar>(Program.m_oMainForm, "toolBar1"),
                    new object[] { new ToolBarButtonClickEventArgs(Program.m_oMainForm.ZoomOutToolBarButton) }));
                Assert.Equal(30, Chart.m_nScreenDataPoints);

                // the right end of the scroll strip shows the newest candles; a drag to the right by
                // 6 candles' width shows older ones
                int nCount = UI(() => Chart.m_oSymbol.m_arData.Count);
                Click(Chart.m_rect.Width - 2, Chart.m_rect.Height - 2);
                // With 30 on screen the newest view starts 30 slots before m_arData.Count.
                Assert.Equal(nCount - 30, Chart.m_nStartIndex);
                Mouse("Down", 100, 100);
                // 6 candles' width is 6 * (Width + 4) / 30 = (Width + 4) / 5; dragging right by it
                // moves the start from nCount - 30 to nCount - 36.
                Mouse("Move", 100 + (Chart.m_rect.Width + 4) / 5, 100);
                Mouse("Up", 100 + (Chart.m_rect.Width + 4) / 5, 100);
                Assert.Equal(nCount - 36, Chart.m_nStartIndex);

                // a click on a candle moves the locator's line there
                int nX = CandleX(nCount - 20);
                // Before the click, the pixel at the top of the areas in that candle's column must
                // not be black; after it, the locator's black line must be there.
                Assert.NotEqual(Color.Black.ToArgb(), Picture().GetPixel(nX, Chart.rAreasRect.Top + 1).ToArgb());
                Click(nX, 100);
                Assert.Equal(Color.Black.ToArgb(), Picture().GetPixel(nX, Chart.rAreasRect.Top + 1).ToArgb());

                // the border between the price pane and RSI's pane moves with a drag
                Menu(Program.m_oLocalization.sAddIndicator, Program.m_oLocalization.sOscillators, "RSI");
                // Single also checks that the RSI just added is the only indicator.
                CIndicator oRSI = Program.m_config.m_arIndicators.Single();
                int nPrice = Program.m_config.m_nSymbolAreaHeight, nRSI = oRSI.m_nIndicatorAreaHeight;
                int nBorder = Chart.rAreasRect.Top + nPrice;
                // The press is on the border row, Top plus the price pane's height; dragging it up
                // 30 pixels moves them from the price pane to RSI's pane, so the sum of the two
                // stays the same.
                Mouse("Down", 200, nBorder);
                Mouse("Move", 200, nBorder - 30);
                Mouse("Up", 200, nBorder - 30);
                Assert.Equal(new[] { nPrice - 30, nRSI + 30 }, new[] { Program.m_config.m_nSymbolAreaHeight, oRSI.m_nIndicatorAreaHeight });
            }
        }

        [Fact]
        public void PropertiesDialogChangesTheChartAndLoadsOrDropsOlderCandles()
        {
            using (LogIn())
            {
                Menu(Program.m_oLocalization.sProperties);
                GraphicPropertiesForm oForm = Chart.m_oPropertiesForm;
                DateTime dtFirst = UI(() => Candles()[0].dtDateTime);
                // The dialog must open on the first chart type, CANDLE, a candle count of 350, and
                // a first date equal to the first filled candle's time.
                Assert.True(UI(() => oForm.Visible && oForm.comboBox5.SelectedIndex == 0 && oForm.textBox1.Text == "350" && oForm.dateTimePicker1.Value == dtFirst));
                UI(() =>
                {
                    // Index 2 is SHOW_TYPE.LINE, because the combo's indexes follow the enum.
                    oForm.comboBox5.SelectedIndex = 2;
                    oForm.LeftScaleCheckBox.Checked = false;
                    oForm.LastCandleIndicatorCheckBox.Checked = false;
                    oForm.LocatorCheckBox.Checked = true;
                    oForm.LocatorTransparentCheckBox.Checked = true;
                    oForm.TradingCheckBox.Checked = false;
                    oForm.pictureBox3.BackColor = Color.Green;
                    oForm.BGColorPictureBox.BackColor = Color.Ivory;
                    oForm.FontSizeComboBox.Text = "9";
                    oForm.textBox1.Text = "200";
                    // Two days before the first candle asks for older history than the chart
                    // holds.
                    oForm.dateTimePicker1.Value = dtFirst.AddDays(-2);
                });
                // Apply on the candles page must store every field in Config and close the dialog,
                // as the asserts below check.
                PageButton(oForm.CandlesPage, Program.m_oLocalization.sApply);
                Config oConfig = Program.m_config;
                Assert.Equal(new object[] { SHOW_TYPE.LINE, false, false, true, true, false, Color.Green.ToArgb(), 9, 200 },
                    new object[] { oConfig.m_nShowType, oConfig.GraphicLeftScaleEnable, oConfig.LastCandleIndicatorEnable, oConfig.LocatorEnable, oConfig.GraphicLocatorTransparent,
                        oConfig.GraphicsTradingEnable, oConfig.m_cColorUp.ToArgb(), oConfig.FontSize, oConfig.GraphicsCurrentSymbolCandlesCount });
                Assert.False(oForm.Visible);
                // With the left scale off its width is 0, and the pixel at (2, Top + 2) must show
                // the new Ivory background.
                Assert.Equal(0, Chart.m_nLeftScaleWidth);
                Assert.Equal(Color.Ivory.ToArgb(), Picture().GetPixel(2, Chart.rAreasRect.Top + 2).ToArgb());
                // With trading off, the Graph tab's menu must no longer hold the Trading item.
                Assert.DoesNotContain(Program.m_oLocalization.sTrading, UI(() => Program.m_oMainForm.GraphPage.ContextMenu.MenuItems.Cast<MenuItem>().Select(o => o.Text).ToList()));
                // two days more of hourly candles come with HIST
                StandInSession.WaitFor(() => UI(() => Candles()[0].dtDateTime == dtFirst.AddDays(-2).AddHours(1)));

                // a later first date drops the candles before it (the toolbar opens the dialog too)
                UI(() => typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<ToolBar>(Program.m_oMainForm, "toolBar1"),
                    new object[] { new ToolBarButtonClickEventArgs(Program.m_oMainForm.GraphicsPropertiesToolBarButton) }));
                Assert.True(UI(() => oForm.Visible && oForm.comboBox5.SelectedIndex == 2));
                UI(() => oForm.dateTimePicker1.Value = dtFirst.AddDays(1));
                PageButton(oForm.CandlesPage, Program.m_oLocalization.sApply);
                // Hourly candles are stamped at their ends, so the first one kept is stamped an
                // hour after the chosen date: a date of D + 1 day at 10:00 keeps 11:00 first.
                Assert.Equal(dtFirst.AddDays(1).AddHours(1), UI(() => Candles()[0].dtDateTime));
            }
        }

        [Fact]
        public void IndicatorsAreAddedEditedOnTheirPagesDeletedAndFollowTheTicks()
        {
            using (LogIn())
            {
                string[][] arGroups = {
                    new[] { Program.m_oLocalization.sTrendIndicators, "Moving Average", "Alligator", "Ichimoku", "RAVI", "Fractal" },
                    new[] { Program.m_oLocalization.sOscillators, "MACD", "MACD Histogram", "RSI", "Stochastic", "Price Oscillator", "Momentum" },
                    new[] { Program.m_oLocalization.sVolatilityIndicators, "Bollinger", "Price Channel" },
                    new[] { Program.m_oLocalization.sOtherIndicators, "Volume", "ZigZag" } };
                foreach (string[] arGroup in arGroups)
                    foreach (string sItem in arGroup.Skip(1))
                        Menu(Program.m_oLocalization.sAddIndicator, arGroup[0], sItem);
                List<CIndicator> arIndicators = Program.m_config.m_arIndicators;
                // 5 + 6 + 2 + 2 = 15 menu items, each adding one indicator in menu order, so index
                // 0 is the moving average and the last is ZigZag.
                Assert.Equal(15, arIndicators.Count);
                // every one has its page and values (the fractals keep theirs apart)
                Assert.Equal(arIndicators.Select(o => o.m_sName), UI(() => Chart.m_oPropertiesForm.tabControl1.TabPages.Cast<TabPage>().Skip(1).Select(o => o.Text).ToList()));
                // float.MinValue marks a missing value, so every line must hold at least one real
                // one; CFractalIndicator is left out of this check.
                Assert.All(arIndicators.Where(o => !(o is CFractalIndicator)), o => Assert.Contains(o.m_arIndicatorLines.SelectMany(l => l.m_arData.Cast<float>()), f => f != float.MinValue));

                // the moving average over 5 closes, set on its page
                CMAIndicator oMA = (CMAIndicator)arIndicators[0];
                Menu(Program.m_oLocalization.sProperties);
                // Setting the up-down alone changes nothing until Apply is pressed on the MA's
                // page.
                UI(() => oMA.oAverangingPeriodUpDown.Value = 5);
                PageButton(oMA.Page, Program.m_oLocalization.sApply);
                Assert.Equal(5, oMA.m_nAverangingPeriod);
                Func<float> oAverage = () => Candles().Skip(Candles().Count - 5).Average(o => o.fClose);
                // The average's value at the last filled candle's index must equal the mean of the
                // last 5 closes to 4 decimal places.
                Assert.Equal(UI(oAverage), UI(() => (float)oMA.m_arIndicatorLines[0].m_arData[Candles().Count - 1]), 4);

                // the indicator of the last page
                CIndicator oLast = arIndicators.Last();
                Menu(Program.m_oLocalization.sProperties);
                // Delete on the last indicator's page must remove it both from the config's list
                // and from the dialog's tabs.
                PageButton(oLast.Page, Program.m_oLocalization.sDelete);
                Assert.DoesNotContain(oLast, arIndicators);
                Assert.DoesNotContain(oLast.Page, UI(() => Chart.m_oPropertiesForm.tabControl1.TabPages.Cast<TabPage>().ToList()));

                // a tick moves the last close and the average with it
                float fClose = UI(() => Candles().Last().fClose);
                StandInSession.WaitFor(() => UI(() => Candles().Last().fClose != fClose), 90);
                // oAverage and the line's value are read in the same UI call, so no tick can come
                // between the two reads.
                UI(() => Assert.Equal(oAverage(), (float)oMA.m_arIndicatorLines[0].m_arData[Candles().Count - 1], 4));
            }
        }

        [Fact]
        public void LineStudiesArePlacedByClicksInThePriceOrAnIndicatorsPaneEditedAndDeleted()
        {
            // no last price's line, which may lie on the studies
            using (LogIn(o => o.LastCandleIndicatorEnable = false))
            {
                Menu(Program.m_oLocalization.sAddIndicator, Program.m_oLocalization.sOscillators, "RSI");
                CIndicator oRSI = Program.m_config.m_arIndicators.Single();
                // the oldest candles, whose range the ticks do not change
                Click(1, Chart.m_rect.Height - 2);
                // Read once and reused for every price point below.
                float fMin = Chart.m_fLocalMin, fMax = Chart.m_fLocalMax;
                int nClick = 0;
                foreach (MenuItem oItem in UI(() => Program.m_oMainForm.GraphPage.ContextMenu.MenuItems.Cast<MenuItem>().First(o => o.Text == Program.m_oLocalization.sLineStudies).MenuItems.Cast<MenuItem>().ToList()))
                {
                    Menu(Program.m_oLocalization.sLineStudies, oItem.Text);
                    CLineStudy oStudy = Program.m_config.m_arLineStudies.Last();
                    // Only CLineLS goes in RSI's pane; every other study from the menu goes in the
                    // price pane and must keep a null m_oIndicator.
                    bool bInRSI = oStudy is CLineLS;
                    foreach (CControlPoint oPoint in oStudy.m_arControlPoints)
                    {
                        // each point on another candle than the last click, at a known price or RSI value
                        int nIndex = Chart.m_nStartIndex + 2 + nClick++ % 20, nY;
                        float fValue, fStep;
                        if (bInRSI)
                        {
                            fValue = (oRSI.m_fLocalMin + oRSI.m_fLocalMax) / 2;
                            fStep = (oRSI.m_fLocalMax - oRSI.m_fLocalMin) / oRSI.m_nIndicatorAreaHeight;
                            nY = Chart.rAreasRect.Top + Program.m_config.m_nSymbolAreaHeight + oRSI.m_nIndicatorAreaHeight / 2;
                        }
                        else
                        {
                            // nClick is already incremented here, so the price lies between 1/6
                            // and 5/6 of the range; after the 4th click nClick is 4 and the price
                            // is at 5/6.
                            fValue = fMin + (fMax - fMin) * (nClick % 5 + 1) / 6;
                            fStep = (fMax - fMin) / Program.m_config.m_nSymbolAreaHeight;
                            nY = PriceY(fValue);
                        }
                        Click(CandleX(nIndex), nY);
                        Assert.Equal(nIndex, UI(() => oPoint.m_nIndex));
                        // Two pixel steps either way allow for PriceY's truncation and the chart's
                        // own conversion back to a value.
                        Assert.InRange(oPoint.m_fValue, fValue - 2 * fStep, fValue + 2 * fStep);
                    }
                    // Once a study has all its points, no control point is left waiting to be set.
                    Assert.Equal(0, Chart.m_nSetControlPoints);
                    Assert.Equal(bInRSI ? oRSI : null, oStudy.m_oIndicator);
                }
                // Nine items in the Line Studies menu, each adding one study.
                Assert.Equal(9, Program.m_config.m_arLineStudies.Count);

                // the horizontal line moved on its page to the middle of the pane, drawn in blue (on the
                // left scale, where no candle or other study is)
                CHorizontalLineLS oLine = (CHorizontalLineLS)Program.m_config.m_arLineStudies[0];
                Menu(Program.m_oLocalization.sProperties);
                // F4 with the invariant culture gives four decimal places and a dot separator,
                // whatever the machine's culture is.
                UI(() => Get<TextBox>(oLine, "oCPValueTextBox").Text = ((fMin + fMax) / 2).ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
                PageButton(oLine.Page, Program.m_oLocalization.sApply);
                // The stored value must match the text's rounding to 4 places.
                Assert.Equal((float)Math.Round((fMin + fMax) / 2, 4), oLine.m_arControlPoints[0].m_fValue, 4);
                // The left scale's first column, where nothing else is drawn, must carry the
                // line's blue on its price row.
                Assert.Equal(Color.Blue.ToArgb(), Picture().GetPixel(Chart.rAreasRect.Left - Chart.m_nLeftScaleWidth, PriceY(oLine.m_arControlPoints[0].m_fValue)).ToArgb());

                // The last study in the list is deleted through its page, which leaves 8 studies.
                CLineStudy oRectangle = Program.m_config.m_arLineStudies.Last();
                Menu(Program.m_oLocalization.sProperties);
                PageButton(oRectangle.Page, Program.m_oLocalization.sDelete);
                Assert.Equal(8, Program.m_config.m_arLineStudies.Count);
                Assert.DoesNotContain(oRectangle.Page, UI(() => Chart.m_oPropertiesForm.tabControl1.TabPages.Cast<TabPage>().ToList()));
            }
        }

        [Fact]
        public void TradingFromTheChartOpensTheDialogsAtTheClickedPriceAndOrdersAreDrawn()
        {
            using (LogIn())
            {
                // the oldest candles, whose range the ticks do not change
                Click(1, Chart.m_rect.Height - 2);
                // The middle of the oldest candles' price range, rounded to the 4 places the
                // dialogs show.
                float fPrice = (float)Math.Round((Chart.m_fLocalMin + Chart.m_fLocalMax) / 2, 4);
                // a pixel's price, and half the last of the 4 digits the dialogs show
                float fStep = (Chart.m_fLocalMax - Chart.m_fLocalMin) / Program.m_config.m_nSymbolAreaHeight + 0.00005f;
                int nY = PriceY(fPrice);
                Func<Form, string, float> oPrice = (oForm, sBox) => float.Parse(UI(() => Get<TextBox>(oForm, sBox).Text), System.Globalization.CultureInfo.InvariantCulture);
                // A right click at that price on an on-screen candle; the dialogs opened below
                // from the Trading items must hold CHF and this price.
                Click(CandleX(Chart.m_nStartIndex + 5), nY, MouseButtons.Right);
                Menu(Program.m_oLocalization.sTrading, Program.m_oLocalization.sOCO);
                Assert.Equal("CHF", UI(() => Get<ComboBox>(Program.m_oNewOCOOrderForm, "comboBox5").Text));
                Assert.InRange(oPrice(Program.m_oNewOCOOrderForm, "textBox2"), fPrice - fStep, fPrice + fStep);
                Menu(Program.m_oLocalization.sTrading, Program.m_oLocalization.sIfDone);
                Assert.InRange(oPrice(Program.m_oNewIDOrderForm, "textBox1"), fPrice - fStep, fPrice + fStep);
                Menu(Program.m_oLocalization.sTrading, Program.m_oLocalization.sDeal);
                Assert.Equal("CHF", UI(() => Get<ComboBox>(Program.m_oNewPositionForm, "comboBox1").Text));
                Menu(Program.m_oLocalization.sTrading, Program.m_oLocalization.sOrder);
                NewOrderForm oOrderForm = Program.m_oNewOrderForm;
                Assert.True(UI(() => oOrderForm.Visible));
                Assert.Equal("CHF", UI(() => Get<ComboBox>(oOrderForm, "comboBox5").Text));
                Assert.InRange(oPrice(oOrderForm, "textBox1"), fPrice - fStep, fPrice + fStep);

                // the order placed from it is drawn as a dashed light blue (buy) line at its price
                UI(() => Get<TextBox>(oOrderForm, "textBox1").Text = fPrice.ToString("F4", System.Globalization.CultureInfo.InvariantCulture));
                // button1 sends the order; the message box that follows is closed, and then the
                // test waits for the order to appear in the account.
                UI(() => Get<Button>(oOrderForm, "button1").PerformClick());
                StandInSession.CloseMessageBox();
                StandInSession.WaitFor(() => Program.m_oClient.oAccount.m_arOrders.Any(o => o.oInstrument.sName == "CHF" && o.fLot > 0));
                StandInSession.WaitFor(() =>
                {
                    Bitmap oBitmap = Picture();
                    // Only the first 40 columns from the areas' left edge on the price's row are
                    // searched for light blue.
                    return Enumerable.Range(Chart.rAreasRect.Left, 40).Any(x => oBitmap.GetPixel(x, PriceY(fPrice)).ToArgb() == Color.LightBlue.ToArgb());
                });
            }
        }

        [Fact]
        public void IndicatorsAndLineStudiesComeBackAtTheNextStart()
        {
            using (StandInSession oSession = LogIn())
            {
                // Added in this order, RSI, MA and MACD must come back in the same order, with MA
                // at index 1.
                Menu(Program.m_oLocalization.sAddIndicator, Program.m_oLocalization.sOscillators, "RSI");
                Menu(Program.m_oLocalization.sAddIndicator, Program.m_oLocalization.sTrendIndicators, "Moving Average");
                Menu(Program.m_oLocalization.sAddIndicator, Program.m_oLocalization.sOscillators, "MACD");
                CMAIndicator oMA = (CMAIndicator)Program.m_config.m_arIndicators[1];
                Menu(Program.m_oLocalization.sProperties);
                UI(() => oMA.oAverangingPeriodUpDown.Value = 9);
                PageButton(oMA.Page, Program.m_oLocalization.sApply);
                // a line in RSI's pane
                Menu(Program.m_oLocalization.sLineStudies, Program.m_oLocalization.sLineLS);
                // The middle of RSI's pane, which starts just below the price pane.
                int nY = Chart.rAreasRect.Top + Program.m_config.m_nSymbolAreaHeight + Program.m_config.m_arIndicators[0].m_nIndicatorAreaHeight / 2;
                Click(CandleX(Chart.m_nStartIndex + 5), nY);
                Click(CandleX(Chart.m_nStartIndex + 9), nY);
                CControlPoint[] arPoints = Program.m_config.m_arLineStudies.Single().m_arControlPoints.ToArray();
                Assert.Equal(0, Chart.m_nSetControlPoints);
                // Exit closes the windows from another thread; after WaitForEnd, Main has stopped
                // the servers, saved the chart's candles and saved the config holding the
                // indicators and studies.
                Program.Exit();
                oSession.WaitForEnd();

                // the end keeps the chart's candles; they are dropped here: the indicators calculate
                // nothing until the history comes, then over all of it
                string sData = System.IO.Path.Combine(StandInSession.m_sFolder, "Data");
                // The file name joins the chart's name, field and period, written by Main's save
                // at the end.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(sData, "CHFBH.dat")));
                System.IO.Directory.Delete(sData, true);
                // a new process starts with no pane height known yet
                CIndicator.AreaHeight = 0;
                Config.m_nAreaHeight = 0;
                oSession.Start();
                oSession.LogIn("1001", "demo");
                StandInSession.Close(o => o is MessageForm);
                oSession.WaitForMainForm();
                List<CIndicator> arIndicators = Program.m_config.m_arIndicators;
                Assert.Equal(new[] { typeof(CRSIIndicator), typeof(CMAIndicator), typeof(CMACDIndicator) }, arIndicators.Select(o => o.GetType()));
                Assert.Equal(9, ((CMAIndicator)arIndicators[1]).m_nAverangingPeriod);
                CLineStudy oStudy = Assert.IsType<CLineLS>(Program.m_config.m_arLineStudies.Single());
                // Points are compared by nDateTime and value, not by candle index, since the
                // history is loaded again.
                Assert.Equal(arPoints.Select(o => o.nDateTime + " " + o.m_fValue), oStudy.m_arControlPoints.Select(o => o.nDateTime + " " + o.m_fValue));
                // The line is linked to its indicator again only after data has come in, hence the
                // wait.
                Assert.Same(arIndicators[0], StandInSession.WaitFor(() => UI(() => oStudy.m_oIndicator)));
                // Skip(1) passes over the first tab, the chart's own page.
                Assert.Equal(new[] { "RSI", "MA", "MACD" }, UI(() => Chart.m_oPropertiesForm.tabControl1.TabPages.Cast<TabPage>().Skip(1).Take(3).Select(o => o.Text).ToList()));
                // MACD values on more than half the candles show it was computed over the whole
                // reloaded history.
                StandInSession.WaitFor(() => UI(() => arIndicators[2].m_arIndicatorLines[0].m_arData.Cast<float>().Count(f => f != float.MinValue) > Candles().Count / 2));
            }
        }
}
}
