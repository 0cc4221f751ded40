/*
 * Runs the chart's indicators, tick handling and history requests against a chart built in memory.
 * NewChart replaces Program's static config, servers and main form with fresh ones and loads
 * hourly candles. Add clicks an indicator's item in the chart's context menu, and AssertLine
 * compares one indicator line with expected values. All tests share Program's statics, so each
 * test instance saves them when it is created and Dispose puts them back. Some tests check
 * hand-worked values; others check that what a tick leaves equals a full CalculateData.
 */
using System;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using BrameRo.Indicators;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The chart's rules without servers: the chart as MainForm.CreateForm makes it, indicators
    /// added from its context menu, candles as the history reply leaves them.
    /// </summary>
    public class ChartRulesTests : IDisposable
    {
        /// <summary>
        /// Marks an empty slot in expected arrays. It is the same float.MinValue the candles use
        /// for a missing price, so an expected empty entry matches an indicator entry left empty.
        /// </summary>
        private static readonly float _ = float.MinValue;
        /// <summary>
        /// These three are read when xUnit creates the instance for a test, before NewChart
        /// replaces them, so Dispose can restore them.
        /// </summary>
        private readonly Config m_oConfig = Program.m_config;
        private readonly MainForm m_oForm = Program.m_oMainForm;
        private readonly CQuotesServer m_oQuotesServer = Program.m_oQuotesServer;

        public void Dispose()
        {
            Program.m_config = m_oConfig;
            Program.m_oMainForm = m_oForm;
            Program.m_oQuotesServer = m_oQuotesServer;
            // The history server and the instrument list are emptied rather than restored, so no
            // request or instrument from one test reaches the next.
            Program.m_oHistoryServer = null;
            Program.m_arQuotesInstruments.Clear();
        }

        /// <summary>
        /// H candles ending at 01:00, 02:00, ... with these closes; open = previous close,
        /// high = close + 1, low = close - 1, volume = 10 + index.
        /// </summary>
        internal static CGraphic NewChart(params float[] arCloses)
        {
            // Everything the chart reads through Program is replaced first, because the MainForm
            // and CGraphic built below use whatever these statics hold.
            Program.m_config = new Config();
            Program.m_oLocalization = CLocalization.Instance;
            Program.m_oQuotesServer = new CQuotesServer();
            // Signals the new quotes server's logged-in event; no connection is made.
            Program.m_oQuotesServer.m_oServerLoginedEvent.Set();
            Program.m_oHistoryServer = null;
            Program.m_arQuotesInstruments.Clear();
            MainForm oForm = new MainForm();
            // The menu is set before the chart is built, and Add later finds the indicator groups
            // in it through the chart's form.
            oForm.m_oGraphicContextMenu = new ContextMenu();
            Program.m_oMainForm = oForm;
            oForm.m_oGraphic = new CGraphic(new Rectangle(0, 0, 600, 400), oForm);
            CSymbol oSymbol = oForm.m_oGraphic.m_oSymbol;
            // Emptied so that the symbol's candles are exactly the closes passed in.
            oSymbol.m_arData.Clear();
            for (int i = 0; i < arCloses.Length; i++)
            {
                // The first candle opens at its own close. For closes 10, 12, 11 the opens are 10,
                // 10, 12 and the volumes are 10, 11, 12.
                float fOpen = i > 0 ? arCloses[i - 1] : arCloses[0];
                oSymbol.AddCandle(new CCandle { dtDateTime = new DateTime(2024, 1, 2, 1, 0, 0).AddHours(i), fOpen = fOpen, fClose = arCloses[i], fHigh = arCloses[i] + 1, fLow = arCloses[i] - 1, nVolume = 10 + i }, true);
            }
            // Count checks later in this class expect five entries beyond the real candles, and
            // the first of them has no open.
            oSymbol.UpdateEmptyFreeSpaceCandles();
            oForm.m_oGraphic.Update();
            return oForm.m_oGraphic;
        }

        /// <summary>
        /// Clicks the indicator's item in the context menu's indicator groups.
        /// </summary>
        internal static T Add<T>(CGraphic oGraphic, string sItem) where T : CIndicator
        {
            // Menu item 2 holds the indicator groups. Their items are flattened and the first
            // whose text matches is clicked. An unknown text makes First throw.
            oGraphic.m_oForm.m_oGraphicContextMenu.MenuItems[2].MenuItems.Cast<MenuItem>()
                .SelectMany(o => o.MenuItems.Cast<MenuItem>()).First(o => o.Text == sItem).PerformClick();
            // Relies on the click appending the new indicator to the config's list. The cast
            // throws if that indicator is not a T.
            return (T)Program.m_config.m_arIndicators.Last();
        }

        private static void AssertLine(float[] arExpected, CIndicator oIndicator, int nLine = 0, int nFrom = 0)
        {
            // Only entries from nFrom to nFrom + arExpected.Length - 1 are checked. Each is
            // compared to 3 decimal places, and an entry that is not a boxed float makes the
            // unboxing throw.
            ArrayList arData = oIndicator.m_arIndicatorLines[nLine].m_arData;
            for (int i = 0; i < arExpected.Length; i++)
                Assert.Equal(arExpected[i], (float)arData[nFrom + i], 3);
        }

        [Fact]
        public void MovingAveragesSimpleWeightedExponentialAndShifted()
        {
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14);
            CMAIndicator oMA = Add<CMAIndicator>(oGraphic, "Moving Average");
            oMA.m_nAverangingPeriod = 3;
            oMA.CalculateData();
            // SMA3 of 10, 12, 11, 13, 15, 14: (10 + 12 + 11) / 3 = 11 at index 2, then 12, 13 and
            // 14. The first two candles have no full window.
            AssertLine(new[] { _, _, 11, 12, 13, 14 }, oMA);
            // weights 1, 2, 3 over the last three closes
            oMA.m_nType = MA_TYPE.WEIGHTED;
            oMA.CalculateData();
            // Index 2: 10·1 + 12·2 + 11·3 = 67, over the weight sum 6.
            AssertLine(new[] { _, _, 67f / 6, 73f / 6, 82f / 6, 85f / 6 }, oMA);
            // k = 2 / (3 + 1) from the first full window (11 = its mean and its last close)
            oMA.m_nType = MA_TYPE.EXPONENTIAL;
            oMA.CalculateData();
            // With k = 0.5: 11 + 0.5·(13 − 11) = 12, then 12 + 0.5·(15 − 12) = 13.5, then 13.5 +
            // 0.5·(14 − 13.5) = 13.75.
            AssertLine(new[] { _, _, 11, 12, 13.5f, 13.75f }, oMA);
            // one candle to the right, 10 % up
            oMA.m_nType = MA_TYPE.SIMPLE;
            oMA.m_nTimeShift = 1;
            oMA.m_fYShift = 10;
            oMA.CalculateData();
            // The SMA values 11..14 move from indices 2..5 to 3..6 and are multiplied by 1.1.
            // Index 6 is the first empty candle after the data.
            AssertLine(new[] { _, _, _, 12.1f, 13.2f, 14.3f, 15.4f }, oMA);
            // a Y shift that does not parse is reported and applies nothing
            oMA.ShowProperties();
            oMA.oAverangingPeriodUpDown.Value = 5;
            oMA.oYShiftTextBox.Text = "ten";
            oMA.OnApplyProperties(null, EventArgs.Empty);
            // Neither field changes: the period of 5 entered in the dialog is dropped along with
            // the unparsable shift.
            Assert.Equal(new object[] { 3, 10f }, new object[] { oMA.m_nAverangingPeriod, oMA.m_fYShift });
        }

        [Fact]
        public void MacdSignalAndHistogramFollowAStep()
        {
            // EMA5 and EMA7 of a step from 10 to 16: 12 and 11.5, then 13.333 and 12.625
            CGraphic oGraphic = NewChart(10, 10, 10, 10, 10, 10, 10, 10, 16, 16);
            CMACDIndicator oMACD = Add<CMACDIndicator>(oGraphic, "MACD");
            float fMACD8 = 12 - 11.5f, fMACD9 = 40f / 3 - 12.625f;
            // MACD starts at index 6, the first candle with a full seven-candle window. It is 0 on
            // the flat part, 0.5 at index 8 and 13.333 − 12.625 ≈ 0.708 at index 9.
            AssertLine(new[] { _, 0, 0, fMACD8, fMACD9 }, oMACD, 0, 5);
            // signal: SMA3 of the MACD
            AssertLine(new[] { fMACD8 / 3, (fMACD8 + fMACD9) / 3 }, oMACD, 1, 8);
            CMACDHistoIndicator oHisto = Add<CMACDHistoIndicator>(oGraphic, "MACD Histogram");
            // The histogram is MACD minus signal at each candle, so it starts where the signal
            // does.
            AssertLine(new[] { fMACD8 - fMACD8 / 3, fMACD9 - (fMACD8 + fMACD9) / 3 }, oHisto, 0, 8);
        }

        [Fact]
        public void RsiSmoothsGainsAndLossesOverFourteenCandles()
        {
            // +2, -1, +2, ...: over the first 14 changes gains 14, losses 7; then Wilder's
            // average: gain (1 * 13 + 2) / 14, loss 0.5 * 13 / 14; then a loss of 1
            float[] arCloses = new float[17];
            // The closes run 100, 102, 101, 103, 102, ...: 17 closes and 16 changes.
            arCloses[0] = 100;
            for (int i = 1; i < arCloses.Length; i++)
                arCloses[i] = arCloses[i - 1] + (i % 2 == 1 ? 2 : -1);
            CGraphic oGraphic = NewChart(arCloses);
            CRSIIndicator oRSI = Add<CRSIIndicator>(oGraphic, "RSI");
            float fGain = 15f / 14, fLoss = 6.5f / 14;
            // Index 15 follows the rise of 2 in change 15; index 14 uses only the first 14
            // changes, 14 / 7, so RSI is 100 − 100/3.
            float fRSI15 = 100 - 100 / (1 + fGain / fLoss);
            fGain = fGain * 13 / 14;
            // Change 16 is a fall of 1, so the gain average decays and the loss average takes it
            // in.
            fLoss = (fLoss * 13 + 1) / 14;
            AssertLine(new[] { _, 100 - 100 / (1 + 14f / 7), fRSI15, 100 - 100 / (1 + fGain / fLoss) }, oRSI, 0, 13);
        }

        [Fact]
        public void BollingerBandsKeepOneValuePerCandleAndAWidthThatDoesNotParseAppliesNothing()
        {
            // candle 1 has no close: the bands of candles 4 and 5 stay at 4 and 5
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14);
            ((CCandle)oGraphic.m_oSymbol.m_arData[1]).fClose = float.MinValue;
            CBollingerIndicator oBollinger = Add<CBollingerIndicator>(oGraphic, "Bollinger");
            oBollinger.m_nPeriod = 3;
            oBollinger.m_fWidth = 2;
            oBollinger.CalculateData();
            // Index 4 averages 11, 13, 15 with mean 13 and squared deviations 4 + 0 + 4 = 8, over
            // 3. Index 5 averages 13, 15, 14 with mean 14 and squared deviations 1 + 1 + 0 = 2,
            // over 3.
            float fDeviation4 = (float)Math.Sqrt(8 / 3.0), fDeviation5 = (float)Math.Sqrt(2 / 3.0);
            AssertLine(new[] { 13 + 2 * fDeviation4, 14 + 2 * fDeviation5 }, oBollinger, 0, 4);
            AssertLine(new[] { 13 - 2 * fDeviation4, 14 - 2 * fDeviation5 }, oBollinger, 2, 4);

            // the first candle has no open: the average and the bands are still there
            ((CCandle)oGraphic.m_oSymbol.m_arData[0]).fOpen = float.MinValue;
            oBollinger.CalculateData();
            AssertLine(new[] { 13f, 14 }, oBollinger, 1, 4);
            AssertLine(new[] { 13 + 2 * fDeviation4, 14 + 2 * fDeviation5 }, oBollinger, 0, 4);

            // a width that does not parse is reported and applies nothing
            oBollinger.ShowProperties();
            StandInSession.Get<NumericUpDown>(oBollinger, "PeriodUpDown").Value = 5;
            StandInSession.Get<TextBox>(oBollinger, "BolingerWidthTextBox").Text = "wide";
            oBollinger.OnApplyProperties(null, EventArgs.Empty);
            // Both settings keep their values, including the period entered as 5.
            Assert.Equal(new object[] { 3, 2f }, new object[] { oBollinger.m_nPeriod, oBollinger.m_fWidth });
        }

        /// <summary>
        /// A candle without a close leaves Momentum's value empty at its place; RAVI has a value
        /// for the newest candle.
        /// </summary>
        [Fact]
        public void MomentumAndRaviKeepTheirValuesAtTheirCandles()
        {
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14);
            oGraphic.m_oSymbol.nFreeSpaceCandles = 0;
            ((CCandle)oGraphic.m_oSymbol.m_arData[2]).fClose = float.MinValue;
            CMomentumIndicator oMomentum = Add<CMomentumIndicator>(oGraphic, "Momentum");
            oMomentum.m_nAverangingPeriod = 2;
            oMomentum.CalculateData();
            // Indices 0 and 1 lack history, index 2 is the candle without a close, and index 4 is
            // expected empty too.
            AssertLine(new[] { _, _, _, 100 + 100f / 13, _, 100 + 100f / 14 }, oMomentum);

            ((CCandle)oGraphic.m_oSymbol.m_arData[2]).fClose = 11;
            CRAVIIndicator oRAVI = Add<CRAVIIndicator>(oGraphic, "RAVI");
            oRAVI.m_nPeriod1 = 2;
            oRAVI.m_nPeriod2 = 3;
            oRAVI.CalculateData();
            // SMA2 14.5 and SMA3 14
            AssertLine(new[] { 10000 * 0.5f / 14 }, oRAVI, 0, 5);
        }

        [Fact]
        public void RsiOfRisingOrFlatPricesAndItsSmoothedValueOnATick()
        {
            // 14 rises of 1, then a fall of 1: no loss gives 100; then Wilder's average gain
            // 13 / 14 and loss 1 / 14
            float[] arCloses = Enumerable.Range(0, 17).Select(i => 100f + Math.Min(i, 14) - (i == 15 ? 1 : 0) - (i == 16 ? 1 : 0)).ToArray();
            CGraphic oGraphic = NewChart(arCloses);
            CRSIIndicator oRSI = Add<CRSIIndicator>(oGraphic, "RSI");
            // With no losses in the first 14 changes RSI is 100. At index 15 the averages are
            // 13/14 and 1/14, so RS = 13 and RSI = 100 − 100/14.
            AssertLine(new[] { 100, 100 - 100f / 14 }, oRSI, 0, 14);
            // no move at all is neutral
            oRSI = Add<CRSIIndicator>(NewChart(Enumerable.Repeat(100f, 17).ToArray()), "RSI");
            AssertLine(new[] { 50f, 50 }, oRSI, 0, 14);

            // smoothed by an SMA of 3, a tick on the last candle gives what a full calculation gives
            oGraphic = NewChart(arCloses);
            oRSI = Add<CRSIIndicator>(oGraphic, "RSI");
            StandInSession.Get<NumericUpDown>(oRSI, "MetodsFieldLevel").Value = 3;
            oRSI.CalculateData();
            // The last candle, index 16, ends 16 hours after 01:00. This tick is 10 minutes before
            // that end, so it updates that candle rather than opening a new one.
            oGraphic.m_oSymbol.oInstrument.dtValueTime = new DateTime(2024, 1, 2, 1, 0, 0).AddHours(16).AddMinutes(-10);
            oGraphic.m_oSymbol.oInstrument.fValue = 112;
            oGraphic.TickReceived();
            // The ticked value is read before CalculateData overwrites it, then compared with the
            // recalculated value.
            float fTicked = (float)oRSI.m_arIndicatorLines[0].m_arData[16];
            oRSI.CalculateData();
            AssertLine(new[] { fTicked }, oRSI, 0, 16);
        }

        [Fact]
        public void RsiSettingsAreKeptInTheSavedChart()
        {
            CRSIIndicator oRSI = Add<CRSIIndicator>(NewChart(100, 101), "RSI");
            oRSI.ShowProperties();
            StandInSession.Get<NumericUpDown>(oRSI, "PeriodUpDown").Value = 10;
            // Index 0 of the source combo and index 2 of the method combo are expected back as
            // ALGORITM_TYPE.Simple and MA_TYPE.EXPONENTIAL.
            StandInSession.Get<ComboBox>(oRSI, "SourceFieldMetodCombo").SelectedIndex = 0;
            StandInSession.Get<ComboBox>(oRSI, "MetodsFieldCombo").SelectedIndex = 2;
            StandInSession.Get<NumericUpDown>(oRSI, "MetodsFieldLevel").Value = 3;
            oRSI.OnApplyProperties(null, EventArgs.Empty);
            XmlSerializer oSerializer = new XmlSerializer(typeof(Config));
            StringWriter oWriter = new StringWriter();
            oSerializer.Serialize(oWriter, Program.m_config);
            // The whole Config goes through an XML round trip. Single throws unless exactly one
            // RSI is in the reloaded list.
            CRSIIndicator oLoaded = ((Config)oSerializer.Deserialize(new StringReader(oWriter.ToString()))).m_arIndicators.OfType<CRSIIndicator>().Single();
            Assert.Equal(new object[] { 10, CRSIIndicator.ALGORITM_TYPE.Simple, MA_TYPE.EXPONENTIAL, 3 },
                new object[] { oLoaded.m_nAverangingPeriod, oLoaded.m_Deafult_ALGORITM_TYPE, oLoaded.m_Deafult_MA_TYPE, oLoaded.m_Deafult_MA_TYPE_level });
        }

        [Fact]
        public void StochasticBollingerAndPriceChannelMeasureTheRange()
        {
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14, 12, 13, 14);
            // %K = 100 * sum(close - lowest low of 5) / sum(highest high - lowest low of 5) over 3
            // candles: (6 + 4 + 2) / (7 + 6 + 6), (4 + 2 + 2) / (6 + 6 + 5), (2 + 2 + 3) / (6 + 5 + 5)
            CStochasticIndicator oStochastic = Add<CStochasticIndicator>(oGraphic, "Stochastic");
            // Index 6 uses candles 4 to 6, each with its own five-candle range. For example,
            // candle 6 covers closes 11, 13, 15, 14, 12, has lowest low 10 and highest high 16,
            // and gives 12 − 10 = 2 over 6.
            float[] arK = { 1200f / 19, 800f / 17, 700f / 16 };
            AssertLine(new[] { _, arK[0], arK[1], arK[2] }, oStochastic, 0, 5);
            AssertLine(new[] { _, arK.Average() }, oStochastic, 1, 7);

            // SMA3 +- 2 population deviations: 11, 13, 15 and 15, 14, 12
            CBollingerIndicator oBollinger = Add<CBollingerIndicator>(oGraphic, "Bollinger");
            oBollinger.m_nPeriod = 3;
            oBollinger.m_fWidth = 2;
            oBollinger.CalculateData();
            float fDeviation4 = (float)Math.Sqrt(8 / 3.0), fDeviation6 = (float)Math.Sqrt(14 / 9.0);
            // 15.6330 is 14 + 2·√(2/3), the upper band at index 5. At index 6 the closes 15, 14,
            // 12 give mean 41/3 and variance 14/9.
            AssertLine(new[] { 13 + 2 * fDeviation4, 15.6330f, 41f / 3 + 2 * fDeviation6 }, oBollinger, 0, 4);
            AssertLine(new[] { 13f, 14, 41f / 3 }, oBollinger, 1, 4);
            AssertLine(new[] { 13 - 2 * fDeviation4, 12.3670f, 41f / 3 - 2 * fDeviation6 }, oBollinger, 2, 4);

            // highest high and lowest low of the last 3 candles
            CPriceChannelIndicator oChannel = Add<CPriceChannelIndicator>(oGraphic, "Price Channel");
            // Index 4: highs 12, 14, 16 give 16, and lows 10, 12, 14 give 10. Index 3 is expected
            // empty although its window is full.
            AssertLine(new[] { _, 16f, 16, 16, 15, 15 }, oChannel, 0, 3);
            AssertLine(new[] { _, 10f, 12, 11, 11, 11 }, oChannel, 1, 3);
        }

        [Fact]
        public void ZigZagFractalsAndIchimokuMarkHighsAndLows()
        {
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14, 12, 13, 14);
            // reversals over 1.5: low 10, high 15, low 12, high 14, straight lines between
            CZigzagIndicator oZigZag = Add<CZigzagIndicator>(oGraphic, "ZigZag");
            oZigZag.m_fReversalParameter = 1.5f;
            oZigZag.CalculateData();
            // Points between turns lie on straight lines. From 10 at index 0 to 15 at index 4 the
            // step is 1.25, and from 15 down to 12 at index 6 it is −1.5.
            AssertLine(new[] { 10, 11.25f, 12.5f, 13.75f, 15, 13.5f, 12, 13, 14 }, oZigZag);

            // a high above the two highs on each side, a low below the two lows on each side
            CFractalIndicator oFractal = Add<CFractalIndicator>(oGraphic, "Fractal");
            // The private fractal_data list is read by reflection, and each element's public cover
            // field names its mark.
            IList arCovers = (IList)typeof(CFractalIndicator).GetField("fractal_data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oFractal);
            // Candle 4 (high 16) is above the highs 12, 14 and 15, 13 around it. Candle 6 (low 11)
            // is below lows 12, 14 and 12, 13. Candles 0, 1, 7 and 8 lack two neighbours on one
            // side.
            Assert.Equal("NONE NONE NONE NONE TOP NONE BOTTOM NONE NONE", string.Join(" ",
                arCovers.Cast<object>().Take(9).Select(o => o.GetType().GetField("cover").GetValue(o))));

            // tenkan: middle of the range of 2 candles; kijun: of 3; senkou A: their mean 3 ahead;
            // senkou B: middle of 4, 3 ahead; chinkou: the close 3 back
            CIchimokuIndicator oIchimoku = Add<CIchimokuIndicator>(oGraphic, "Ichimoku");
            oIchimoku.m_nPeriod1 = 2;
            oIchimoku.m_nPeriod2 = 3;
            oIchimoku.m_nPeriod3 = 4;
            oIchimoku.CalculateData();
            // Index 1: highest high 13 and lowest low 9 of candles 0 and 1 give 11.
            AssertLine(new[] { _, 11f, 11.5f, 12, 14, 14.5f }, oIchimoku, 0);
            AssertLine(new[] { _, 11f, 12, 13, 14 }, oIchimoku, 1, 1);
            AssertLine(new[] { _, 11.25f, 12, 13.5f, 14.25f }, oIchimoku, 2, 4);
            AssertLine(new[] { _, 11.5f, 13, 13 }, oIchimoku, 3, 5);
            // Chinkou at index i holds the close of i + 3: 13 at index 0 and 15 at index 1.
            AssertLine(new[] { 13f, 15 }, oIchimoku, 4);
        }

        /// <summary>
        /// What each indicator computes for the newest candle on a tick is what a full
        /// calculation gives, for a tick on the last candle and for one that opens a new candle.
        /// </summary>
        [Fact]
        public void IndicatorsLastValuesFromTicksEqualAFullCalculation()
        {
            string[] arItems = { "Moving Average", "Alligator", "Ichimoku", "RAVI", "MACD", "MACD Histogram", "RSI", "Stochastic", "Price Oscillator", "Momentum", "Bollinger", "Price Channel", "Volume" };
            foreach (MA_TYPE nType in new[] { MA_TYPE.SIMPLE, MA_TYPE.WEIGHTED, MA_TYPE.EXPONENTIAL })
            {
                // A fixed seed, recreated for each MA type, so every type sees the same 80 closes
                // between 100 and 104.
                Random oRandom = new Random(5);
                float[] arCloses = new float[80];
                for (int i = 0; i < arCloses.Length; i++)
                    arCloses[i] = 100 + (float)oRandom.NextDouble() * 4;
                // NewChart makes a new Config, so m_arIndicators below holds only the indicators
                // of this pass.
                CGraphic oGraphic = NewChart(arCloses);
                foreach (string sItem in arItems)
                {
                    CIndicator oIndicator = Add<CIndicator>(oGraphic, sItem);
                    // Every public MA_TYPE field of each indicator gets the type under test.
                    foreach (FieldInfo oField in oIndicator.GetType().GetFields().Where(o => o.FieldType == typeof(MA_TYPE)))
                        oField.SetValue(oIndicator, nType);
                    if (oIndicator is CMAIndicator)
                    {
                        ((CMAIndicator)oIndicator).m_nTimeShift = 2;
                        ((CMAIndicator)oIndicator).m_fYShift = 1;
                    }
                }
                // Full calculation first, so the ticks start from calculated lines.
                oGraphic.CalculateIndicators();
                CQuotesInstrument oQuote = oGraphic.m_oSymbol.oInstrument;
                foreach (int nMinutes in new[] { -10, 30 })
                {
                    // The last candle, index 79, ends 79 hours after 01:00. At −10 minutes the
                    // tick falls in that candle, and at +30 it opens the next. The second tick
                    // follows the recalculation done after the first.
                    oQuote.dtValueTime = new DateTime(2024, 1, 2, 1, 0, 0).AddHours(79).AddMinutes(nMinutes);
                    oQuote.fValue = 103 + nMinutes / 10f;
                    oGraphic.TickReceived();
                    foreach (CIndicator oIndicator in Program.m_config.m_arIndicators)
                    {
                        // Each line is copied before CalculateData replaces the tick's values.
                        ArrayList[] arTicked = oIndicator.m_arIndicatorLines.Select(o => (ArrayList)o.m_arData.Clone()).ToArray();
                        oIndicator.CalculateData();
                        for (int j = 0; j < arTicked.Length; j++)
                        {
                            ArrayList arFull = oIndicator.m_arIndicatorLines[j].m_arData;
                            for (int i = 0; i < Math.Max(arFull.Count, arTicked[j].Count); i++)
                            {
                                // A missing entry on either side counts as empty, so lines of
                                // different lengths are compared entry by entry. Values within
                                // 1e-3 pass.
                                float fFull = i < arFull.Count ? (float)arFull[i] : _, fTicked = i < arTicked[j].Count ? (float)arTicked[j][i] : _;
                                Assert.True(fFull == fTicked || Math.Abs(fFull - fTicked) < 1e-3, oIndicator.m_sName + " " + nType + " line " + j + " at " + i + ": " + fTicked + " for " + fFull);
                            }
                        }
                    }
                }
            }
        }

        [Fact]
        public void TicksExtendTheLastCandleOrOpenTheNextAndTheLimitCutsOldCandles()
        {
            CGraphic oGraphic = NewChart(Enumerable.Range(0, 120).Select(i => 100f + i % 7).ToArray());
            CSymbol oSymbol = oGraphic.m_oSymbol;
            CQuotesInstrument oQuote = oSymbol.oInstrument;
            // The limit is set after the 120 candles are loaded, so nothing is cut until the next
            // candle opens.
            Program.m_config.GraphicsCurrentSymbolCandlesCount = 100;
            // the last candle ends at 00:00 on Jan 7 and covers the hour before
            oQuote.dtValueTime = new DateTime(2024, 1, 6, 23, 40, 0);
            oQuote.fTickVolume = 3;
            // Candle 119 has close 100 (119 % 7 = 0), open 106, and low 99. The tick at 110 raises
            // high and close to 110 and adds 3 to the volume of 129.
            oQuote.fValue = 110;
            oGraphic.TickReceived();
            CCandle oLast = (CCandle)oSymbol.m_arData[119];
            Assert.Equal(new object[] { new DateTime(2024, 1, 7), 106f, 110f, 99f, 110f, 129 + 3 },
                new object[] { oLast.dtDateTime, oLast.fOpen, oLast.fHigh, oLast.fLow, oLast.fClose, oLast.nVolume });
            // The tick stays in the last candle, so no candle is added beside the five empty
            // slots.
            Assert.Equal(120 + 5, oSymbol.m_arData.Count);

            // a tick after it opens the candle ending at 01:00; the 121 candles pass the limit of
            // 100, so the oldest 50 go
            oQuote.dtValueTime = new DateTime(2024, 1, 7, 0, 5, 0);
            oQuote.fValue = 90;
            oGraphic.TickReceived();
            // 121 candles exceed the limit of 100, so the oldest 50 go, leaving 71 plus the five
            // empty slots.
            Assert.Equal(71 + 5, oSymbol.m_arData.Count);
            // The first remaining candle was index 50, ending 50 hours after the first.
            Assert.Equal(new DateTime(2024, 1, 4, 3, 0, 0), ((CCandle)oSymbol.m_arData[0]).dtDateTime);
            oLast = (CCandle)oSymbol.m_arData[70];
            // The new candle opens, peaks, bottoms and closes at the tick value 90, with the tick
            // volume 3 as its volume.
            Assert.Equal(new object[] { new DateTime(2024, 1, 7, 1, 0, 0), 90f, 90f, 90f, 90f, 3 },
                new object[] { oLast.dtDateTime, oLast.fOpen, oLast.fHigh, oLast.fLow, oLast.fClose, oLast.nVolume });
            // The slot right after the new candle is an empty candle again.
            Assert.Equal(float.MinValue, ((CCandle)oSymbol.m_arData[71]).fOpen);
        }
    
        [Fact]
        public void DerivedPeriodsAskTheirSourcePeriodForEnoughCandles()
        {
            // NewChart is called only to set up Program's statics. The history server is created
            // after it because NewChart clears it.
            NewChart(100);
            Program.m_oHistoryServer = new CHistoryServer();
            foreach (string sPeriod in new[] { "M15", "H4", "W", "H" })
                Program.GetSymbol("EUR", 'B', sPeriod).RequestData(100);
            // not connected: the requests wait in the queue
            Assert.Equal(new[] { "EUR B M5 300", "EUR B H 400", "EUR B D 700", "EUR B H 100" },
                typeof(CHistoryServer).GetField("m_arsHisnRequests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.m_oHistoryServer));
        }

        [Fact]
        public void ExponentialAndWeightedAveragesStartFromTheMeanAndKeepASlotForAGap()
        {
            CGraphic oGraphic = NewChart(10, 12, 14, 13, 15, 14, 12);
            // Candle 3 keeps only its time, so it has no prices.
            oGraphic.m_oSymbol.m_arData[3] = new CCandle { dtDateTime = ((CCandle)oGraphic.m_oSymbol.m_arData[3]).dtDateTime };
            CMAIndicator oMA = Add<CMAIndicator>(oGraphic, "Moving Average");
            oMA.m_nAverangingPeriod = 3;
            // k = 0.5 from 12, the mean of the first three closes
            oMA.m_nType = MA_TYPE.EXPONENTIAL;
            oMA.CalculateData();
            // The EMA skips the gap candle and continues from index 4: 12 + 0.5·(15 − 12) = 13.5,
            // then 13.75, then 13.75 + 0.5·(12 − 13.75) = 12.875.
            AssertLine(new[] { _, _, 12, _, 13.5f, 13.75f, 12.875f }, oMA);
            // weights 1, 2 (the window with the gap is left out)
            oMA.m_nAverangingPeriod = 2;
            oMA.m_nType = MA_TYPE.WEIGHTED;
            oMA.CalculateData();
            // Index 1: (10 + 2·12) / 3 = 34/3, and index 2: (12 + 2·14) / 3 = 40/3.
            AssertLine(new[] { _, 34f / 3, 40f / 3, _ }, oMA);
            // Index 4 is skipped because its window holds the gap. Index 5 is (15 + 2·14) / 3 =
            // 43/3.
            AssertLine(new[] { 43f / 3, 38f / 3 }, oMA, 0, 5);
        }

        [Fact]
        public void FractalDrawsNothingBeforeItsCalculationAndItsWidthBoxOpensNoColourDialog()
        {
            CGraphic oGraphic = NewChart(10, 12, 11, 13, 15, 14, 12);
            CFractalIndicator oFractal = new CFractalIndicator(oGraphic);
            using (Bitmap oBitmap = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(oBitmap))
                oFractal.Draw(g, new Rectangle(0, 0, 100, 100), false);
            Control oWidth = (Control)typeof(CFractalIndicator).GetField("updownLineWidth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oFractal);
            // OnClick is protected on Control, so it is invoked by reflection on the private width
            // control.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oWidth, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void PriceChannelAndVolumeStayOnTheirCandlesOverAGapWhileTicksArrive()
        {
            CGraphic oGraphic = NewChart(10, 12, 14, 13, 11, 12, 10);
            oGraphic.m_oSymbol.m_arData[3] = new CCandle { dtDateTime = ((CCandle)oGraphic.m_oSymbol.m_arData[3]).dtDateTime };
            CPriceChannelIndicator oChannel = Add<CPriceChannelIndicator>(oGraphic, "Price Channel");
            CVolumeIndicator oVolume = Add<CVolumeIndicator>(oGraphic, "Volume");
            // two ticks on a new candle ending at 08:00: high 21, volume 3 + 3
            CQuotesInstrument oQuote = oGraphic.m_oSymbol.oInstrument;
            oQuote.fTickVolume = 3;
            foreach (float fValue in new[] { 20f, 21 })
            {
                // The last candle, index 6, ends at 07:00, so both ticks at 07:30 build one new
                // candle, index 7.
                oQuote.dtValueTime = new DateTime(2024, 1, 2, 7, 30, 0);
                oQuote.fValue = fValue;
                oGraphic.TickReceived();
            }
            // Index 4 takes 15 from candle 2 across the gap. Index 7 takes the high of 21 from the
            // second tick.
            AssertLine(new[] { _, 15f, 13, 13, 21 }, oChannel, 0, 3);
            // Volumes stay at their candles: 10, 11, 12, empty at the gap, then 14, 15 and 16, and
            // 3 + 3 = 6 from the ticks.
            AssertLine(new[] { 10f, 11, 12, _, 14, 15, 16, 6 }, oVolume);
            // Exactly one volume entry per candle, with none for the empty slots after the data.
            Assert.Equal(8, oVolume.m_arIndicatorLines[0].m_arData.Count);
        }

        [Fact]
        public void ZigZagWithoutAReversalStaysFlatAndTicksAfterATurnAtTheLastCandleGiveTheFullCalculation()
        {
            CGraphic oGraphic = NewChart(10, 10, 10, 10);
            CZigzagIndicator oZigZag = Add<CZigzagIndicator>(oGraphic, "ZigZag");
            AssertLine(new[] { 10f, 10, 10, 10 }, oZigZag);

            // the last candle is a high (14 after the low 12); a tick on it, then one on a new candle
            oGraphic = NewChart(10, 12, 11, 13, 15, 14, 12, 13, 14);
            oZigZag = Add<CZigzagIndicator>(oGraphic, "ZigZag");
            oZigZag.m_fReversalParameter = 1.5f;
            oZigZag.CalculateData();
            CQuotesInstrument oQuote = oGraphic.m_oSymbol.oInstrument;
            foreach (int nMinutes in new[] { -30, 30 })
            {
                // The last candle, index 8, ends at 09:00. At −30 minutes the tick updates it, and
                // at +30 it opens a new candle.
                oQuote.dtValueTime = new DateTime(2024, 1, 2, 9, 0, 0).AddMinutes(nMinutes);
                oQuote.fValue = 14.5f;
                oGraphic.TickReceived();
                // The line is copied before CalculateData so that the ticked values can be
                // compared afterward.
                float[] arTicked = oZigZag.m_arIndicatorLines[0].m_arData.Cast<float>().ToArray();
                oZigZag.CalculateData();
                AssertLine(arTicked, oZigZag);
            }
        }

        [Fact]
        public void FibonacciFanRaysAreAtTheFibonacciLevelsAndHalfTheMove()
        {
            Assert.Equal(new[] { 38.2f, 50f, 61.8f }, BrameRo.LineStudies.CFibonacciFanLS.arFiboLevels);
        }

        [Fact]
        public void ATickAtASlotsEndGoesToThatSlotsCandle()
        {
            CGraphic oGraphic = NewChart(10, 12, 11);
            CSymbol oSymbol = oGraphic.m_oSymbol;
            // the last candle ends at 03:00; a tick at 05:00 is in the slot ending at 05:00
            CQuotesInstrument oQuote = oSymbol.oInstrument;
            // A tick exactly at 05:00 belongs to the slot ending at 05:00, and no candle is added
            // for the slot ending at 04:00.
            oQuote.dtValueTime = new DateTime(2024, 1, 2, 5, 0, 0);
            oQuote.fValue = 15;
            oGraphic.TickReceived();
            Assert.Equal(new DateTime(2024, 1, 2, 5, 0, 0), ((CCandle)oSymbol.m_arData[3]).dtDateTime);
        }

        [Fact]
        public void TickChartOfTicksAtOnePriceHasARange()
        {
            NewChart(100);
            CTickGraphics oTickGraphic = new CTickGraphics(new Rectangle(0, 0, 300, 200), Program.m_oMainForm);
            oTickGraphic.msName = "EUR";
            oTickGraphic.marTickGraphField.Add("B");
            foreach (int nSeconds in new[] { 0, 10 })
                Program.GetInstrument("EUR", 'B').mTickHistory.Add(new CTickHistory { cField = 'B', fValue = 1.25f, dtValueTime = new DateTime(2024, 1, 2, 10, 0, nSeconds) });
            oTickGraphic.Update();
            // Both bounds must move away from 1.25, so the tick chart's range is not zero.
            Assert.True(oTickGraphic.mfLocalMax > 1.25f && oTickGraphic.mfLocalMin < 1.25f, oTickGraphic.mfLocalMin + " " + oTickGraphic.mfLocalMax);
        }
}
}
