using BrameRo.Servers;
using Xunit;

namespace BrameRo.Tests
{
    public class TradingRulesTests
    {
        private static CDataServer NewDataServer(params CInstrument[] arInstruments)
        {
            CDataServer oDataServer = new CDataServer(new CAccount());
            oDataServer.m_arInstruments.AddRange(arInstruments);
            Program.m_oDataServer = oDataServer;
            Program.m_oQuotesServer = new CQuotesServer();
            Program.m_arQuotesInstruments.Clear();
            return oDataServer;
        }

        [Fact]
        public void ProfitIsConvertedByDepositQuoteOwnQuoteOrCrossRate()
        {
            NewDataServer(new CInstrument { sName = "EURUSD", nID = 1, nReverse = 1, nPrecisionDigits = 4, sXQuote = "" },
                          new CInstrument { sName = "USDCHF", nID = 2, nReverse = 0, nPrecisionDigits = 4, sXQuote = "" },
                          new CInstrument { sName = "EURCHF", nID = 3, nReverse = 0, nPrecisionDigits = 4, sXQuote = "USDCHF" });
            Program.GetInstrument("EURUSD", 'B').fValue = 1.2050f;
            Program.GetInstrument("USDCHF", 'B').fValue = 1.2500f;
            Program.GetInstrument("USDCHF", 'A').fValue = 1.2000f;
            Program.GetInstrument("EURCHF", 'A').fValue = 1.5000f;

            // long 0.1 lot EURUSD from 1.2000 (reverse flag: quoted in the deposit currency): 50 points
            CPosition oDirect = new CPosition { nInstrumentID = 1, fLot = 0.1f, fRate = 12000 };
            Assert.Equal(50, oDirect.GetPipsProfit());
            Assert.Equal(500f, oDirect.GetProfit(), 1);
            // long 0.1 lot USDCHF from 1.2000: divided by its own quote
            CPosition oOwnQuote = new CPosition { nInstrumentID = 2, fLot = 0.1f, fRate = 12000 };
            Assert.Equal(5000f / 1.25f, oOwnQuote.GetProfit(), 1);
            // short 0.1 lot EURCHF from 1.5100 (quote side Ask): converted by the USDCHF Ask
            CPosition oCross = new CPosition { nInstrumentID = 3, fLot = -0.1f, fRate = 15100 };
            Assert.Equal(100, oCross.GetPipsProfit());
            Assert.Equal(1000f / 1.2f, oCross.GetProfit(), 1);
            // no quote yet: no profit
            Program.m_arQuotesInstruments.Clear();
            Assert.Equal(0f, oDirect.GetProfit());
        }

        [Fact]
        public void LotIsValidOnlyWithinTheAccountLimits()
        {
            CDataServer oDataServer = NewDataServer();
            Assert.True(oDataServer.IsLotValid(1000));
            oDataServer.m_fMinLot = 0.1f;
            oDataServer.m_fMaxLot = 5f;
            Assert.True(oDataServer.IsLotValid(0.1f));
            Assert.True(oDataServer.IsLotValid(-5f));
            Assert.False(oDataServer.IsLotValid(0.09f));
            Assert.False(oDataServer.IsLotValid(5.01f));
        }

        [Fact]
        public void VersionsCompareFieldByFieldFromMajorToBuild()
        {
            Assert.True(new CVersion("1.2.0.0(1)") > new CVersion("1.1.9.9(99)"));
            Assert.True(new CVersion("1.0.0.0(2)") > new CVersion("1.0.0.0(1)"));
            Assert.False(new CVersion("1.0.0.0(1)") > new CVersion("1.0.0.0(1)"));
            Assert.True(new CVersion("1.0.0.1(0)") < new CVersion("1.0.1.0(0)"));
        }
    }
}
