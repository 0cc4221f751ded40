using System.Linq;
using Xunit;

namespace BrameRo.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginBringsTheAccountInstrumentsAndMovingQuotes()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1001", "demo");
                StandInSession.Close(o => o is MessageForm);
                oSession.WaitForMainForm();

                CAccount oAccount = Program.m_oClient.oAccount;
                Assert.Equal(10000f, oAccount.fDeposit);
                Assert.Equal(new[] { "EUR", "GBP", "CHF", "JPY", "EURCHF" }, Program.m_oDataServer.m_arInstruments.Select(o => o.sName));
                Assert.Equal(new[] { "EUR 0.1", "JPY -0.2" }, oAccount.m_arPositions.Select(o => o.oInstrument.sName + " " + o.fLot));
                Assert.Equal(new[] { "GBP 0.1", "CHF -0.1" }, oAccount.m_arOrders.Select(o => o.oInstrument.sName + " " + o.fLot));
                CQuotesInstrument oQuote = Program.GetInstrument("EUR", 'B');
                float fValue = StandInSession.WaitFor(() => oQuote.bValidValue ? oQuote.fValue : 0);
                StandInSession.WaitFor(() => oQuote.fValue != fValue);
            }
        }

        [Fact]
        public void WrongPasswordShowsTheReasonAndEndsTheProgram()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1001", "wrong");
                Assert.Contains(StandInSession.CloseMessageBox(), Program.m_oLocalization.arsLoginRejectReasons);
                oSession.WaitForEnd();
                Assert.True(Program.m_bExit);
                Assert.Null(Program.m_oForm1);
            }
        }

        [Fact]
        public void SecondLoginOfTheAccountClosesTheFirst()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1001", "demo");
                StandInSession.Close(o => o is MessageForm);
                oSession.WaitForMainForm();

                CDealerServer oSecond = new CDealerServer(new CAccount { sLogin = "1001", sPassword = "demo" });
                oSecond.Start();
                Assert.Equal(Program.m_oLocalization.sNeedCloseAnotherLogon, StandInSession.CloseMessageBox());
                oSession.WaitForEnd();
                Assert.True(Program.m_bExit);
                oSecond.Stop();
            }
        }
    }
}
