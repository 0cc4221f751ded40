/*
 * Folds incoming ticks into a symbol's OHLC candle list: each valid tick either extends the last
 * candle or, once it falls more than one period past that candle, opens a new candle whose time is
 * stepped forward from the previous candle's time. Ticks are dropped while the symbol has no
 * candle yet.
 */
using System;

namespace BrameRo
{
    static class CTickToCandleConverter
    {
        //++
        static CCandle GetLastCandle()
        {
			return (CCandle)(Program.m_oMainForm.m_oGraphic.m_oSymbol.m_arData[Program.m_oMainForm.m_oGraphic.m_oSymbol.m_arData.Count - 1]);
        }
        //++
        static DateTime GetCorrectCandleTime(DateTime dtValueTime, int nPeriodMinutes, DateTime dtLastCandleCorrectTime)
        {
            // Steps forward from the last candle's time by the main form's chart-symbol period
            // until reaching or passing the tick time, always at least one step; e.g. last 10:00,
            // 5-minute period, tick 10:12 steps to 10:05, 10:10, then returns 10:15.
            DateTime dtCorrectTime = dtLastCandleCorrectTime;
            bool bIsSearching = true;
            while (bIsSearching)
            {
                dtCorrectTime += Program.m_oMainForm.m_oGraphic.m_oSymbol.PeriodInTimeSpan(dtValueTime);

                if ((dtCorrectTime - dtValueTime) >= TimeSpan.FromSeconds(0))
                    bIsSearching = false;
            }

            return dtCorrectTime;
        }
        //++
        public static void OnTickReceive(CSymbol oSymbol)
        {
            CQuotesInstrument oQuotesInstrument = oSymbol.oInstrument;
            if (!oQuotesInstrument.bValidValue)
                return;

            CCandle oCandle = null;
            // With an empty list the tick is ignored, because a new candle's time can only be
            // derived from a previous one.
            if (oSymbol.m_arData.Count > 0)
            {
                oCandle = (CCandle)(oSymbol.m_arData[oSymbol.m_arData.Count - 1]);
                TimeSpan oTS;
                if (!oSymbol.IntoDay)
                    oTS = oSymbol.PeriodInTimeSpan(oQuotesInstrument.dtValueTime);
                else
                    oTS = TimeSpan.FromMinutes(0);
                // Only a gap strictly greater than the span opens a new candle; when IntoDay is
                // set the span is zero, so any tick later than the candle time does.
                if ((oQuotesInstrument.dtValueTime - oCandle.dtDateTime) > oTS) oCandle = null;
                if (oCandle == null)
                {
                    oCandle = new CCandle();
                    // Read before the Add below, so this is still the previous candle.
                    oCandle.dtDateTime = GetCorrectCandleTime(oQuotesInstrument.dtValueTime, oSymbol.nPeriodMinutes, ((CCandle)(oSymbol.m_arData[oSymbol.m_arData.Count - 1])).dtDateTime);
                    oCandle.fOpen = oQuotesInstrument.fValue;
                    oCandle.fHigh = oQuotesInstrument.fValue;
                    oCandle.fLow = oQuotesInstrument.fValue;
                    oCandle.fClose = oQuotesInstrument.fValue;
                    oSymbol.m_arData.Add(oCandle);

					// Tick volume is truncated to int, here and when accumulating below.
					oCandle.nVolume = (int)(oQuotesInstrument.fTickVolume);
                    // check the limit for feeds
                    oSymbol.CheckTheLimit();
                }
                else
                {
                    oCandle.fClose = oQuotesInstrument.fValue;
                    if (oQuotesInstrument.fValue > oCandle.fHigh)
                        oCandle.fHigh = oQuotesInstrument.fValue;
                    if (oQuotesInstrument.fValue < oCandle.fLow)
                        oCandle.fLow = oQuotesInstrument.fValue;
					oCandle.nVolume += (int)(oQuotesInstrument.fTickVolume);
                }
            }
        }
        //++
    }
}
