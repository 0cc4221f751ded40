/*
 * Runs a line-based TCP client for a news feed. Connect resolves a primary and a secondary host
 * into a pool of endpoints and connects to one picked at random. Start then posts an asynchronous
 * receive whose callback drives a state machine: each reply moves SERVER_STATE through login
 * (USER), language option (OPT), option list (LOPT), history (HISN) and the live stream (STAR),
 * and STOP/GET fetch one item's extended text. Parsed items are kept newest-first in m_arNews, and
 * the main form is told to redraw through Invoke. Socket errors, zero-byte reads and failed sends
 * reconnect by resetting to CONNECT and calling Start again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using CustumisationsM;

namespace BrameRo
{
    /// <summary>
    /// Holds one connection to the news server for one account. All protocol progress lives in
    /// m_nState: each outgoing command sets it, and ReceiveCallback reads it so the next reply is
    /// interpreted as the answer to that command.
    /// </summary>
    public class CNewsServer : CServer
    {
        CAccount m_oAccount;
        /// <summary>
        /// Item whose extended text was requested by ShowExtendedNews. Its id builds the GET
        /// command and locates the start of the GET reply.
        /// </summary>
        CNews m_oGetExtendedNews;
        /// <summary>
        /// Current items, newest first. History rows are appended in arrival order, and streamed
        /// inserts go to index 0. The list is changed on the receive callback thread.
        /// </summary>
        public List<CNews> m_arNews;
        /// <summary>
        /// Static, so one ticker is shared by every instance. Each place that replaces or stops it
        /// disposes the old one first and nulls the field.
        /// </summary>
        static System.Threading.Timer m_oKeepAliveTicker;
        /// <summary>
        /// True from sending STAR until the OK to STOP arrives or a reconnect happens.
        /// StartNewsStream uses it to avoid a second STAR, and Stop uses it to choose between STOP
        /// and QUIT.
        /// </summary>
        bool m_bIsStarted;
        SERVER_STATE m_nState;
        /// <summary>
        /// Greeting text with its first three characters removed, stored when the greeting contains
        /// OK.
        /// </summary>
        string m_sServerIdentificationString;
        /// <summary>
        /// Taken from the max-headers line of the LOPT reply.
        /// </summary>
        int m_nMaxHeaders;
        /// <summary>
        /// Body of the last fetched extended item with all CRLF pairs removed. It is set just
        /// before ShowNewsForm is invoked.
        /// </summary>
        public string m_sExtendedNews = "";
        /// <summary>
        /// Raw text of the latest chunk as first decoded, before any extra blocking reads are
        /// appended to the local copy.
        /// </summary>
        public string m_sReceiveBuffer;
        /// <summary>
        /// CONNECT waits for the greeting, CONNECTED for the USER reply, USER_LOGINED for the OPT
        /// reply, SET_OPT_OK for the option list, GET_HISN for history and NEWS_STREAM for pushed
        /// rows. NOT_CONNECTED, USER_NOT_LOGINED, SET_OPT_BAD and READY have no case in
        /// ReceiveCallback, so replies that arrive in those states are ignored.
        /// </summary>
        private enum SERVER_STATE
        {
            CONNECT,
            NOT_CONNECTED,
            CONNECTED,
            USER_NOT_LOGINED,
            USER_LOGINED,
            SET_OPT_OK,
            SET_OPT_BAD,
            GET_HISN,
            READY,
            STOP_NEWS_STREAM,
            NEWS_STREAM,
            QUIT,
            GET_EXTENDED_STOP,
            GET_EXTENDED
        };
        /// <summary>
        /// Only stores the account and creates an empty list. No socket is opened until Start.
        /// </summary>
        public CNewsServer(CAccount oAccount)
        {
            m_oAccount = oAccount;
            m_bIsStarted = false;
            m_arNews = new List<CNews>();
        }
        ~CNewsServer()
        {
        }
        /// <summary>
        /// Marshals a list refresh onto the main form's thread. The call is made only when
        /// InvokeRequired is true, so nothing happens on the UI thread itself or without a form.
        /// Invoke is synchronous, so the receive thread waits for the redraw.
        /// </summary>
        void UpdateNewsList()
        {
            if ((Program.m_oMainForm != null) && (Program.m_oMainForm.InvokeRequired))
            {
                Program.m_oMainForm.Invoke(new UpdateNewsListDelegate(Program.m_oMainForm.UpdateNewsList), new Object[0]);
            }
        }
        delegate void UpdateNewsListDelegate();

        /// <summary>
        /// Same marshalling as UpdateNewsList, used once extended text is ready in m_sExtendedNews.
        /// </summary>
        void ShowNewsForm()
        {
            if ((Program.m_oMainForm != null) && (Program.m_oMainForm.InvokeRequired))
            {
                Program.m_oMainForm.Invoke(new ShowNewsFormDelegate(Program.m_oMainForm.ShowNewsForm), new Object[] { });
            }
        }
        delegate void ShowNewsFormDelegate();

        /// <summary>
        /// Appends CRLF, encodes the text as ASCII and sends it synchronously. Callers never see a
        /// failure: a SocketException triggers Reconnect, and any other exception is reported
        /// through Program.ExceptionMessage and swallowed.
        /// </summary>
        void SendString(string sData)
        {
            try
            {
                sData += "\r\n";
                byte[] arDatagram = System.Text.Encoding.ASCII.GetBytes(sData);
                m_oSocket.Send(arDatagram, sData.Length, SocketFlags.None);
            }
            catch (SocketException)
            {
                // sData already carries CRLF here. A failing QUIT therefore does not start a new
                // session while shutting down.
                if (sData != "QUIT\r\n")
                {
                    Reconnect();
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Completion handler for every BeginReceive. It decodes one chunk, handles it according to
        /// m_nState, then posts the next receive on the same buffer. Paths that return early skip
        /// that step: Reconnect calls Start, which posts a fresh receive on the new socket, and
        /// QUIT ends listening.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject oState = (StateObject)ar.AsyncState;
            try
            {
                if (oState.m_oSocket.Connected)
                {
                    int nCount = oState.m_oSocket.EndReceive(ar);
                    // Zero bytes means the peer closed the connection.
                    if (nCount == 0)
                    {
                        Reconnect();
                        return;
                    }
                    if (nCount > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(Program.m_oEncoding.GetString(
                            oState.m_arBuffer, 0, nCount));
                        String sReceive = sb.ToString();
                        m_sReceiveBuffer = sReceive;
                        // Replies are matched by substring. A chunk containing OK counts as
                        // success even if it also contains BAD, and a chunk with neither leaves
                        // the state unchanged.
                        switch (m_nState)
                        {
                            case SERVER_STATE.CONNECT:
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    m_nState = SERVER_STATE.CONNECTED;
                                    // Example: a greeting of "OK srv\r\n" stores "srv\r\n".
                                    m_sServerIdentificationString = sReceive.Substring(3);
                                    // REAL and BUKA accounts log in as real; every other account
                                    // type logs in as anonymous.
                                    if ((m_oAccount.nType == ACCOUNT_TYPE.REAL) || 
                                        (m_oAccount.nType == ACCOUNT_TYPE.BUKA))
                                    {
                                        SendString("USER real 123");
                                    }
                                    else
                                    {
                                        SendString("USER anonymous 123");
                                    }
                                }
                                else if (sReceive.IndexOf("BAD") > -1)
                                {
                                    m_nState = SERVER_STATE.NOT_CONNECTED;
                                }
                                break;
                            case SERVER_STATE.CONNECTED:
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    m_nState = SERVER_STATE.USER_LOGINED;
                                    // In the Russian UI, rus_eng is requested when both feeds are
                                    // enabled, eng when only English is, and rus otherwise,
                                    // including when neither is set. Any other UI language always
                                    // requests eng.
                                    if (Config.LanguageID == (int)Custumisation.Lang.Russian)
                                    {
                                        if (Program.m_config.EnglishNews && Program.m_config.RussianNews)
                                        {
                                            SendString("OPT language=rus_eng");
                                        }
                                        else if (Program.m_config.EnglishNews)
                                            {
                                                SendString("OPT language=eng");
                                            }
                                            else
                                            {
                                                SendString("OPT language=rus");
                                            }
                                    }
                                    else
                                    {
                                        SendString("OPT language=eng");
                                    }
                                }
                                else if (sReceive.IndexOf("BAD") > -1)
                                {
                                    m_nState = SERVER_STATE.USER_NOT_LOGINED;
                                }
                                break;
                            case SERVER_STATE.USER_LOGINED:
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    // Disposing the earlier ticker keeps a single HELO timer
                                    // across reconnects and option changes. The new ticker first
                                    // fires after 10,000 ms and then every 10,000 ms.
                                    if (m_oKeepAliveTicker != null)
                                    {
                                        m_oKeepAliveTicker.Dispose();
                                        m_oKeepAliveTicker = null;
                                    }
                                    //Setting the Session.
                                    //KeepAlive timer started.
m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback),
    null, 10 * 1000, 10 * 1000);
                                    m_nState = SERVER_STATE.SET_OPT_OK;
                                    SendString("LOPT");
                                }
                                else if (sReceive.IndexOf("BAD") > -1)
                                {
                                    m_nState = SERVER_STATE.SET_OPT_BAD;
                                }
								break;
                            case SERVER_STATE.SET_OPT_OK:
                                // Each option row is name=value followed by CR. The last character
                                // is dropped to remove the CR, and the "." and OK terminators are
                                // skipped. Only max-headers is kept, for example
                                // "max-headers=50\r" sets 50.
                                string[] rows = sReceive.Split('\n');
                                foreach (string sRow in rows)
                                {
                                    if (sRow.Length == 0)
                                        continue;
									string sOption = sRow.Substring(0, sRow.Length - 1);
                                    if ((sOption == ".") || (sOption == "OK") )
                                        continue;
									string[] sOpt = sOption.Split('=');
									string sName = sOpt[0];
									string sValue = sOpt[1];
                                    if (sName == "max-headers")
                                    {
                                        m_nMaxHeaders = Convert.ToInt32(sValue);
                                    }
								}
                                // Signals m_oServerLoginedEvent once the option list has been
                                // read, before history is requested.
                                m_oServerLoginedEvent.Set();
                                // Asks for the configured number of history items. The reply is
                                // parsed in the GET_HISN case.
                                SendString("HISN " + Program.m_config.NewsHistoryLenght.ToString());
                                m_nState = SERVER_STATE.GET_HISN;
								break;
                            case SERVER_STATE.NEWS_STREAM:
                                // A bare OK, such as the reply to STAR, carries no rows.
                                if (sReceive == "OK\r\n")
                                    break;
                                // A chunk can end in the middle of a row. Blocking reads of up to
                                // 5000 bytes are appended until the text ends in CRLF; a zero-byte
                                // read reconnects and returns without posting another receive.
                                while ((sReceive[sReceive.Length - 1] != '\n') ||
                                    (sReceive[sReceive.Length - 2] != '\r'))
                                {
                                    byte[] arMore = new byte[5000];
                                    int nMoreCount = m_oSocket.Receive(arMore);
                                    if (nMoreCount == 0)
                                    {
                                        Reconnect();
                                        return;
                                    }
                                    StringBuilder sbMore = new StringBuilder();
                                    sbMore.Append(
                                        Program.m_oEncoding.GetString(
                                                    arMore, 0, nMoreCount));
                                    sReceive = sReceive + sbMore.ToString();
                                }

                                // This loop runs exactly once: it breaks after the single pass
                                // over the rows.
                                while (true)
                                {
                                    string[] arRows = sReceive.Split('\n');
                                    foreach (string sRow in arRows)
                                    {
                                        if (sRow.Length == 0)
                                            continue;
                                        string sOption = sRow.Substring(0, sRow.Length - 1);
                                        if ((sOption == ".") || (sOption == "OK"))
                                        {
                                            continue;
                                        }

                                        // Stream rows start with an action character and a
                                        // separator, so the 34-character header is characters 2 to
                                        // 35 and the message starts at 36. The length minus 37
                                        // drops the trailing CR: a 50-character row gives
                                        // Substring(36, 13). Space-split header fields are id,
                                        // time, date, red flag and extended flag.
                                        char nNewsState = sRow[0];
                                        string sHeader = sRow.Substring(2, 34);
                                        String sMessage = sRow.Substring(36, sRow.Length - 37);
                                        string[] sHeaderParts = sHeader.Split(' ');
                                        int nID = Convert.ToInt32(sHeaderParts[0]);
                                        string sTime = sHeaderParts[1];
                                        string sDate = sHeaderParts[2];
                                        bool bRed;
                                        // A flag is true only for the exact value 1; any other
                                        // number gives false.
                                        if (Convert.ToInt32(sHeaderParts[3]) == 1)
                                        {
                                            bRed = true;
                                        }
                                        else
                                        {
                                            bRed = false;
                                        }
                                        bool bExtended;
                                        if (Convert.ToInt32(sHeaderParts[4]) == 1)
                                        {
                                            bExtended = true;
                                        }
                                        else
                                        {
                                            bExtended = false;
                                        }
                                        // Date and time are joined as "date time" and parsed with
                                        // Russian culture rules.
                                        CultureInfo provider = new CultureInfo("ru-RU");
                                        DateTime dtDateTime = Convert.ToDateTime(sDate + " " + sTime, provider);
                                        switch (nNewsState)
                                        {
                                            case 'I':
                                                CNews oAddedNews = new CNews(nID, sMessage, dtDateTime, bRed, bExtended);
                                                m_arNews.Insert(0, oAddedNews);
                                                break;
                                            case 'D':
                                                CNews oDeletedNews = GetNewsByID(nID);
                                                m_arNews.Remove(oDeletedNews);
                                                break;
                                            case 'U':
                                                CNews oUpdatedNews = GetNewsByID(nID);
                                                if (oUpdatedNews == null)
                                                    break;
                                                oUpdatedNews.sText = sMessage;
                                                oUpdatedNews.dtDateTime = dtDateTime;
                                                oUpdatedNews.bRed = bRed;
                                                oUpdatedNews.bExtended = bExtended;
                                                break;
                                        }
                                    }
                                    // The form is refreshed once per chunk, after all rows have
                                    // been applied.
                                    UpdateNewsList();
                                    break;
                                }
                                break;
                            case SERVER_STATE.GET_HISN:
                                // History can also span several reads, so it is completed to a
                                // final CRLF the same way as stream chunks.
                                while ((sReceive[sReceive.Length - 1] != '\n') ||
                                    (sReceive[sReceive.Length - 2] != '\r'))
                                {
                                    byte[] arMore = new byte[5000];
                                    int nMoreCount = m_oSocket.Receive(arMore);
                                    if (nMoreCount == 0)
                                    {
                                        Reconnect();
                                        return;
                                    }
                                    StringBuilder sbMore = new StringBuilder();
                                    sbMore.Append(
                                        Program.m_oEncoding.GetString(
                                                    arMore, 0, nMoreCount));
                                    sReceive = sReceive + sbMore.ToString();
                                }
                                    // The history reply replaces the whole list. Rows have no
                                    // action prefix, so the header is the first 34 characters and
                                    // the message starts at 35, again dropping the trailing CR.
                                    // Rows are appended, so the list keeps the server's order.
                                    m_arNews.Clear();
                                    string[] arHistoryRows = sReceive.Split('\n');
                                    foreach (string sRow in arHistoryRows)
                                    {
                                        if (sRow.Length == 0)
                                            continue;
                                        string sOption = sRow.Substring(0, sRow.Length - 1);
                                        if ((sOption == ".") || (sOption == "OK"))
                                            continue;
                                        string sHeader = sRow.Substring(0, 34);
                                        string sMessage = sRow.Substring(35, sRow.Length - 36);
                                        string[] sHeaderParts = sHeader.Split(' ');
                                        int nID = Convert.ToInt32(sHeaderParts[0]);
                                        string sTime = sHeaderParts[1];
                                        string sDate = sHeaderParts[2];
                                        bool bRed;
                                        if (Convert.ToInt32(sHeaderParts[3]) == 1)
                                        {
                                            bRed = true;
                                        }
                                        else
                                        {
                                            bRed = false;
                                        }
                                        bool bExtended;
                                        if (Convert.ToInt32(sHeaderParts[4]) == 1)
                                        {
                                            bExtended = true;
                                        }
                                        else
                                        {
                                            bExtended = false;
                                        }

CultureInfo provider = new CultureInfo("ru-RU");
DateTime dtDateTime = Convert.ToDateTime(sDate + " " + sTime, provider);
	CNews oNews = new CNews(nID, sMessage, dtDateTime, bRed, bExtended);
    m_arNews.Add(oNews);
}
// READY lasts only briefly: StartNewsStream sends STAR when no stream is running and switches to
// NEWS_STREAM.
UpdateNewsList();
m_nState = SERVER_STATE.READY;
StartNewsStream();
break;
                            // Reply to STOP from StopNewsStream. A reply without OK throws; the
                            // catch below reports it, and the receive is still posted again.
                            case SERVER_STATE.STOP_NEWS_STREAM:
                                if (sReceive.IndexOf("OK") == -1)
                                {
                                    throw new Exception("STOP ERROR");
                                }
                                m_bIsStarted = false;
                                m_nState = SERVER_STATE.READY;
                                break;
                            // The stream was paused by ShowExtendedNews. On OK, GET asks for the
                            // chosen item, and its reply is handled in GET_EXTENDED.
                            case SERVER_STATE.GET_EXTENDED_STOP:
                                if (sReceive.IndexOf("OK") == -1)
                                {
                                    throw new Exception("STOP ERROR");
                                }
                                m_bIsStarted = false;
                                m_nState = SERVER_STATE.GET_EXTENDED;
                                SendString("GET " + m_oGetExtendedNews.nID.ToString());
                                break;
                            // Waits for a complete reply, then skips ahead to the first occurrence
                            // of the item's id. Everything up to the next CRLF is dropped, and all
                            // CRLFs are removed. Example: id 12 and "12 hdr\r\nbody\r\n" gives
                            // nSeek 0, then 6, then "\r\nbody\r\n", and finally "body".
                            // m_bIsStarted was cleared, so StartNewsStream sends STAR again.
                            case SERVER_STATE.GET_EXTENDED:
                                while ((sReceive[sReceive.Length - 1] != '\n') ||
                                    (sReceive[sReceive.Length - 2] != '\r'))
                                {
                                    byte[] arMore = new byte[5000];
                                    int nMoreCount = m_oSocket.Receive(arMore);
                                    if (nMoreCount == 0)
                                    {
                                        Reconnect();
                                        return;
                                    }
                                    StringBuilder sbMore = new StringBuilder();
                                    sbMore.Append(
                                        Program.m_oEncoding.GetString(
                                                    arMore, 0, nMoreCount));
                                    sReceive = sReceive + sbMore.ToString();
                                }
                                    int nSeek = sReceive.IndexOf(m_oGetExtendedNews.nID.ToString());
                                    sReceive = sReceive.Substring(nSeek, sReceive.Length - nSeek);

                                    nSeek = sReceive.IndexOf("\r\n");
                                    sReceive = sReceive.Substring(nSeek, sReceive.Length - nSeek);
                                    sReceive = sReceive.Replace("\r\n", "");
                                    m_sExtendedNews = sReceive;
                                    ShowNewsForm();
                                    m_nState = SERVER_STATE.READY;
                                    StartNewsStream();
                                break;
                            // Reply to the STOP sent by Stop. The ticker is stopped; on OK, QUIT
                            // is sent and the receive side is shut. Returning skips posting
                            // another receive.
                            case SERVER_STATE.QUIT:
                                if (m_oKeepAliveTicker != null)
                                {
                                    m_oKeepAliveTicker.Dispose();
                                    m_oKeepAliveTicker = null;
                                }
                                if (sReceive.IndexOf("OK") == -1)
                                {
                                    throw new Exception("STOP ERROR");
                                }
                                SendString("QUIT");
                                m_oSocket.Shutdown(SocketShutdown.Receive);
                                return;
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // Socket errors from EndReceive or the blocking reads reconnect. Returning keeps
                // the old socket from being armed again.
                Reconnect();
                return;
            }
            catch (Exception e)
            {
                // Other failures, including STOP ERROR and row parsing errors, are reported, and
                // the code below still posts the next receive.
                Program.ExceptionMessage(e);
            }
            try
            {
                // The state check keeps a quitting session from listening further.
                if ((m_nState != SERVER_STATE.QUIT) && (oState.m_oSocket.Connected))
                {
                    oState.m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize,
                        SocketFlags.None, new AsyncCallback(ReceiveCallback), oState);
                }
            }
            catch (SocketException)
            {
                Reconnect();
            }
        }
        /// <summary>
        /// Linear search by id; returns the first match or null.
        /// </summary>
        CNews GetNewsByID(int nNewsID)
        {
            foreach (CNews oNews in m_arNews)
            {
                if (oNews.nID == nNewsID)
                {
                    return oNews;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Marks the client's account as logged in. STAR is sent only when no stream is running,
        /// but the state becomes NEWS_STREAM either way so pushed rows are parsed.
        /// </summary>
        void StartNewsStream()
        {
            try
            {
                Program.m_oClient.oAccount.IsLogined = true;
                if (!m_bIsStarted)
                {
                    SendString("STAR");
                    m_bIsStarted = true;
                }
                m_nState = SERVER_STATE.NEWS_STREAM;
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Sends STOP only while the stream runs. m_bIsStarted is cleared later, when the OK reply
        /// arrives in STOP_NEWS_STREAM.
        /// </summary>
        void StopNewsStream()
        {
            try
            {
                if (m_bIsStarted)
                {
                    SendString("STOP");
                    m_nState = SERVER_STATE.STOP_NEWS_STREAM;
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Connect blocks until a socket is connected, then the first receive is posted with a
        /// fresh StateObject. m_nState is not set here: a first start relies on the field's
        /// default, CONNECT, and Reconnect sets CONNECT before calling Start.
        /// </summary>
        public override void Start()
        {
            try
            {
                Connect();

                StateObject oState = new StateObject();
                oState.m_oSocket = m_oSocket;
                m_oSocket.BeginReceive(
                    oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None,
                    new AsyncCallback(ReceiveCallback), oState);
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Disposes the ticker. While a stream runs, it sends STOP and waits in QUIT so
        /// ReceiveCallback sends QUIT after the OK. Otherwise it sends QUIT and shuts the receive
        /// side at once. Nothing is sent when no socket exists.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }
                if (m_oSocket == null)
                    return;
                if (m_bIsStarted)
                {
                    SendString("STOP");
                    m_nState = SERVER_STATE.QUIT;
                }
                else
                {
                    SendString("QUIT");
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                }
                return;
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Runs on a timer thread every ten seconds. A failed send goes through SendString, so it
        /// also reconnects.
        /// </summary>
        public void KeepAliveCallback(object stateInfo)
        {
            SendString("HELO");
        }
        /// <summary>
        /// Does nothing while the program is exiting. Otherwise it stops the ticker, closes the
        /// socket ignoring errors, resets to CONNECT with the stream marked stopped, and calls
        /// Start. Start blocks inside Connect until a new connection exists.
        /// </summary>
        void Reconnect()
        {
            if (Program.m_bExit == true)
                return;
            Program.Log("News server reconnect");
            try
            {
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }
                m_oSocket.Shutdown(SocketShutdown.Receive);
                m_oSocket.Close();
            }
            catch (Exception)
            {
            }
            m_nState = SERVER_STATE.CONNECT;
            m_bIsStarted = false;
            Start();
        }

        /// <summary>
        /// Loops until a connection succeeds. Each pass resolves both configured hosts into
        /// endpoints, and a failed resolution just adds none. It then tries endpoints in random
        /// order, dropping each one that fails. When every endpoint has failed, the outer loop
        /// resolves again.
        /// </summary>
        protected override bool Connect()
        {
            while (true)
            {
                m_arHostEndPoints.Clear();
                string sPrimaryHostName = Program.m_config.NewsServerPrimaryIP;
                int nPrimaryPort = Program.m_config.NewsServerPrimaryIPPort;
                try
                {
                    IPHostEntry oPrimaryHostInfo;
                    oPrimaryHostInfo = Dns.GetHostEntry(sPrimaryHostName);
                    foreach (IPAddress oIPAddress in oPrimaryHostInfo.AddressList)
                    {
                        IPEndPoint oEndPoint = new IPEndPoint(oIPAddress, nPrimaryPort);
                        m_arHostEndPoints.Add(oEndPoint);
                    }
                }
                catch (Exception)
                {
                }
                string sSecondaryHostName = Program.m_config.NewsServerSecondaryIP;
                int nSecondaryPort = Program.m_config.NewsServerSecondaryIPPort;
                try
                {
                    IPHostEntry oSecondaryHostInfo;
                    oSecondaryHostInfo = Dns.GetHostEntry(sSecondaryHostName);
                    foreach (IPAddress oIPAddress in oSecondaryHostInfo.AddressList)
                    {
                        IPEndPoint oEndPoint = new IPEndPoint(
                            oIPAddress, nSecondaryPort);
                        m_arHostEndPoints.Add(oEndPoint);
                    }
                }
                catch (Exception)
                {
                }
                if (m_arHostEndPoints.Count == 0)
                {
                    // Polls every 5 seconds until ShowLoseInternetMessage returns true, another
                    // connection has been made, or the program exits, which aborts the thread. If
                    // the pool is still empty afterwards, the connect loop is skipped and
                    // resolution repeats.
                    while (!Program.ShowLoseInternetMessage())
                    {
                        if (Program.m_bSomeoneConnected)
                            break;
                        if (Program.m_bExit == true)
                        {
                            Thread.CurrentThread.Abort();
                            return false;
                        }
                        Thread.Sleep(5000);
                    }
                }
                Program.m_bSomeoneConnected = true;
                // One IPv4 TCP socket is created per resolution pass and used for each endpoint
                // tried in that pass.
                m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                while (m_arHostEndPoints.Count > 0)
                {
                    Random rnd = new Random();
                    // Each attempt picks one of the remaining endpoints at random, using a newly
                    // created Random.
                    int nEndPoint = rnd.Next(0, m_arHostEndPoints.Count);
                    IPEndPoint oEndPoint = m_arHostEndPoints[nEndPoint];
                    try
                    {
                        m_oSocket.Connect(oEndPoint);
                    }
                    catch (Exception)
                    {
                        Program.Log("News server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                        m_arHostEndPoints.Remove(oEndPoint);
                        continue;
                    }
                    while (true)
                    {
                        try
                        {
                            // A zero-length send checks the connection. Native error 10035 retries
                            // after 100 ms, any other socket error drops the endpoint and moves
                            // on, and other exceptions retry after 100 ms. A successful send with
                            // Connected false repeats the check.
                            byte[] oPingBytes = new byte[1];
                            m_oSocket.Send(oPingBytes, 0, SocketFlags.None);
                            if (m_oSocket.Connected == true)
                            {
                                Program.Log("News server connected " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                return true;
                            }
                        }
                        catch (SocketException e)
                        {
                            if (e.NativeErrorCode.Equals(10035))
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                            Program.Log("News server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                            m_arHostEndPoints.Remove(oEndPoint);
                            break;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses the stream and records which item to fetch. The GET is sent from ReceiveCallback
        /// when the STOP reply arrives in GET_EXTENDED_STOP.
        /// </summary>
        public void ShowExtendedNews(CNews oNews)
        {
            SendString("STOP");
            m_nState = SERVER_STATE.GET_EXTENDED_STOP;
            m_oGetExtendedNews = oNews;
        }
        /// <summary>
        /// Sends STOP and rewinds to CONNECTED, so the OK answering STOP is handled as a login
        /// success. The language option is then sent again from the current settings, and the chain
        /// runs back through LOPT, HISN and, because m_bIsStarted is cleared, a new STAR.
        /// </summary>
        public void OnChangeProperties()
        {
            m_bIsStarted = false;
            SendString("STOP");
            m_nState = SERVER_STATE.CONNECTED;
        }
    }
}
