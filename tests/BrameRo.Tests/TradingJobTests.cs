/*
 * Drives the client window by window through the StandInSession helpers imported statically. Each
 * result is checked twice: in what the lists, labels and message boxes show, and in the client's
 * account model, read through Lot, Orders and Icons. Each test opens its own session in a using
 * block. The login chooses the account: 1001 holds EUR 0.1 and JPY -0.2 with two orders, 1002
 * carries restrictions, 1003 must change its password, 1004 is blocked and 1005 is outside working
 * time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using static BrameRo.Tests.StandInSession;

namespace BrameRo.Tests
{
    /// <summary>
    /// The trading jobs of the main window and its dialogs, each from its menu, button or list row
    /// to its result, against the stand-ins.
    /// </summary>
    public class TradingJobTests
    {
        /// <summary>
        /// Numbers are parsed and formatted with a dot as the decimal separator, as the lists show
        /// them, whatever the culture of the machine running the tests.
        /// </summary>
        private static readonly CultureInfo m_oCulture = new CultureInfo("en-US");

        /// <summary>
        /// Searches a ToArray copy of the positions and returns 0 when the instrument has no
        /// position. A closed position therefore reads as lot 0, which is what the test at 184
        /// waits for.
        /// </summary>
        private static float Lot(string sInstrument)
        {
            CPosition oPosition = Program.m_oClient.oAccount.m_arPositions.ToArray().FirstOrDefault(o => o.oInstrument.sName == sInstrument);
            return oPosition == null ? 0 : oPosition.fLot;
        }

        /// <summary>
        /// The indexes are collected inside the Do callback and handed out through the captured
        /// variable; it stays null if the callback never ran.
        /// </summary>
        private static int[] Icons(MainForm oMain)
        {
            int[] arIcons = null;
            Do(oMain, () => arIcons = Get<ListView>(oMain, "ordersListView").Items.Cast<ListViewItem>().Select(o => o.ImageIndex).ToArray());
            return arIcons;
        }

        /// <summary>
        /// Returns a copy, so a test can index and search it while the client keeps changing its
        /// own list.
        /// </summary>
        private static COrder[] Orders()
        {
            return Program.m_oClient.oAccount.m_arOrders.ToArray();
        }

        [Fact]
        public void TheAccountShowsDepositGroupPositionsWithProfitAndOrdersWithTheirIcons()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                // Account 1001 is virtual, with a deposit of 10000.
                Assert.Equal("10000", Get<Label>(oMain, "label1").Text);
                Assert.Equal("VIRTUAL", Get<Label>(oMain, "label4").Text);
                // The profit column shows "n/a" until quotes arrive, so the test waits until both
                // positions have a number there.
                WaitFor(() => Rows(oMain, "positionsListView").Count(o => o[3] != "n/a") == 2);
                string[] arEUR = Row(oMain, "positionsListView", 0);
                Assert.Equal(new[] { "EUR", "0.100", "1.0950" }, new[] { arEUR[1], arEUR[2], arEUR[6] });
                // Profit equals (current price − 1.095) × 100000 to four decimals; for example, a
                // price of 1.0970 must show a profit of 200.
                Assert.Equal(float.Parse(arEUR[5], m_oCulture) - 1.095f, float.Parse(arEUR[3], m_oCulture) / 100000, 4);
                // The virtual account has 7 columns; compare the REAL and BUKA accounts below,
                // which have an eighth column at index 7.
                Assert.Equal(7, Get<ListView>(oMain, "positionsListView").Columns.Count);
                WaitFor(() => Rows(oMain, "ordersListView").Length == 2);
                // The first column is empty text because that column shows the icon instead.
                Assert.Equal(new[] { "", "GBP", "1.2500", "0.100", Program.m_oLocalization.sActive, "Limit" }, Row(oMain, "ordersListView", 0).Take(6));
                // Expects icon 6 for the first order and icon 7 for the second.
                Assert.Equal(new[] { 6, 7 }, Get<ListView>(oMain, "ordersListView").Items.Cast<ListViewItem>().Select(o => o.ImageIndex));
            }
        }

        [Theory]
        [InlineData(ACCOUNT_TYPE.REAL, "2001", "EUR", -5.2f)]
        [InlineData(ACCOUNT_TYPE.BUKA, "3001", "GBP", -1.75f)]
        [InlineData(ACCOUNT_TYPE.CHGK, "4001", "CHF", 0f)]
        public void EachAccountTypeLogsInToItsServersAndRealAndBukaShowTheFullProfit(ACCOUNT_TYPE nType, string sLogin, string sInstrument, float fSwaps)
        {
            // The session is configured with the account type before it starts, and the login
            // below uses the password "real".
            using (StandInSession oSession = new StandInSession(o => o.AccountType = nType))
            {
                MainForm oMain = Open(oSession, sLogin, "real");
                // The account-type label shows the enum name, such as "REAL".
                Assert.Equal(nType.ToString(), Get<Label>(oMain, "label4").Text);
                WaitFor(() => Rows(oMain, "positionsListView").Any(o => o[3] != "n/a"));
                string[] arRow = Row(oMain, "positionsListView", 0);
                Assert.Equal(sInstrument, arRow[1]);
                // A CHGK row has only 7 columns, so it has no full-profit column.
                if (nType == ACCOUNT_TYPE.CHGK)
                    Assert.Equal(7, arRow.Length);
                else
                    Assert.Equal(float.Parse(arRow[3], m_oCulture) + fSwaps, float.Parse(arRow[7], m_oCulture), 2);
            }
        }

        [Fact]
        public void NewPositionBuysAtTheQuotedPriceAndCancelWithdrawsTheRequest()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                Press(oMain, "NewPositionToolBarButton");
                NewPositionForm oForm = WaitFor(() => Find<NewPositionForm>());
                // the lot box keeps the focus while its text is no number
                Fill(oForm, "comboBox1", "EUR", "comboBox2", "0,2");
                // True means the handler cancelled validation, so the lot box keeps the focus.
                Assert.True(Validating(oForm, "comboBox2"));
                Fill(oForm, "comboBox2", "0.200");
                Assert.False(Validating(oForm, "comboBox2"));
                // The price request is what enables the deal buttons once the dealer's quote
                // arrives, which is why the test waits for Buy to become enabled.
                Click(oForm, "oRequestButton");
                WaitFor(() => Get<Button>(oForm, "oBuyButton").Enabled);
                CInstrument oEUR = Program.m_oDataServer.GetInstrument("EUR");
                // The Buy button shows the ask price that was dealt, to four digits, such as "Buy:
                // 1.0962" in the current language.
                Assert.Equal(Program.m_oLocalization.sBuy + ": " + oEUR.fAsk.ToString("F4", m_oCulture), Get<Button>(oForm, "oBuyButton").Text);
                Click(oForm, "oBuyButton");
                Assert.Equal(string.Format(Program.m_oLocalization.sYouBought, 0.2f, "EUR", oEUR.fAsk), CloseMessageBox());
                // The existing 0.1 plus the 0.2 just bought makes 0.3; the comparison allows for
                // float rounding.
                WaitFor(() => Math.Abs(Lot("EUR") - 0.3f) < 1e-4);

                // from the quotes list: a request cancelled before the dealer's price
                Do(oMain, () => Get<TabControl>(oMain, "tabControl").SelectedTab = Get<TabPage>(oMain, "QuotesPage"));
                // The ticks list fills only once quotes come in, so row 0 exists only after this
                // wait.
                WaitFor(() => Get<ListView>(oMain, "ticksListView").Items.Count > 0);
                Select(oMain, "ticksListView", 0);
                // Item 0 of the quotes menu opens a deal form prefilled with the instrument from
                // column 1 of the selected row.
                Choose(oMain, "mQuotesContextMenu", 0);
                oForm = WaitFor(() => Find<NewPositionForm>());
                Assert.Equal(Row(oMain, "ticksListView", 0)[1], Get<ComboBox>(oForm, "comboBox1").Text);
                // Request and Cancel are pressed in the same callback, so the cancel goes out
                // before any price can come back.
                Do(oForm, () =>
                {
                    Get<Button>(oForm, "oRequestButton").PerformClick();
                    Get<Button>(oForm, "oCancelButton").PerformClick();
                });
                // This pause gives a late price time to arrive. If one had arrived, Buy would be
                // enabled and the last assertion would fail.
                System.Threading.Thread.Sleep(1000);
                Assert.True(Get<Button>(oForm, "oRequestButton").Enabled);
                Assert.False(Get<Button>(oForm, "oBuyButton").Enabled);
            }
        }

        /// <summary>
        /// Raises the control's protected OnValidating with a fresh CancelEventArgs through the
        /// Call helper. It reports whether a handler set Cancel, without moving the focus.
        /// </summary>
        private static bool Validating(Form oForm, string sField)
        {
            System.ComponentModel.CancelEventArgs oArgs = new System.ComponentModel.CancelEventArgs();
            Do(oForm, () => Call(Get<Control>(oForm, sField), "OnValidating", oArgs));
            return oArgs.Cancel;
        }

        [Fact]
        public void APositionOpensPrefilledFromItsRowAndTheOppositeDealClosesOrReducesIt()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                // double-click EUR 0.1: sold whole, the position goes
                Select(oMain, "positionsListView", 0, true);
                NewPositionForm oForm = WaitFor(() => Find<NewPositionForm>());
                Assert.Equal(new[] { "EUR", "0.1" }, new[] { Get<ComboBox>(oForm, "comboBox1").Text, Get<ComboBox>(oForm, "comboBox2").Text });
                Click(oForm, "oRequestButton");
                WaitFor(() => Get<Button>(oForm, "oSellButton").Enabled);
                Click(oForm, "oSellButton");
                // the lot as the client shows it: read / 10000 and multiplied back (Mono prints every digit)
                float fShown = 0.1f / 10000;
                fShown *= 10000;
                Assert.Equal(string.Format(Program.m_oLocalization.sYouSold, fShown, "EUR", Program.m_oDataServer.GetInstrument("EUR").fBid), CloseMessageBox());
                // Selling the whole 0.1 removes the position, and Lot returns 0 for a missing
                // position.
                WaitFor(() => Lot("EUR") == 0);
                // With EUR gone, JPY moves up to row 0.
                Assert.Equal("JPY", Row(oMain, "positionsListView", 0)[1]);

                // context menu on JPY -0.2: half bought back
                Select(oMain, "positionsListView", 0);
                // Item 1 of the deal menu opens the form for JPY with the lot shown unsigned as
                // 0.2, although the position is -0.2.
                Choose(oMain, "mDealContextMenu", 1);
                oForm = WaitFor(() => Find<NewPositionForm>());
                Assert.Equal(new[] { "JPY", "0.2" }, new[] { Get<ComboBox>(oForm, "comboBox1").Text, Get<ComboBox>(oForm, "comboBox2").Text });
                Fill(oForm, "comboBox2", "0.100");
                Click(oForm, "oRequestButton");
                WaitFor(() => Get<Button>(oForm, "oBuyButton").Enabled);
                Click(oForm, "oBuyButton");
                CloseMessageBox();
                // Buying 0.1 against -0.2 leaves -0.1, so Lot + 0.1 must come out at about 0.
                WaitFor(() => Math.Abs(Lot("JPY") + 0.1f) < 1e-4);
            }
        }

        [Fact]
        public void PendingOrdersArePlacedChangedRemovedAndCleared()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                // menuItem1 opens the plain order form.
                Choose(oMain, "menuItem1");
                NewOrderForm oForm = WaitFor(() => Find<NewOrderForm>());
                // a lot beyond the account's limits is refused before anything is sent
                Fill(oForm, "comboBox5", "EUR", "comboBox1", "20", "comboBox3", "#1", "textBox1", "1.2000");
                Click(oForm, "button1");
                // A lot of 20 is outside the account's range of 0.01 to 10. The message names that
                // range, and the list still has the account's 2 orders.
                Assert.Equal(string.Format(Program.m_oLocalization.sInvalidLot, "0.01", "10"), CloseMessageBox());
                Assert.Equal(2, Orders().Length);
                Fill(oForm, "comboBox1", "0.300");
                Click(oForm, "button1");
                Assert.Equal(Program.m_oLocalization.sOrderPlaced, CloseMessageBox());
                // The test waits for both the third order and the closing of the form; the form
                // only closes after a successful placement.
                WaitFor(() => Orders().Length == 3 && oForm.IsDisposed);
                // The new order is the third row, and its lot shows as -0.300 for the choice made
                // in comboBox3.
                Assert.Equal(new[] { "", "EUR", "1.2000", "-0.300", Program.m_oLocalization.sActive, "Limit" }, Row(oMain, "ordersListView", 2).Take(6));

                Select(oMain, "ordersListView", 2);
                // Item 2 of the order menu opens the order form with the order's current price,
                // and button2 saves the change instead of placing a new order.
                Choose(oMain, "mOrderContextMenu", 2);
                oForm = WaitFor(() => Find<NewOrderForm>());
                Assert.Equal("1.2000", Get<TextBox>(oForm, "textBox1").Text);
                Fill(oForm, "textBox1", "1.2100");
                Click(oForm, "button2");
                Assert.Equal(Program.m_oLocalization.sOrderChanged, CloseMessageBox());
                WaitFor(() => Row(oMain, "ordersListView", 2)[2] == "1.2100");

                Select(oMain, "ordersListView", 2);
                // Item 1 deletes the order. The confirmation is answered Yes, and then the removal
                // message follows.
                Choose(oMain, "mOrderContextMenu", 1);
                Assert.Equal(Program.m_oLocalization.sDeleteOrder + " ?", CloseMessageBox(DialogResult.Yes));
                Assert.Equal(Program.m_oLocalization.sOrderRemoved, CloseMessageBox());
                // A removed order stays in the list with the Cancelled state instead of
                // disappearing.
                WaitFor(() => Row(oMain, "ordersListView", 2)[4] == Program.m_oLocalization.sCancelled);

                // Double-clicking a cancelled row asks whether to delete it from the list;
                // answering Yes brings the count back to 2.
                Select(oMain, "ordersListView", 2, true);
                Assert.Equal(Program.m_oLocalization.sDeleteCancelledOrder + " ?", CloseMessageBox(DialogResult.Yes));
                WaitFor(() => Orders().Length == 2);
            }
        }

        [Fact]
        public void OCOAndIfDoneOrdersShowTheirLinksAndAnExecutedOrderCancelsItsPartner()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                Choose(oMain, "menuItem3");
                NewIDOrderForm oIfDone = WaitFor(() => Find<NewIDOrderForm>());
                // With checkBox1 ticked, the If-Done form also fills the second leg from comboBox7
                // and textBox3. One opening order and two legs are placed, so the count grows from
                // 2 to 5.
                Fill(oIfDone, "comboBox5", "GBP", "textBox1", "1.2000", "comboBox4", "#1", "textBox2", "1.3000",
                    "checkBox1", "true", "comboBox7", "#1", "textBox3", "1.1000");
                Click(oIfDone, "button1");
                Assert.Equal(Program.m_oLocalization.sIfDoneOrdersPlaced, CloseMessageBox());
                Choose(oMain, "menuItem3");
                oIfDone = WaitFor(() => Find<NewIDOrderForm>());
                // The same form without the checkbox places an opening order with a single leg,
                // which brings the total to 7.
                Fill(oIfDone, "comboBox5", "GBP", "textBox1", "1.2000", "comboBox4", "#1", "textBox2", "1.3000");
                Click(oIfDone, "button1");
                CloseMessageBox();
                WaitFor(() => Orders().Length == 7);
                COrder[] arOrders = Orders();
                // The opening order at index 2 links to its legs at 3 and 4.
                Assert.Equal(new[] { arOrders[3].nID, arOrders[4].nID }, new[] { arOrders[2].nLinkedOrder1ID, arOrders[2].nLinkedOrder2ID });
                // The leg at index 6 links back to its opening order at 5 and has no second link.
                Assert.Equal(new[] { arOrders[5].nID, 0 }, new[] { arOrders[6].nLinkedOrder1ID, arOrders[6].nLinkedOrder2ID });
                // A leg shows as suspended until its opening order executes.
                Assert.Equal(Program.m_oLocalization.sSuspend, Row(oMain, "ordersListView", 3)[4]);

                // stops one point either side of the market just quoted: the first reached executes,
                // its partner is cancelled
                Choose(oMain, "menuItem2");
                NewOCOOrderForm oOCO = WaitFor(() => Find<NewOCOOrderForm>());
                CQuotesInstrument oAsk = Program.GetInstrument("EUR", 'A'), oBid = Program.GetInstrument("EUR", 'B');
                DateTime dtQuote = oBid.dtValueTime;
                // This waits for a bid newer than the one already seen, so the stop prices below
                // are built on a fresh market.
                WaitFor(() => oBid.bValidValue && oBid.dtValueTime != dtQuote);
                // The prices sit one point outside the market; for example, ask 1.0962 gives
                // 1.0963 and bid 1.0960 gives 1.0959.
                Fill(oOCO, "comboBox5", "EUR", "textBox1", (oAsk.fValue + 0.0001f).ToString("F4", m_oCulture),
                    "comboBox4", "#1", "textBox2", (oBid.fValue - 0.0001f).ToString("F4", m_oCulture));
                Click(oOCO, "button1");
                Assert.Equal(Program.m_oLocalization.sOCOOrdersPlaced, CloseMessageBox());
                WaitFor(() => Orders().Length == 9);
                // plain, If-Done opening order and its legs, twice, then the OCO pair
                Assert.Equal(new[] { 6, 7, 0, 5, 5, 0, 5, 1, 4 }, WaitFor(() => Icons(oMain).Length == 9 ? Icons(oMain) : null));
                // Waits with a limit of 60, longer than the default, until the market reaches one
                // of the two stops.
                COrder oDone = WaitFor(() => Orders().FirstOrDefault(o => o.nState == ORDER_STATE.DONE), 60);
                COrder oPartner = Orders().First(o => o.nID == oDone.nLinkedOrder1ID);
                // The partner found through the first link must be cancelled, and the EUR lot must
                // equal the original 0.1 plus the signed lot of the executed order.
                WaitFor(() => oPartner.nState == ORDER_STATE.CANCELLED && Math.Abs(Lot("EUR") - 0.1f - oDone.fLot) < 1e-4);
                // The row is found by the order's index, which relies on the list rows following
                // the order of the model's orders.
                int nRow = Array.FindIndex(Orders(), o => o.nID == oDone.nID);
                // the list is redrawn on the window's thread after the orders change, and read there
                ListView oOrders = Get<ListView>(oMain, "ordersListView");
                // The executed row is marked light blue, and the wait also covers the row not
                // existing yet.
                WaitFor(() => Do(oMain, () => oOrders.Items.Count > nRow && oOrders.Items[nRow].BackColor == System.Drawing.Color.LightBlue));
                Select(oMain, "ordersListView", nRow, true);
                // Double-clicking an executed order asks before deleting it; once confirmed, the
                // order leaves the model.
                Assert.Equal(Program.m_oLocalization.sDeleteDoneOrder + " ?", CloseMessageBox(DialogResult.Yes));
                WaitFor(() => !Orders().Any(o => o.nID == oDone.nID));
            }
        }

        [Fact]
        public void RejectsReachTheUserWithTheirReasonAndTheDialogsInputsComeBack()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1002", "demo");
                // Account 1002 shows its restrictions form after login, and that form must be
                // closed before the main window comes.
                Close(o => o is AccountRestrictsForm);
                MainForm oMain = oSession.WaitForMainForm();
                CLocalization oTexts = Program.m_oLocalization;
                // a restricted instrument, refused at the price request
                Press(oMain, "NewPositionToolBarButton");
                NewPositionForm oDeal = WaitFor(() => Find<NewPositionForm>());
                Fill(oDeal, "comboBox1", "JPY");
                Click(oDeal, "oRequestButton");
                // The refusal for JPY comes at the price request, and its text ends with the
                // restriction type at index 14.
                Assert.Equal(oTexts.sRejectRestrictMessage + " " + oTexts.arsRestrictsType[14], CloseMessageBox());
                // After the refusal, Request becomes enabled again, so the same form can be used
                // for the next attempt.
                WaitFor(() => Get<Button>(oDeal, "oRequestButton").Enabled);
                // a deal beyond the position limit, refused when dealt
                Fill(oDeal, "comboBox1", "EUR", "comboBox2", "0.100");
                Click(oDeal, "oRequestButton");
                WaitFor(() => Get<Button>(oDeal, "oSellButton").Enabled);
                Click(oDeal, "oSellButton");
                // The refused sell leaves the existing -0.5 EUR position unchanged.
                Assert.Equal(oTexts.arsRejectReasons[3], CloseMessageBox());
                Assert.Equal(-0.5f, Lot("EUR"));
                // an order beyond the lot of a deal
                Choose(oMain, "menuItem1");
                NewOrderForm oOrder = WaitFor(() => Find<NewOrderForm>());
                Fill(oOrder, "comboBox5", "EUR", "comboBox1", "0.600", "textBox1", "1.2000");
                Click(oOrder, "button1");
                Assert.Equal(oTexts.arsRejectReasons[3], CloseMessageBox());
                // After the refusal, both the button and the lot box are enabled again.
                WaitFor(() => Get<Button>(oOrder, "button1").Enabled && Get<ComboBox>(oOrder, "comboBox1").Enabled);
                // A rejected order is not kept in the model.
                Assert.Empty(Orders());
            }
        }

        [Fact]
        public void RestrictionsShowByTypeAfterLoginAndWhenTheServerSendsThem()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1002", "demo");
                List<string> arTypes = Program.m_oLocalization.arsRestrictsType;
                // Each restriction has its own line ending in CRLF, and the restrictions that
                // carry a value show it with three decimals.
                string sExpected = arTypes[14] + "\r\n" + arTypes[2] + " 0.500\r\n" + arTypes[4] + " 0.500\r\n" + arTypes[7] + " 0.100\r\n";
                Assert.Equal(sExpected, Get<Label>(Close(o => o is AccountRestrictsForm), "label1").Text);
                oSession.WaitForMainForm();
                // the line drops: the data server logs in again and gets them anew
                Program.m_oDataServer.m_oSocket.Shutdown(SocketShutdown.Receive);
                // Closing the receive side of the data server's socket ends its reads. The second
                // Close waits for a new restrictions form, which must hold the same text as the
                // first.
                Assert.Equal(sExpected, Get<Label>(Close(o => o is AccountRestrictsForm), "label1").Text);
            }
        }

        [Fact]
        public void InformationListsSpreadSwapsAndPipValueOfEachInstrument()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                Choose(oMain, "menuItemSwapInfo");
                InformationForm oForm = WaitFor(() => Find<InformationForm>());
                string[][] arRows = Rows(oForm, "listView1");
                // Instruments are listed in this order, including the cross EURCHF.
                Assert.Equal(new[] { "EUR", "GBP", "CHF", "JPY", "EURCHF" }, arRows.Select(o => o[0]));
                // For EUR, the row shows 2.00, then -5.20 (matching the swaps used for REAL
                // above), then 1.10 and 100.00.
                Assert.Equal(new[] { "EUR", "2.00", "-5.20", "1.10", "100.00" }, arRows[0]);
                Assert.Equal(new[] { "JPY", "2.00", "4.50", "-9.80" }, arRows[3].Take(4));
                Close(o => o is InformationForm);
            }
        }

        [Fact]
        public void TheReportFromADateListsItsOperationsWithCommentsAndTheOpenPositions()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                Choose(oMain, "menuItemReports");
                RequestReportForm oForm = WaitFor(() => Find<RequestReportForm>());
                Func<string> oPage = null;
                Do(oForm, () =>
                {
                    // KeepPage is set up before the date is changed and the request is sent, so no
                    // page produced by the request can be missed; WaitFor then polls it until it
                    // returns the HTML.
                    oPage = KeepPage(oForm);
                    Get<DateTimePicker>(oForm, "dateTimePicker1").Value = DateTime.Today.AddDays(-1);
                });
                Click(oForm, "button1");
                string sHtml = WaitFor(oPage);
                List<string> arNames = Program.m_oLocalization.arOperationNames;
                // the deposit of two days ago is before the date; the positions were opened yesterday
                Assert.DoesNotContain("initial deposit", sHtml);
                // An operation row carries the instrument, the lot, the price and the operation
                // name.
                Assert.Contains("<TD>EUR</TD><TD>0.100</TD><TD>1.0950</TD><TD>" + arNames[0] + "</TD>", sHtml);
                Assert.Contains("<TD>JPY</TD><TD>-0.200</TD><TD>150.00</TD><TD>" + arNames[1] + "</TD>", sHtml);
                // The open-positions table has the same values but no operation name.
                Assert.Contains("<TR><TD>EUR</TD><TD>0.100</TD><TD>1.0950</TD></TR>", sHtml);
                Assert.Contains("<TR><TD>JPY</TD><TD>-0.200</TD><TD>150.00</TD></TR>", sHtml);
            }
        }

        [Fact]
        public void TheDealerMessageAndTheNotWorkingTimeNoticeShowInTheMessageForm()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1001", "demo");
                // The dealer's message for 1001 arrives right after login.
                Assert.Equal("Welcome to the demo account.", Get<TextBox>(Close(o => o is MessageForm), "textBox1").Text);
            }
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1005", "demo");
                // For 1005, the server's note is put into the not-working-time text, wrapped in
                // CRLF.
                Assert.Equal(string.Format(Program.m_oLocalization.sNotWorkTime, "\r\nThe dealing desk is closed for the weekend.\r\n"),
                    Get<TextBox>(Close(o => o is MessageForm), "textBox1").Text);
            }
        }

        [Fact]
        public void AForcedPasswordChangeHoldsAtTheNextLoginAndABlockedAccountEnds()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1003", "start");
                // the dealer's message may come before the password form or over it; the form
                // takes no input while the message is up, and a user answers the message first
                bool bMessageFirst = false;
                Form oForm;
                // The && binds tighter than the ||, so this waits for either a message or an
                // enabled password form. Each message found is closed, and the loop ends once the
                // password form is what appears.
                while ((oForm = WaitFor(() => Find(o => o is MessageForm || o is ChangePasswordForm && o.Enabled))) is MessageForm)
                {
                    Close(o => o == oForm);
                    bMessageFirst = true;
                }
                Fill(oForm, "textBoxPwd", "fresh", "textBoxPwdCnfrm", "fresh");
                Click(oForm, "sOkPwd");
                Assert.Equal(Program.m_oLocalization.sPasswordChanged, CloseMessageBox());
                if (!bMessageFirst)
                    Close(o => o is MessageForm);
                oSession.WaitForMainForm();
                // The same session is ended and started again, and logging in with the new
                // password reaches the main window with no second forced change.
                oSession.End();
                oSession.Start();
                oSession.LogIn("1003", "fresh");
                Close(o => o is MessageForm);
                oSession.WaitForMainForm();
            }
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                oSession.LogIn("1004", "demo");
                CLocalization oTexts = Program.m_oLocalization;
                Assert.Equal(oTexts.sErrorFormAlertMessage + "\r\n" + oTexts.sErrorFormMessageFromServer + "\r\nThe account is blocked: please call the dealing desk.",
                    CloseMessageBox());
                oSession.WaitForEnd();
            }
        }

        [Fact]
        public void SettingsChangeTheVirtualDepositAndSaveComponentsForTheNextStart()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oMain = Open(oSession, "1001");
                Choose(oMain, "menuItemProperties");
                PropertiesForm oForm = WaitFor(() => Find<PropertiesForm>());
                Fill(oForm, "DepositTextBox", "50");
                Click(oForm, "DepositButton");
                // A deposit of 50 is refused with a message.
                Assert.Equal(Program.m_oLocalization.sErrorChangeDeposit, CloseMessageBox());
                Fill(oForm, "DepositTextBox", "12500");
                Click(oForm, "DepositButton");
                // An accepted deposit change is announced with the name of operation 2, and the
                // deposit label then shows the new amount.
                Assert.Equal(Program.m_oLocalization.arOperationNames[2], CloseMessageBox());
                WaitFor(() => Get<Label>(oMain, "label1").Text == "12500");
                Fill(oForm, "GraphicsCheckBox", "false");
                Click(oForm, "OKButton");
                // Switching graphics off only takes effect after a restart, so OK asks the user to
                // exit.
                Assert.Equal(Program.m_oLocalization.sNeedExitProgram, CloseMessageBox());
                oSession.End();
                // Once the session has ended, config.xml in the test folder must hold
                // GraphicsEnable false.
                using (FileStream oStream = File.OpenRead(Path.Combine(m_sFolder, "config.xml")))
                    Assert.False(((Config)new System.Xml.Serialization.XmlSerializer(typeof(Config)).Deserialize(oStream)).GraphicsEnable);
                oMain = Open(oSession, "1001");
                // On the next start in the same session, the main window has no graphics tab.
                Assert.DoesNotContain(Get<TabPage>(oMain, "GraphPage"), Get<TabControl>(oMain, "tabControl").TabPages.Cast<TabPage>());
            }
        }
    }
}
