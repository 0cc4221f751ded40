/*
 * Drives the client's quotes, news and history connections against a scripted loopback TCP peer,
 * and checks price alerts on the main form, asserting the exact protocol lines the client sends
 * and the instrument, news and alert state its replies produce. A test writes the peer's port into
 * Program.m_config, starts a server object, accepts its one connection, and then alternates Expect
 * and Send in the order the client talks. The client keeps its encoding, config, account,
 * instruments and main form in static members of Program, so each test starts with NewSession.
 * Only CloseMidMessageAndExpectReconnect lets a closed connection reconnect. CoreDllCalls collects
 * device calls through a log file that an environment variable names.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The tests share static state in Program, so they rely on running one at a time, which is
    /// xUnit's default for the tests of one class.
    /// </summary>
    public class QuotesRulesTests
    {
        /// <summary>
        /// One scripted peer for a text server: it reads the client's lines and answers with
        /// exact lines of protocol.md.
        /// </summary>
        private sealed class CScriptedPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, so each peer gets its own port and tests
            /// never collide on a fixed one.
            /// </summary>
            private readonly TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// This field and the reader below are set by Accept and are null until then, so Send,
            /// Expect and TryReadLine must come after Accept.
            /// </summary>
            private TcpClient m_oClient;
            private StreamReader m_oReader;
            public readonly int m_nPort;

            public CScriptedPeer()
            {
                m_oListener.Start();
                // LocalEndpoint holds the real port only after Start, which is why Start comes
                // first.
                m_nPort = ((IPEndPoint)m_oListener.LocalEndpoint).Port;
            }

            public void Accept()
            {
                // This blocks until the client under test connects, so tests call it after the
                // server's Start. Each Accept takes one connection, and a reconnect needs another
                // Accept.
                m_oClient = m_oListener.AcceptTcpClient();
                // With the ten second timeout, an Expect fails with an IOException instead of
                // hanging when the client stays silent.
                m_oClient.GetStream().ReadTimeout = 10000;
                // The client's requests are read as ASCII, and every expected line holds only
                // ASCII text.
                m_oReader = new StreamReader(m_oClient.GetStream(), Encoding.ASCII);
            }

            public void Expect(params string[] arLines)
            {
                foreach (string sLine in arLines)
                {
                    string sRead;
                    // Keepalive greetings the client may send in between are skipped. For example,
                    // reads of "HELO", "HELO", "OPT" match an expected "OPT". An ended stream
                    // yields null, and the Equal check fails.
                    do
                        sRead = m_oReader.ReadLine();
                    while (sRead == "HELO");
                    // Lines must match exactly and in order, including the "." that ends a
                    // multi-line request.
                    Assert.Equal(sLine, sRead);
                }
            }

            public void Send(string sText)
            {
                // Text is encoded as the client decodes it, so the Cyrillic headline arrives
                // intact. Callers include the CRLF endings and the closing "." line themselves.
                byte[] arBytes = Program.m_oEncoding.GetBytes(sText);
                m_oClient.GetStream().Write(arBytes, 0, arBytes.Length);
            }

            public bool Pending()
            {
                // This is true once a new connection waits to be accepted, which lets a test wait
                // for the client's reconnect.
                return m_oListener.Pending();
            }

            /// <summary>
            /// The client's next line, or null when none comes within nTimeout milliseconds.
            /// </summary>
            public string TryReadLine(int nTimeout)
            {
                // The timeout stays set on the stream for every later read, Expect included.
                m_oClient.GetStream().ReadTimeout = nTimeout;
                try
                {
                    return m_oReader.ReadLine();
                }
                catch (IOException)
                {
                    // A read timeout surfaces from the network stream as an IOException, so null
                    // means nothing arrived in time.
                    return null;
                }
            }

            public void Close()
            {
                // Only the accepted connection is closed. The listener keeps its port, so the
                // client can connect again to the same address.
                m_oClient.Close();
            }

            public void Dispose()
            {
                // This also works when Accept never ran.
                if (m_oClient != null)
                    m_oClient.Close();
                m_oListener.Stop();
            }
        }

        internal static void WaitUntil(Func<bool> oCondition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds. The condition is then asserted
            // once more, so one that became true during the last sleep still passes.
            for (int i = 0; i < 100 && !oCondition(); i++)
                Thread.Sleep(100);
            Assert.True(oCondition());
        }

        private static void NewSession()
        {
            // Send encodes with the same member the client uses.
            Program.m_oEncoding = Encoding.GetEncoding(1251);
            Program.m_config = new Config();
            Program.m_oLocalization = CLocalization.Instance;
            // This login is what the quotes and history servers send in their USER lines.
            Program.m_oClient = new CClient { oAccount = new CAccount { sLogin = "demo1" } };
            // Instruments that earlier tests created would otherwise satisfy or break lookups such
            // as Assert.Single.
            Program.m_arQuotesInstruments.Clear();
            Program.m_oMainForm = null;
            // the servers of earlier tests stay closed; a test that wants a reconnect allows it
            Program.m_bExit = true;
            Config.LanguageID = 1;
        }

        /// <summary>
        /// The coredll stand-in's record of the device calls oAction made.
        /// </summary>
        internal static string[] CoreDllCalls(Action oAction)
        {
            // The log path reaches the device library only through COREDLL_LOG. The finally block
            // clears the variable and deletes the file even when an assertion inside the action
            // throws, so later tests log nothing.
            string sLog = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("COREDLL_LOG", sLog);
            try
            {
                oAction();
                // The log is read before the finally block deletes it.
                return File.ReadAllLines(sLog);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COREDLL_LOG", null);
                File.Delete(sLog);
            }
        }

        [Fact]
        public void AlertFiresWhenItsFieldReachesThePriceAndTakesItsStateAfter()
        {
            NewSession();
            // Each alert gets an instrument, a field, a price, a sound, a rule, the state it takes
            // once fired, and how its sound plays.
            CAlert oMore = new CAlert("EUR", 'B', 1.2f, "ring.wav", CAlert.AlertRule.More, CAlert.AlertState.Done, CAlert.MusicState.PlayOne);
            CAlert oSilent = new CAlert("EUR", 'B', 1.2f, "quiet.wav", CAlert.AlertRule.More, CAlert.AlertState.Done, CAlert.MusicState.PlayNone);
            CAlert oLess = new CAlert("EUR", 'A', 1.1f, "bell.wav", CAlert.AlertRule.Less, CAlert.AlertState.Pause, CAlert.MusicState.PlayAlways);
            // A More alert at 1 would fire on any of the bids below, so it shows that a paused
            // alert is never checked: it keeps Pause and plays nothing.
            CAlert oPaused = new CAlert("EUR", 'B', 1f, "paused.wav", CAlert.AlertRule.More, CAlert.AlertState.Done, CAlert.MusicState.PlayOne);
            oPaused.m_CurrentState = CAlert.AlertState.Pause;
            Program.m_config.arAlerts.AddRange(new[] { oMore, oSilent, oLess, oPaused });
            // Bid and ask of one name are separate instruments, told apart by the field character.
            CQuotesInstrument oBid = Program.GetInstrument("EUR", 'B'), oAsk = Program.GetInstrument("EUR", 'A');
            using (MainForm oForm = new MainForm())
            {
                Program.m_oMainForm = oForm;
                ListView oList = (ListView)oForm.Controls.Find("AlertsListView", true)[0];
                string[] arCalls = CoreDllCalls(() =>
                {
                    // Both values sit just short of their limits (1.1999 < 1.2 and 1.1001 > 1.1),
                    // so this update only puts alerts to work.
                    oBid.fValue = 1.1999f;
                    oAsk.fValue = 1.1001f;
                    oForm.UpdatePositions();
                    Assert.Equal(4, oList.Items.Count);
                    Assert.Equal(CAlert.AlertState.InWork, oMore.m_CurrentState);
                    Assert.Equal(CAlert.AlertState.InWork, oLess.m_CurrentState);

                    // A bid of exactly 1.2 fires both More alerts, so reaching the price counts,
                    // not only passing it.
                    oBid.fValue = 1.2f;
                    oForm.UpdatePositions();
                    Assert.Equal(CAlert.AlertState.Done, oMore.m_CurrentState);
                    Assert.Equal(CAlert.AlertState.Done, oSilent.m_CurrentState);
                    Assert.Equal(CAlert.AlertState.InWork, oLess.m_CurrentState);
                    // Row 0 is the first alert added, and its fourth column shows the state as
                    // text.
                    Assert.Equal("Done", oList.Items[0].SubItems[3].Text);

                    // 1.0999 < 1.1 fires the Less alert, which takes Pause, the state after that
                    // it was given.
                    oAsk.fValue = 1.0999f;
                    oForm.UpdatePositions();
                    Assert.Equal(CAlert.AlertState.Pause, oLess.m_CurrentState);
                    Assert.Equal(CAlert.AlertState.Pause, oPaused.m_CurrentState);
                });
                // SND_FILENAME | SND_ASYNC once, with SND_LOOP continually, nothing without sound
                Assert.Equal(new[] { "PlaySound ring.wav 131073", "PlaySound bell.wav 131081" }, arCalls);
            }
            // The disposed form must not stay visible to later tests.
            Program.m_oMainForm = null;
        }

        [Fact]
        public void QuotesListElstAndStreamLinesFillTheInstruments()
        {
            NewSession();
            using (CScriptedPeer oPeer = new CScriptedPeer())
            {
                // All three addresses point at the one peer, whichever one the client tries.
                Program.m_config.TickerServerPrimaryIP = Program.m_config.TickerServerSecondaryIP = Program.m_config.TickerServerThirdIP = "127.0.0.1";
                Program.m_config.TickerServerPrimaryIPPort = Program.m_config.TickerServerSecondaryIPPort = Program.m_config.TickerServerThirdIPPort = oPeer.m_nPort;
                // Each entry is a name and a field, and the REQU block below lists them in this
                // order.
                Program.m_config.arSubscribedInstruments.AddRange(new[] { "EUR A", "EUR B" });
                // Because EUR is the tick chart's instrument, the tick sent later is kept in its
                // history.
                Program.m_config.msTickGraphInstrument = "EUR";
                CQuotesServer oServer = new CQuotesServer();
                oServer.Start();
                oPeer.Accept();
                oPeer.Send("OK quotes stand-in\r\n");
                oPeer.Expect("USER anonymous demo1");
                oPeer.Send("OK\r\n");
                oPeer.Expect("OPT", "protocol-version=0.6", "keepalive=0", ".");
                oPeer.Send("OK\r\n");
                oPeer.Expect("LIST");
                // The rows read as name, fields, type, description and precision digits. "EUR AB"
                // yields the ask and bid instruments, which the asserts below then check.
                oPeer.Send("EUR AB FX EuroDollar 4\r\nJPY MB FX Yen 2\r\n.\r\n");
                oPeer.Expect("REQU", "EUR A", "EUR B", ".");
                // The login event is already set once REQU has gone out.
                Assert.True(oServer.m_oServerLoginedEvent.WaitOne(0));
                CQuotesInstrument oYen = Assert.Single(Program.m_arQuotesInstruments, o => o.sName == "JPY");
                Assert.Equal('B', oYen.cField);
                Assert.Equal(2, oYen.nPrecisionDigits);
                Assert.Equal("Yen", oYen.sDescription);
                Assert.False(oYen.bIsSubscribed);
                CQuotesInstrument oAsk = Program.GetInstrument("EUR", 'A'), oBid = Program.GetInstrument("EUR", 'B');
                Assert.True(oAsk.bIsSubscribed && oBid.bIsSubscribed);
                Assert.Equal("FX", oAsk.sType);
                Assert.Equal(22, oAsk.m_arSymbols.Count);

                oPeer.Send("OK\r\n");
                oPeer.Expect("ELST");
                // Per the asserts, the fields are the value's time and date (day/month/year), then
                // open, high, low and current value, then the times of the high and the low.
                oPeer.Send("EUR A 0 13:22:48 13/12/2026 1.0900 1.1000 1.0800 1.0952 0 10:01:02 13/12/2026 09:03:04 13/12/2026\r\n" +
                           "EUR B 0 13:22:48 13/12/2026 1.0898 1.0998 1.0798 1.0950 0 10:01:02 13/12/2026 09:03:04 13/12/2026\r\n.\r\n");
                // STAR follows the handling of the ELST reply, so the values are in place once it
                // arrives.
                oPeer.Expect("STAR");
                Assert.Equal(new DateTime(2026, 12, 13, 13, 22, 48), oBid.dtValueTime);
                Assert.Equal(1.0950f, oBid.fValue);
                Assert.Equal(1.0898f, oBid.fOpen);
                Assert.Equal(1.0998f, oBid.fHigh);
                Assert.Equal(1.0798f, oBid.fLow);
                Assert.Equal(new DateTime(2026, 12, 13, 10, 1, 2), oBid.dtHighValueTime);
                Assert.Equal(new DateTime(2026, 12, 13, 9, 3, 4), oBid.dtLowValueTime);

                // a tick above the day's high moves the high and its time; the tick chart's
                // instrument keeps the tick
                oPeer.Send("EUR B 13:22:50 13/12/2026 1.1001 7\r\n");
                // A tick is handled on the client's receive path, so the test waits for its volume
                // to appear.
                WaitUntil(() => oBid.fTickVolume == 7);
                Assert.Equal(1.1001f, oBid.fValue);
                // The earlier value 1.0950 moves to fLastValue.
                Assert.Equal(1.0950f, oBid.fLastValue);
                Assert.Equal(1.1001f, oBid.fHigh);
                Assert.Equal(new DateTime(2026, 12, 13, 13, 22, 50), oBid.dtHighValueTime);
                Assert.Equal(1.1001f, Assert.Single(oBid.mTickHistory).fValue);

                // Stopping sends STOP, waits for its OK and then sends QUIT.
                oServer.Stop();
                oPeer.Expect("STOP");
                oPeer.Send("OK\r\n");
                oPeer.Expect("QUIT");
            }
        }

        /// <summary>
        /// A news server on the peer, logged in for Russian news up to its history request.
        /// </summary>
        private static CNewsServer StartNews(CScriptedPeer oPeer)
        {
            // The news client takes only two addresses.
            Program.m_config.NewsServerPrimaryIP = Program.m_config.NewsServerSecondaryIP = "127.0.0.1";
            Program.m_config.NewsServerPrimaryIPPort = Program.m_config.NewsServerSecondaryIPPort = oPeer.m_nPort;
            // With English news off, the client asks for language=rus.
            Program.m_config.EnglishNews = false;
            CNewsServer oServer = new CNewsServer(Program.m_oClient.oAccount);
            oServer.Start();
            oPeer.Accept();
            oPeer.Send("OK news stand-in\r\n");
            oPeer.Expect("USER anonymous 123");
            oPeer.Send("OK\r\n");
            oPeer.Expect("OPT language=rus");
            oPeer.Send("OK\r\n");
            oPeer.Expect("LOPT");
            // The max-headers value from the LOPT reply becomes the count in the HISN request.
            oPeer.Send("max-headers=30\r\n.\r\n");
            oPeer.Expect("HISN 30");
            return oServer;
        }

        [Fact]
        public void NewsHistoryPushedLinesAndExtendedTextFillTheNews()
        {
            NewSession();
            using (CScriptedPeer oPeer = new CScriptedPeer())
            {
                // StartNews returns with the HISN reply still due. Its rows read as ID, time, date
                // (day.month.year), red flag, extended flag and text.
                CNewsServer oServer = StartNews(oPeer);
                // the oldest first: the list shows the newer one at the top
                oPeer.Send("0000000001 09:05:00 12.12.2026 0 1 Second headline\r\n0000000002 13:22:48 13.12.2026 1 1 Евро стабилен\r\n.\r\n");
                oPeer.Expect("STAR");
                // The list keeps the order of arrival, so ID 2, sent last, sits at index 1.
                Assert.Equal(2, oServer.m_arNews.Count);
                CNews oFirst = oServer.m_arNews[1];
                Assert.Equal(2, oFirst.nID);
                Assert.Equal("Евро стабилен", oFirst.sText);
                Assert.Equal(new DateTime(2026, 12, 13, 13, 22, 48), oFirst.dtDateTime);
                // Flags "1 1" set both red and extended, and the first row's "0 1" leaves red off.
                Assert.True(oFirst.bRed && oFirst.bExtended);
                Assert.False(oServer.m_arNews[0].bRed);

                // the top row opens its own news in full
                using (MainForm oForm = new MainForm())
                {
                    Program.m_oNewsServer = oServer;
                    oForm.Show();
                    ((TabControl)oForm.Controls.Find("tabControl", true)[0]).SelectedTab = oForm.NewsPage;
                    // The list shows the newest item first, so row 0 holds ID 2.
                    oForm.UpdateNewsList();
                    ListView oList = (ListView)oForm.Controls.Find("newsListView", true)[0];
                    Assert.Equal("Евро стабилен", oList.Items[0].SubItems[1].Text);
                    // Selecting a row makes the client send STOP, wait for OK, ask GET for the
                    // row's ID, and send STAR once the text has arrived.
                    oList.Items[0].Selected = true;
                    oPeer.Expect("STOP");
                    oPeer.Send("OK\r\n");
                    oPeer.Expect("GET 2");
                    oPeer.Send("2\r\nFull text line 1\r\nFull text line 2\r\n.\r\n");
                    oPeer.Expect("STAR");
                    // The reply's lines after the echoed ID are joined without separators, the
                    // closing "." included.
                    Assert.Equal("Full text line 1Full text line 2.", oServer.m_sExtendedNews);
                    Assert.True(oFirst.m_bReaded);
                }
                Program.m_oNewsServer = null;

                // "I" inserts and "D" deletes by ID, and the text follows the flags without a
                // space. ID 3 is added, ID 1 is removed, and two items remain.
                oPeer.Send("I 0000000003 13:22:49 13.12.2026 0 0Pushed headline\r\nD 0000000001 09:05:00 12.12.2026 0 0Second headline\r\n");
                WaitUntil(() => oServer.m_arNews.Count == 2 && oServer.m_arNews[0].nID == 3);
                Assert.Equal("Pushed headline", oServer.m_arNews[0].sText);
                // The existing item object survives the pushed changes.
                Assert.Same(oFirst, oServer.m_arNews[1]);

                oServer.Stop();
                oPeer.Expect("STOP");
                oPeer.Send("OK\r\n");
                oPeer.Expect("QUIT");
            }
        }

        /// <summary>
        /// The server closes the connection in the middle of a message: the client connects
        /// anew and greets again.
        /// </summary>
        private static void CloseMidMessageAndExpectReconnect(CScriptedPeer oPeer, string sPart, string sUser)
        {
            // Reconnects are allowed only inside this helper, and callers set the flag back
            // afterwards.
            Program.m_bExit = false;
            oPeer.Send(sPart);
            // The pause lets the client receive the partial line before the connection drops.
            Thread.Sleep(200);
            oPeer.Close();
            WaitUntil(oPeer.Pending);
            oPeer.Accept();
            // The expected USER line proves the client logged in again from the start.
            oPeer.Send("OK stand-in\r\n");
            oPeer.Expect(sUser);
        }

        /// <summary>
        /// The quotes server's tick history of .NQ for one field: the STOP, the last tick, then
        /// the STOP before the request for the three minutes up to it.
        /// </summary>
        private static void AskTickHistory(CScriptedPeer oPeer, string sField)
        {
            oPeer.Expect("STOP");
            oPeer.Send("OK\r\n");
            // A count of 1 asks for the last tick only.
            oPeer.Expect("HISN", ".NQ " + sField + " 1", ".");
            oPeer.Send(".NQ " + sField + " 13:22:48 13/12/2026 1.0950\r\n.\r\n");
            oPeer.Expect("STOP");
            oPeer.Send("OK\r\n");
            // The range runs three minutes back from the last tick's time: 13:22:48 becomes
            // 13:19:48.
            oPeer.Expect("HIST", ".NQ " + sField + " 13:19:48 13/12/2026 13:22:48 13/12/2026", ".");
        }

        [Fact]
        public void QuotesTickHistoryKeepsItsFirstChunkAndGoesOnAfterEmptyOrBadReplies()
        {
            NewSession();
            using (CScriptedPeer oPeer = new CScriptedPeer())
            {
                Program.m_config.TickerServerPrimaryIP = Program.m_config.TickerServerSecondaryIP = Program.m_config.TickerServerThirdIP = "127.0.0.1";
                Program.m_config.TickerServerPrimaryIPPort = Program.m_config.TickerServerSecondaryIPPort = Program.m_config.TickerServerThirdIPPort = oPeer.m_nPort;
                CQuotesServer oServer = new CQuotesServer();
                oServer.Start();
                oPeer.Accept();
                // Field A is fetched first, then B.
                oServer.UpdateTickHistory(".NQ");
                AskTickHistory(oPeer, "A");
                // no tick lines while the field B is still to fetch: B is asked next
                oPeer.Send(".\r\n");
                AskTickHistory(oPeer, "B");
                // the whole reply in one chunk, its first line unreadable
                oPeer.Send(".NQ B xx yy 1\r\n.NQ B 13:20:00 13/12/2026 1.0940\r\n.\r\n");
                oPeer.Expect("STAR");
                // The unreadable first line is dropped, so only the 1.0940 tick is kept.
                Assert.Equal(1.0940f, Assert.Single(Program.GetInstrument(".NQ", 'B').mTickHistory).fValue);

                // the window asks again while a reply is coming in: the reply ends at its "." line
                // though the OK of the window's STOP follows it
                oServer.UpdateTickHistory(".NQ");
                AskTickHistory(oPeer, "A");
                // A partial reply is sent, so the next request arrives while the client is still
                // reading.
                oPeer.Send(".NQ A 13:20:00 13/12/2026 1.0951\r\n");
                Thread.Sleep(300);
                oServer.UpdateTickHistory(".NQ");
                oPeer.Expect("STOP");
                // "." ends the reply, and the OK in the same write answers the new STOP.
                oPeer.Send(".\r\nOK\r\n");
                AskTickHistory(oPeer, "B");
                oPeer.Send(".\r\n");
                oPeer.Expect("STAR");

                CloseMidMessageAndExpectReconnect(oPeer, ".NQ B 13:22", "USER anonymous demo1");
                // The flag is set back before Stop, so the closing connection does not reconnect.
                Program.m_bExit = true;
                oServer.Stop();
            }
        }

        [Fact]
        public void HistoryRequestsWaitForTheLoginAndGoOutOneAtATime()
        {
            NewSession();
            ChartRulesTests.NewChart(10);
            using (CScriptedPeer oPeer = new CScriptedPeer())
            {
                Program.m_config.HistoryServerPrimaryIP = Program.m_config.HistoryServerSecondaryIP = Program.m_config.HistoryServerThirdIP = "127.0.0.1";
                Program.m_config.HistoryServerPrimaryIPPort = Program.m_config.HistoryServerSecondaryIPPort = Program.m_config.HistoryServerThirdIPPort = oPeer.m_nPort;
                CHistoryServer oServer = new CHistoryServer();
                oServer.Start();
                oPeer.Accept();
                CSymbol oSymbol = Program.GetSymbol("EUR", 'B', "H");
                // Both requests are queued before the login. They go out after OPT, one at a time.
                oServer.RequestData(oSymbol, 10);
                oServer.RequestData(oSymbol, new DateTime(2026, 12, 13, 9, 0, 0), new DateTime(2026, 12, 13, 12, 0, 0));
                oPeer.Send("OK history stand-in\r\n");
                oPeer.Expect("USER anonymous demo1");
                oPeer.Send("OK\r\n");
                oPeer.Expect("OPT", "keepalive=0", ".");
                oPeer.Send("OK\r\n");
                oPeer.Expect("HISN", "EUR B H 10", ".");
                // The second request waits until the first reply has ended.
                Assert.Null(oPeer.TryReadLine(500));
                // no candles while the chart shown has no source symbol: the next request goes out
                oPeer.Send(".\r\n");
                oPeer.Expect("HIST", "EUR B H 09:00:00 13/12/2026 12:00:00 13/12/2026", ".");

                CloseMidMessageAndExpectReconnect(oPeer, "EUR B H 10:00:00 13/12/2026 1.09", "USER anonymous demo1");
                Program.m_bExit = true;
                oServer.Stop();
            }
        }

        [Fact]
        public void NewsSkipsAnUpdateOfAnUnknownItemAndReconnectsWhenClosedMidLine()
        {
            NewSession();
            using (CScriptedPeer oPeer = new CScriptedPeer())
            {
                CNewsServer oServer = StartNews(oPeer);
                // An empty history reply still leads to STAR.
                oPeer.Send(".\r\n");
                oPeer.Expect("STAR");

                // The update for the unknown ID 9 is skipped, while the insert of ID 3 still goes
                // through.
                oPeer.Send("U 0000000009 13:22:49 13.12.2026 0 0Changed headline\r\nI 0000000003 13:22:49 13.12.2026 0 0Pushed headline\r\n");
                WaitUntil(() => oServer.m_arNews.Count == 1);
                Assert.Equal(3, oServer.m_arNews[0].nID);

                CloseMidMessageAndExpectReconnect(oPeer, "I 0000000004 13:22", "USER anonymous 123");
                Program.m_bExit = true;
                oServer.Stop();
            }
        }
    }
}
