/*
 * Drives full sign-ins through StandInSession: a good password, a wrong one, and a second program
 * taking over the same account. Each test starts the program and enters the account and password.
 * It then reads the static state that Program keeps, such as the client's account, the data
 * server's instruments and the quotes, or waits for the end and checks m_bExit.
 */
using System.Linq;
using System.Windows.Forms;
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
                // The message shown after login is closed before the main window is awaited.
                StandInSession.Close(o => o is MessageForm);
                oSession.WaitForMainForm();

                CAccount oAccount = Program.m_oClient.oAccount;
                Assert.Equal(10000f, oAccount.fDeposit);
                // Instruments are compared in the order the data server holds them.
                Assert.Equal(new[] { "EUR", "GBP", "CHF", "JPY", "EURCHF" }, Program.m_oDataServer.m_arInstruments.Select(o => o.sName));
                // Lots keep their sign, so JPY's -0.2 here and CHF's -0.1 below check that
                // negative lots come through.
                Assert.Equal(new[] { "EUR 0.1", "JPY -0.2" }, oAccount.m_arPositions.Select(o => o.oInstrument.sName + " " + o.fLot));
                Assert.Equal(new[] { "GBP 0.1", "CHF -0.1" }, oAccount.m_arOrders.Select(o => o.oInstrument.sName + " " + o.fLot));
                CQuotesInstrument oQuote = Program.GetInstrument("EUR", 'B');
                // The lambda yields 0 until the quote is valid, so the first real value is
                // captured. The next wait needs a different value, which shows quotes keep
                // arriving after login.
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
                // The shown text must be one of the localized reject reasons; which reason is not
                // pinned.
                Assert.Contains(StandInSession.CloseMessageBox(), Program.m_oLocalization.arsLoginRejectReasons);
                oSession.WaitForEnd();
                Assert.True(Program.m_bExit);
                // A rejected login never creates the main window.
                Assert.Null(Program.m_oMainForm);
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
                // the main window's loop runs
                StandInSession.Do(oSession.WaitForMainForm(), () => { });

                // a second program: both servers tell the first, which ends after the answer to
                // the message shown last while the other one still holds the main window disabled
                CAccount oAccount = new CAccount { sLogin = "1001", sPassword = "demo" };
                // Same account and password as the first program, so its data and dealer servers
                // log in as a second session of the account.
                CServer[] arSecond = { new CDataServer(oAccount), new CDealerServer(oAccount) };
                foreach (CServer oSecond in arSecond)
                {
                    // the other program's servers log in; what they receive is not read
                    StandInSession.Call(oSecond, "Connect");
                    StandInSession.Call(oSecond, "UserLogin");
                }
                // Message boxes are matched by type name. The first one found is remembered so the
                // second wait can require a different box.
                System.Predicate<Form> oBox = o => o.GetType().Name == "MessageBoxForm";
                Form oFirst = StandInSession.WaitFor(() => StandInSession.Find(oBox));
                StandInSession.WaitFor(() => StandInSession.Find(o => oBox(o) && o != oFirst));
                // Only the enabled box is answered, because the other one holds the main window
                // disabled. Its private msgbox_text must carry the text asking to close the other
                // logon.
                Form oLast = StandInSession.Close(o => oBox(o) && o.Enabled, DialogResult.OK);
                Assert.Equal(Program.m_oLocalization.sNeedCloseAnotherLogon, StandInSession.Get<string>(oLast, "msgbox_text"));
                oSession.WaitForEnd();
                Assert.True(Program.m_bExit);
                // The second program's servers are stopped so their connections do not outlive the
                // test.
                foreach (CServer oSecond in arSecond)
                    oSecond.Stop();
            }
        }
    }
}
