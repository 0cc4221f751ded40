/*
 * Runs each main-window and login-window job on a running program from StandInSession, the way a
 * user would. Work on windows goes through Do, Post or BeginInvoke on the form's thread, and
 * private controls are reached by field name with Get and Call. WaitFor keeps polling a lambda
 * until the state appears. Context menus that keep their own loop are opened without blocking and
 * clicked with the real pointer through xdotool. Results are checked in the controls, in Program's
 * static state and in the settings read back after the program ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CustumisationsM;
using Xunit;
using static BrameRo.Tests.StandInSession;

namespace BrameRo.Tests
{
    /// <summary>
    /// The quotes, tick chart, alerts, news, contacts, update and quit jobs of the main window and
    /// the language and rotation jobs of the login window, driven as the user drives them.
    /// </summary>
    public class MainWindowJobTests
    {
        /// <summary>
        /// Opens a menu that the program shows itself (ContextMenu.Show keeps its own loop) and
        /// clicks the item with the text where it stands on the screen.
        /// </summary>
        private static void Pick(MainForm oForm, MethodInvoker oOpen, string sMenu, string sItem)
        {
            // Posted rather than run with Do, because the call would return only after the menu
            // had closed.
            Post(oForm, () => oOpen());
            Menu oMenu = Get<Menu>(oForm, sMenu);
            // The menu's popup window is read from the private Wnd field of Menu; the code treats
            // null there as a closed menu.
            FieldInfo oWindow = typeof(Menu).GetField("Wnd", BindingFlags.NonPublic | BindingFlags.Instance);
            // Point.Empty means not ready yet, so the wait repeats until the popup is visible and
            // holds an item with the asked text. The result is the centre of that item's private
            // bounds, turned into screen coordinates: bounds X 0, Y 40, width 120, height 20 give
            // popup point (60, 50).
            System.Drawing.Point oAt = WaitFor(() => Do(oForm, () =>
            {
                Control oPopup = (Control)oWindow.GetValue(oMenu);
                MenuItem oItem = oMenu.MenuItems.Cast<MenuItem>().FirstOrDefault(o => o.Text == sItem);
                if (oPopup == null || !oPopup.Visible || oItem == null)
                    return System.Drawing.Point.Empty;
                System.Drawing.Rectangle oBounds = Get<System.Drawing.Rectangle>(oItem, "bounds");
                return oPopup.PointToScreen(new System.Drawing.Point(oBounds.X + oBounds.Width / 2, oBounds.Y + oBounds.Height / 2));
            }));
            // A real pointer move and click, with a short pause between them, go to the screen,
            // and the test waits for xdotool to exit.
            System.Diagnostics.Process.Start("xdotool", "mousemove " + oAt.X + " " + oAt.Y + " sleep 0.3 click 1").WaitForExit();
            // The pick ends only when Wnd is null again, so the next Pick starts with the menu
            // closed.
            WaitFor(() => Do(oForm, () => oWindow.GetValue(oMenu) == null));
        }

        private static MethodInvoker ToolBarClick(MainForm oForm, ToolBarButton oButton)
        {
            // The toolbar's protected OnButtonClick is called directly with the button, which
            // raises the same ButtonClick event a tap would.
            return () => Call(Get<ToolBar>(oForm, "toolBar1"), "OnButtonClick", new ToolBarButtonClickEventArgs(oButton));
        }

        private static ListViewItem Item(MainForm oForm, string sList, string sName)
        {
            // Rows are matched on the second column's text, the instrument name, on the form's
            // thread; the result is null when no row has it.
            return Do(oForm, () => Get<ListView>(oForm, sList).Items.Cast<ListViewItem>().FirstOrDefault(o => o.SubItems[1].Text == sName));
        }

        [Fact]
        public void QuotesListShowsTheChosenInstrumentsAndColumnsAndKeepsThem()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oForm = Open(oSession, "1001");
                MethodInvoker oInstruments = ToolBarClick(oForm, oForm.QuotesInstrumentsToolBarButton);
                // Each pick toggles the instrument in the list. GBP and EURCHF are added here, and
                // picking GBP again below takes it out.
                Pick(oForm, oInstruments, "contextMenu1", "GBP");
                Pick(oForm, oInstruments, "contextMenu1", "EURCHF");
                // live values, green or red with the up or down arrow
                WaitFor(() => (Item(oForm, "ticksListView", "GBP") ?? new ListViewItem(new[] { "", "", "", "" })).SubItems[3].Text != "");
                // Image 0 must come with green text and image 1 with red, so the arrow and the
                // colour of a row agree.
                WaitFor(() => Do(oForm, () => Get<ListView>(oForm, "ticksListView").Items.Cast<ListViewItem>()
                    .Any(o => o.ImageIndex == 0 && o.ForeColor == System.Drawing.Color.Green || o.ImageIndex == 1 && o.ForeColor == System.Drawing.Color.Red)));
                Pick(oForm, oInstruments, "contextMenu1", "GBP");
                WaitFor(() => Item(oForm, "ticksListView", "GBP") == null);
                Assert.NotNull(Item(oForm, "ticksListView", "EURCHF"));

                ListView oTicks = Get<ListView>(oForm, "ticksListView");
                // Clicking a column header opens the column menu, where the percent column is
                // picked by its localized text.
                Pick(oForm, () => Call(oTicks, "OnColumnClick", new ColumnClickEventArgs(1)), "contextMenuColumns", Program.m_oLocalization.sPercent);
                WaitFor(() => Do(oForm, () => oTicks.Columns.Cast<ColumnHeader>().Any(o => o.Text == Program.m_oLocalization.sPercent)));
                // every row, rebuilt with the new column, goes on updating
                WaitFor(() => Rows(oForm, "ticksListView").All(o => o.Length == Do(oForm, () => oTicks.Columns.Count) && o.Last() != ""));

                // Closing the window ends the program. Reloading the settings afterwards checks
                // that the chosen instruments and columns were kept.
                Do(oForm, oForm.Close);
                oSession.WaitForEnd();
                Config.Reload();
                // Subscriptions are stored as name, space and side letter. GBP's ask entry must be
                // gone after its removal.
                Assert.Contains("EURCHF B", Config.Instance.arSubscribedInstruments);
                Assert.DoesNotContain("GBP A", Config.Instance.arSubscribedInstruments);
                Assert.Contains(MainForm.C_PERCENT, Config.Instance.arTickListViewColumns);
            }
        }

        [Fact]
        public void TickChartShowsTheLastMinutesThenLiveTicksOfTheChosenFields()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oForm = Open(oSession, "1001");
                // EURCHF, shown in the quotes list with its prices and taken out again with the
                // toolbar's menu, has been requested already
                Do(oForm, () => Call(oForm, "menu_item_Click", new MenuItem("EURCHF"), EventArgs.Empty));
                WaitFor(() => (Item(oForm, "ticksListView", "EURCHF")?.SubItems[3].Text ?? "") != "");
                Do(oForm, () => Call(oForm, "menu_item_Click", new MenuItem("EURCHF"), EventArgs.Empty));
                WaitFor(() => Item(oForm, "ticksListView", "EURCHF") == null);
                ComboBox oCombo = Get<ComboBox>(oForm, "InstrComboBox");
                // Choosing the instrument in the combo box puts it on the tick chart, whose msName
                // the wait below checks.
                Do(oForm, () => oCombo.SelectedItem = "EURCHF");
                CQuotesInstrument oAsk = Program.GetInstrument("EURCHF", 'A'), oBid = Program.GetInstrument("EURCHF", 'B');
                // the quotes thread fills the history lists meanwhile
                Func<CQuotesInstrument, DateTime[]> oTimes = o => o.mTickHistory.ToArray().Where(t => t != null).Select(t => t.dtValueTime).ToArray();
                // Each side needs more than 30 ticks, and the oldest must be over two minutes old.
                // This shows the history covers past minutes, not only ticks since the chart
                // opened. Empty history slots are skipped.
                WaitFor(() => oForm.mTickGraphic.msName == "EURCHF" && oTimes(oAsk).Length > 30 && oTimes(oBid).Length > 30);
                Assert.True(oTimes(oAsk)[0] < DateTime.Now.AddMinutes(-2));
                DateTime dtLast = oTimes(oAsk).Last();
                // A tick newer than the last one seen shows that live ticks keep being appended.
                WaitFor(() => oTimes(oAsk).LastOrDefault() > dtLast);

                // The first context item shows both ask and bid fields, the second only bid. The
                // chart's instrument is kept in the settings as well.
                Do(oForm, () => oForm.mTickContextMenu.MenuItems[0].PerformClick());
                Assert.Equal(new[] { "A", "B" }, oForm.mTickGraphic.marTickGraphField);
                Do(oForm, () => oForm.mTickContextMenu.MenuItems[1].PerformClick());
                Assert.Equal(new[] { "B" }, oForm.mTickGraphic.marTickGraphField);
                Assert.Equal("EURCHF", Program.m_config.msTickGraphInstrument);
            }
        }

        /// <summary>
        /// Fills the alert dialog the button opens and confirms it.
        /// </summary>
        private static void EditAlert(MainForm oForm, string sButton, string sPrice, int nState, int nMusic)
        {
            // The click is queued with BeginInvoke so the test can go on and find the dialog that
            // the click opens.
            oForm.BeginInvoke(new MethodInvoker(Get<Button>(oForm, sButton).PerformClick));
            AddAlertForm oDialog = WaitFor(Find<AddAlertForm>);
            Do(oDialog, () =>
            {
                oDialog.InstrumentCombo.Text = "EUR";
                // Type, state and music are chosen by index. The sound path is the one that
                // appears in the PlaySound calls checked by the caller.
                oDialog.TypeCombo.SelectedIndex = 1;
                oDialog.PriceTextBox.Text = sPrice;
                oDialog.SignalTextBox.Text = @"\Windows\ring.wav";
                Get<ComboBox>(oDialog, "StateCombo").SelectedIndex = nState;
                Get<ComboBox>(oDialog, "MusicCombo").SelectedIndex = nMusic;
                oDialog.Controls.OfType<Button>().First(o => o.Text == "OK").PerformClick();
            });
        }

        private static string AlertStates(MainForm oForm)
        {
            // Each row becomes price:state from the third and fourth columns, with rows joined by
            // spaces, for example "0.5000:Done 100.0000:InWork".
            return Do(oForm, () => string.Join(" ", Get<ListView>(oForm, "AlertsListView").Items.Cast<ListViewItem>().Select(o => o.SubItems[2].Text + ":" + o.SubItems[3].Text)));
        }

        [Fact]
        public void AlertsAreAddedChangedPausedResumedAndRemovedAndFireWithTheirSound()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oForm = Open(oSession, "1001");
                Do(oForm, () => Get<TabControl>(oForm, "tabControl").SelectedTab = oForm.AlertsPage);
                // Native calls are recorded only while the first alert is added, fires and is
                // changed.
                string[] arCalls = QuotesRulesTests.CoreDllCalls(() =>
                {
                    // EUR's bid is above 0.5: the new alert fires at the next quote
                    EditAlert(oForm, "AddAlertButton", "0.5", 0, 0);
                    WaitFor(() => AlertStates(oForm) == "0.5000:Done");
                    Do(oForm, () => Get<ListView>(oForm, "AlertsListView").Items[0].Selected = true);
                    EditAlert(oForm, "ChangeAlertButton", "0.7", 1, 1);
                    WaitFor(() => AlertStates(oForm) == "0.7000:Pause");
                });
                // Exactly two PlaySound calls are made with the chosen file. Their flag values
                // differ, matching the music choice changing from 0 to 1.
                Assert.Equal(new[] { @"PlaySound \Windows\ring.wav 131073", @"PlaySound \Windows\ring.wav 131081" }, arCalls);

                EditAlert(oForm, "AddAlertButton", "100", 0, 0);
                WaitFor(() => AlertStates(oForm) == "0.7000:Pause 100.0000:InWork");
                // The context menu acts on the selected row, here the alert at 100; items 1 and 2
                // pause and resume it.
                Menu.MenuItemCollection arMenu = oForm.m_oAlertContextMenu.MenuItems;
                Do(oForm, () => Get<ListView>(oForm, "AlertsListView").Items[1].Selected = true);
                Do(oForm, () => arMenu[1].PerformClick());
                WaitFor(() => AlertStates(oForm) == "0.7000:Pause 100.0000:Pause");
                Do(oForm, () => arMenu[2].PerformClick());
                WaitFor(() => AlertStates(oForm) == "0.7000:Pause 100.0000:InWork");
                // Item 3 is checked at once without a wait, so its change happens during the click
                // and leaves both alerts paused. Item 4 brings the 100 alert back to InWork.
                Do(oForm, () => arMenu[3].PerformClick());
                Assert.Equal("0.7000:Pause 100.0000:Pause", AlertStates(oForm));
                Do(oForm, () => arMenu[4].PerformClick());
                // the first alert works again and fires again
                WaitFor(() => AlertStates(oForm) == "0.7000:Pause 100.0000:InWork");

                oForm.BeginInvoke(new MethodInvoker(Get<Button>(oForm, "RemoveAlertButton").PerformClick));
                // Removal asks for confirmation. Answering Yes takes out the selected alert,
                // leaving one alert in the list and in the settings.
                CloseMessageBox(DialogResult.Yes);
                WaitFor(() => AlertStates(oForm) == "0.7000:Pause");
                Assert.Single(Program.m_config.arAlerts);
            }
        }

        [Fact]
        public void NewsListGetsTheLastAndPushedNewsAndShowsOneInFull()
        {
            // The session is set up with news turned on.
            using (StandInSession oSession = new StandInSession(o => o.NewsEnable = true))
            {
                MainForm oForm = Open(oSession, "1001");
                Do(oForm, () => Get<TabControl>(oForm, "tabControl").SelectedTab = oForm.NewsPage);
                ListView oList = Get<ListView>(oForm, "newsListView");
                // The first count the list reaches is the news received at login. A larger count
                // afterwards shows that pushed news arrives later.
                int nHistory = WaitFor(() => Do(oForm, () => oList.Items.Count));
                WaitFor(() => Do(oForm, () => oList.Items.Count > nHistory), 40);
                // The news server's first item must be the list's first row, shown in its second
                // column.
                CNews oNews = Program.m_oNewsServer.m_arNews[0];
                Assert.Equal(oNews.sText, Do(oForm, () => oList.Items[0].SubItems[1].Text));

                // Selecting an extended item opens a window that holds a single text box with the
                // full text.
                int nExtended = Program.m_oNewsServer.m_arNews.FindIndex(o => o.bExtended);
                oForm.BeginInvoke(new MethodInvoker(() => oList.Items[nExtended].Selected = true));
                Form oText = WaitFor(() => Find(o => o.Controls.Count == 1 && o.Controls[0] is TextBox));
                // The full text comes from the news file in the stubs folder, where each line
                // holds the short text, a bar and the full text. The box's text must begin with
                // that full part, trimmed.
                Assert.StartsWith(File.ReadAllLines(Path.Combine(m_sFolder, "../../../../../stubs/news.txt"))
                    .First(o => o.Contains(Program.m_oNewsServer.m_arNews[nExtended].sText + " |")).Split('|')[1].Trim(), oText.Controls[0].Text);
                // Opening an item marks it as read.
                Assert.True(Program.m_oNewsServer.m_arNews[nExtended].m_bReaded);
                Close(o => o == oText);
            }
        }

        [Fact]
        public void ContactsShowTheLogosVersionAndContactsInTheChosenLanguage()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oForm = Open(oSession, "1001");
                // The last item of the info menu opens the contacts window.
                Choose(oForm, "InfoContextMenu", Get<ContextMenu>(oForm, "InfoContextMenu").MenuItems.Count - 1);
                ContactsForm oContacts = WaitFor(Find<ContactsForm>);
                // Expected texts come from the information for the current language, so the test
                // holds whichever language is set.
                CustumisationInformation oTexts = Custumisation.AllLang[Config.LanguageID];
                Assert.Equal(oTexts.qsConnectInfo, Get<Label>(oContacts, "ContactsInfoLabel").Text);
                Assert.Equal(oTexts.qsNameCompany, Get<Label>(oContacts, "lCompanyName").Text);
                Assert.Equal("1.0.0.0(1)", Get<Label>(oContacts, "label4").Text);
                Assert.NotNull(Get<PictureBox>(oContacts, "pictureBox1").Image);
                Assert.NotNull(Get<PictureBox>(oContacts, "pictureBox2").Image);
                Close(o => o == oContacts);
            }
        }

        [Fact]
        public void LanguageComboSwitchesTheLoginTextsAndTheLoginLanguage()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                AuthenticationForm oLogin = WaitFor(Find<AuthenticationForm>);
                try
                {
                    // Index 0 of the language combo switches the login texts to English at once.
                    Do(oLogin, () => Get<ComboBox>(oLogin, "ChangeLanguageCombo").SelectedIndex = 0);
                    Assert.Equal("Account", Get<Label>(oLogin, "label1").Text);
                    Assert.Equal("Password", Get<Label>(oLogin, "label2").Text);
                    Assert.Equal(Custumisation.AllLang[0].qsNameCompany, Get<Label>(oLogin, "lCompanyName").Text);
                    oSession.LogIn("1001", "demo");
                    Close(o => o is MessageForm);
                    MainForm oForm = oSession.WaitForMainForm();
                    // The account's language is sent as 0, and the main window also opens in
                    // English.
                    Assert.Equal(0, (int)Program.m_oClient.oAccount.language);
                    Assert.Equal("Quotes", oForm.QuotesPage.Text);
                }
                finally
                {
                    // Language 1 is restored and the texts reloaded, so tests that follow in the
                    // same process do not run in English.
                    Config.LanguageID = 1;
                    CLocalization.Reload();
                }
            }
        }

        [Fact]
        public void ScreenRotationMenuAsksTheDeviceForTheOrientation()
        {
            using (StandInSession oSession = new StandInSession())
            {
                oSession.Start();
                AuthenticationForm oLogin = WaitFor(Find<AuthenticationForm>);
                string[] arCalls = QuotesRulesTests.CoreDllCalls(() => Do(oLogin, () =>
                {
                    // Every item of the login window's menu is clicked in order. The recorded
                    // calls carry 0, 1, 2 and 4, one per item.
                    foreach (MenuItem oItem in oLogin.Menu.MenuItems)
                        oItem.PerformClick();
                }));
                Assert.Equal(new[] { 0, 1, 2, 4 }.Select(n => "ChangeDisplaySettingsEx " + n), arCalls);
            }
        }

        [Fact]
        public void NewerVersionIsOfferedAtStartAndInSettingsAndItsDownloadStarts()
        {
            string sVersion = Path.GetTempFileName();
            File.WriteAllText(sVersion, "1.0.0.1(1)\r\n");
            // Port 0 lets the system pick a free loopback port. The current language's download
            // address points at it until finally restores the old one.
            TcpListener oDownloads = new TcpListener(IPAddress.Loopback, 0);
            oDownloads.Start();
            int nLanguage = Config.LanguageID;
            string sAddress = Custumisation.AllLang[nLanguage].DistribNetAddressToDownloadNewVersion;
            Custumisation.AllLang[nLanguage].DistribNetAddressToDownloadNewVersion = "http://127.0.0.1:" + ((IPEndPoint)oDownloads.LocalEndpoint).Port + "/ru/BrameRo.CAB";
            Exception oCrash = null;
            // Exceptions thrown on any thread are caught here, so a crash in the download thread
            // can be asserted on.
            UnhandledExceptionEventHandler oOnCrash = (o, e) => oCrash = (Exception)e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += oOnCrash;
            try
            {
                // The server's version file is given as a file URI of the temporary file.
                using (StandInSession oSession = new StandInSession(o => o.ServerVersionFile = new Uri(sVersion).AbsoluteUri))
                {
                    oSession.Start();
                    oSession.LogIn("1001", "demo");
                    Close(o => o is MessageForm);
                    MainForm oForm = oSession.WaitForMainForm();
                    // Answering Yes to the offer starts the download, whose request line is read
                    // below.
                    Assert.Equal(Program.m_oLocalization.sNeedUpdate, CloseMessageBox(DialogResult.Yes));
                    using (TcpClient oDownload = oDownloads.AcceptTcpClient())
                    {
                        NetworkStream oStream = oDownload.GetStream();
                        Assert.Equal("GET /ru/BrameRo.CAB HTTP/1.1", new StreamReader(oStream).ReadLine());
                        // The reply promises 10000 bytes but sends only four, so the download
                        // stays open. The progress maximum must come from Content-Length.
                        byte[] arReply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 10000\r\n\r\nMSCF");
                        oStream.Write(arReply, 0, arReply.Length);
                        WaitFor(Find<UpdateDownloadForm>);
                        WaitFor(() => Program.m_nProgressMaximum == 10000);
                        // the device installs the file and ends the program; here the download stops
                        Get<Thread>(oForm, "m_oUpdateThread").Abort();
                    }
                    Close(o => o is UpdateDownloadForm);
                    Choose(oForm, "menuItemProperties");
                    PropertiesForm oSettings = WaitFor(Find<PropertiesForm>);
                    // Posted, because the click shows a message box that waits for an answer.
                    Post(oSettings, () => oSettings.Controls.OfType<Button>().First(o => o.Text == Program.m_oLocalization.sCheckUpdate).PerformClick());
                    Assert.Equal(Program.m_oLocalization.sNeedUpdate, CloseMessageBox(DialogResult.Yes));
                    // the line breaks before the reply: the download ends and the program goes on
                    using (TcpClient oDownload = oDownloads.AcceptTcpClient())
                    {
                        new StreamReader(oDownload.GetStream()).ReadLine();
                        // A zero linger time makes closing the client reset the connection instead
                        // of closing it in order.
                        oDownload.LingerState = new LingerOption(true, 0);
                    }
                    // The download thread must end within 10 seconds and leave no unhandled
                    // exception.
                    Assert.True(Get<Thread>(oForm, "m_oUpdateThread").Join(10000));
                    Assert.Null(oCrash);
                    Close(o => o is UpdateDownloadForm);
                    Close(o => o == oSettings);
                }
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= oOnCrash;
                Custumisation.AllLang[nLanguage].DistribNetAddressToDownloadNewVersion = sAddress;
                oDownloads.Stop();
                File.Delete(sVersion);
                // The download writes BrameRo.CAB into the working folder; the progress fields are
                // reset for later tests.
                File.Delete("BrameRo.CAB");
                Program.m_nProgressMaximum = Program.m_nProgressPos = 0;
            }
        }

        [Fact]
        public void QuitSavesTheSettingsAndStopsEveryServer()
        {
            using (StandInSession oSession = new StandInSession())
            {
                MainForm oForm = Open(oSession, "1001");
                Press(oForm, "QuitToolBarButton");
                // The confirmation text is the localized exit text with " ?" appended.
                Assert.Equal(Program.m_oLocalization.sExit + " ?", CloseMessageBox(DialogResult.Yes));
                oSession.WaitForEnd();
                CQuotesInstrument oQuote = Program.GetInstrument("EUR", 'B');
                // The first pause lets any quote still in flight land. The value time must then
                // stay the same for three more seconds, showing that no quotes are read after
                // quitting.
                Thread.Sleep(500);
                DateTime dtLast = oQuote.dtValueTime;
                Thread.Sleep(3000);
                Assert.Equal(dtLast, oQuote.dtValueTime);
                // The sockets of both the data server and the dealer server must be closed.
                Assert.False(Program.m_oDataServer.m_oSocket.Connected);
                Assert.False(Program.m_oDealerServer.m_oSocket.Connected);
                // Reloading the settings shows that quitting saved the login and the column
                // widths.
                Config.Reload();
                Assert.Equal("1001", Config.Instance.Login);
                Assert.NotEmpty(Config.Instance.arTickListViewColumnsWidth);
            }
        }
    }
}
