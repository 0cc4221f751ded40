/*
 * Runs the client side of a line-based text protocol with a history server over TCP. It connects
 * to one of several configured hosts and walks a greeting, USER and OPT handshake. It then sends
 * HISN (a candle count) or HIST (a time range) requests and turns each reply into candles on the
 * matching symbol. Receiving is asynchronous: ReceiveCallback is driven by BeginReceive and
 * advances m_nState, which tells it what reply to expect next. Requests made while a reply is
 * outstanding are queued and sent one at a time once the state is READY again, and any socket
 * failure goes through Reconnect, which resets the state and calls Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;


namespace BrameRo
{
    public class CHistoryServer : CServer
    {
        // Перечислимый тип состояний сервера
        private enum SERVER_STATE
        {
            /// <summary>
            /// Each state names the reply awaited next: CONNECT waits for the greeting, CONNECTED
            /// for the answer to USER, USER_LOGINED for the answer to OPT, READY has nothing
            /// outstanding and REQUEST waits for a HISN or HIST reply. NOT_CONNECTED,
            /// USER_NOT_LOGINED and SET_OPT_BAD are set on a BAD answer; the switch has no case for
            /// them, so nothing more is sent from those states.
            /// </summary>
            CONNECT,            // Первый шаг при подключении
            NOT_CONNECTED,      // Сервер не подключен
            CONNECTED,          // Произведена попытка подключения
            USER_NOT_LOGINED,   // Пользователь не подключен
            USER_LOGINED,       // Пользователь подключен
            SET_OPT_BAD,        // Установка опций не пройдена
            READY,              // OPT прошел 
            REQUEST,            // Запрос данных (HIST или HISN)
            QUIT
        }

        /// <summary>
        /// Written both by ReceiveCallback on the receive thread and by the RequestData methods on
        /// whatever thread calls them.
        /// </summary>
        private SERVER_STATE m_nState; // Состояние сервера
        /// <summary>
        /// Set from the greeting after its first three characters, so "OK server 1\r\n" gives
        /// "server 1\r\n" with the line ending kept.
        /// </summary>
        private string m_sServerIdentificationString; // Индентификационная строка
        /// <summary>
        /// Holds only the most recent chunk read by ReceiveCallback; each chunk overwrites it
        /// rather than being appended.
        /// </summary>
        public string m_sReceiveBuffer;
        /// <summary>
        /// Static, so it is shared by every instance; created after the OPT answer and disposed on
        /// reconnect, stop or quit.
        /// </summary>
        private static System.Threading.Timer m_oKeepAliveTicker; // Таймер для отправки HELO
        /// <summary>
        /// Request lines waiting for READY; ReceiveCallback drains the HISN list before it takes
        /// anything from the HIST list.
        /// </summary>
        private List<string> m_arsHisnRequests = new List<string>();
        private List<string> m_arsHistRequests = new List<string>();

        public CHistoryServer()
        {
            m_nState = SERVER_STATE.CONNECT;
            // Connect replaces this socket with a fresh one before any connection is made.
            m_oSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        }
        ~CHistoryServer()
        {
        }
        // Функция передачи строки по сети
        private void SendString(string sData)
        {
            // Определяем пакет с передаваемыми данными     
            try
            {
                //Добавляем в строку признак конца строки.
                sData = sData + "\r\n";
                //Получаем байты через кодировку ASCII.
                Byte[] byData = System.Text.Encoding.ASCII.GetBytes(sData);

                // The byte count equals the string length because ASCII encoding gives one byte
                // per character.
                m_oSocket.Send(byData, sData.Length, SocketFlags.None);
            }
            //обработка исключения нужна 
            //если в момент передачи/приема сервер аварийно завершил работу.
            catch (SocketException)
            {
                // Sending QUIT is part of shutting down, so only failures on other commands start
                // a reconnect.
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
        /// Runs the main form's HistoryDataReceived on its UI thread through a blocking Invoke. The
        /// call is made only when InvokeRequired is true, so calling this from the UI thread itself
        /// does nothing.
        /// </summary>
        private void HistoryDataReceived()
        {
            if (Program.m_oMainForm != null)
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new HistoryDataReceivedDelegate(Program.m_oMainForm.HistoryDataReceived));
                }
        }
        delegate void HistoryDataReceivedDelegate();
        //обратный вызов при приеме данных
        //функция вызывается после получения порции данных
        private void ReceiveCallback(IAsyncResult ar)
        {
            // The StateObject given to BeginReceive carries the socket and the buffer the bytes
            // were written into.
            StateObject state = (StateObject)ar.AsyncState;
            try
            {
                if (state.m_oSocket.Connected)
                {
                    // EndReceive returns the byte count of this chunk; zero means the peer closed
                    // the connection, which is handled as a reconnect.
                    int nReceivedCount = state.m_oSocket.EndReceive(ar);
                    if (nReceivedCount == 0) // Сервер закрыл соединение
                    {
                        Reconnect();
                        return;
                    }
                    if (nReceivedCount > 0)
                    {
                        //преобразуем массив бинарных данных в строковый
                        StringBuilder sb = new StringBuilder();
                        sb.Append(Encoding.ASCII.GetString(state.m_arBuffer, 0, nReceivedCount));
                        string sReceive = sb.ToString();
                        //метод читающий данные в сокете до тех пор
                        //пока он не получит последовательности \r\n.
                        m_sReceiveBuffer = sReceive;
                        // Prices are parsed with en-US so '.' is the decimal separator whatever
                        // the machine's locale.
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US", true);
                        switch (m_nState)
                        {
                            case SERVER_STATE.CONNECT:
                                // The greeting counts as accepted if "OK" appears anywhere in the
                                // chunk; the login then sends USER with the account login.
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    m_nState = SERVER_STATE.CONNECTED;
                                    m_sServerIdentificationString = sReceive.Substring(3);
                                    SendString("USER anonymous " + Program.m_oClient.oAccount.sLogin);
                                }
                                else
                                    if (sReceive.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.NOT_CONNECTED;
                                    }
                                break;
                            // Было отправлено USER
                            case SERVER_STATE.CONNECTED:
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    // The OPT block is three lines: the command, the option
                                    // keepalive=0 and a "." terminator. Its single answer is
                                    // handled in the USER_LOGINED case.
                                    m_nState = SERVER_STATE.USER_LOGINED;
                                    SendString("OPT");
                                    SendString("keepalive=0");
                                    SendString(".");
                                }
                                else
                                    if (sReceive.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.USER_NOT_LOGINED;
                                    }
                                break;
                            // Было отправлено OPT
                            case SERVER_STATE.USER_LOGINED:
                                if (sReceive.IndexOf("OK") > -1)
                                {
                                    // Any earlier ticker is disposed first so a repeated handshake
                                    // does not leave a second timer sending HELO.
                                    if (m_oKeepAliveTicker != null)
                                    {
                                        m_oKeepAliveTicker.Dispose();
                                        m_oKeepAliveTicker = null;
                                    }
                                    // Создаем и запускаем тиккер для выдачи HELO
                                    m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback), null, 10000, 10000);
                                    // The ticker created just above sends HELO 10 s after the OPT
                                    // answer and then every 10 s on a thread-pool thread. Only
                                    // after this is the server READY.
                                    m_nState = SERVER_STATE.READY;
                                }
                                else
                                    if (sReceive.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.SET_OPT_BAD;
                                    }
                                break;
                            // Было отправлено HIST или HISN
                            case SERVER_STATE.REQUEST:
                                // A bare acknowledgement arriving as its own chunk leaves the
                                // state at REQUEST and waits for the next chunk with the data.
                                if (sReceive == "OK\r\n")
                                {
                                    m_nState = SERVER_STATE.REQUEST;
                                    break;
                                }
                                // The reply ends with a line holding only ".". Until the collected
                                // text ends in ".\r\n", more is read with blocking Receive calls
                                // on the same socket; for example chunks "X ... 100\r\n" and
                                // ".\r\n" are joined before parsing.
                                while ((sReceive[sReceive.Length - 1] != '\n') || (sReceive[sReceive.Length - 2] != '\r' || sReceive[sReceive.Length - 3] != '.'))
                                {
                                    byte[] arbyReceiveMessage = new byte[5000];
                                    int size = m_oSocket.Receive(arbyReceiveMessage);
                                    if (size == 0)
                                    {
                                        Reconnect();
                                        return;
                                    }
                                    StringBuilder sbReceive = new StringBuilder();
                                    sbReceive.Append(Encoding.ASCII.GetString(arbyReceiveMessage, 0, size));

                                    sReceive += sbReceive.ToString();
                                }
                                // Lines are split on '\n' and each loses its last character, the
                                // '\r'. Empty pieces, such as the one after the final '\n', are
                                // skipped, as are the "." terminator and an "OK" line.
                                string[] Lines = sReceive.Split('\n');
                                ArrayList arData = new ArrayList();
                                CSymbol oSymbol = null;
                                foreach (string line_withR in Lines)
                                {
                                    if (line_withR.Length == 0)
                                        continue;

                                    string line = line_withR.Substring(0, line_withR.Length - 1);
                                    if (line == "." || line == "OK")
                                        continue;

                                    string[] sStructList = line.Split(' ');

                                    // Only lines with exactly ten space-separated fields are
                                    // candles: name, field, period, time, date, open, high, low,
                                    // close, volume. Any other line is ignored.
                                    if (sStructList.Length == 10)
                                    {
                                        string sName = sStructList[0];
                                        string sField = sStructList[1];
                                        string sPeriod = sStructList[2];
                                        // The symbol is looked up with only the first character of
                                        // the field token. Each candle line reassigns it, so all
                                        // candles of the reply go to the symbol of the last candle
                                        // line.
                                        oSymbol = Program.GetSymbol(sName, sField[0], sPeriod);
                                        CCandle candle = new CCandle();

                                        // Fields 4 and 3 are joined as date then time to fit the
                                        // day/month/year hours:minutes:seconds pattern. The quoted
                                        // separators make the slashes and colons literal under any
                                        // culture.
                                        candle.dtDateTime = DateTime.ParseExact(sStructList[4] + " " + sStructList[3], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
                                        candle.fOpen = float.Parse(sStructList[5], ci);
                                        candle.fHigh = float.Parse(sStructList[6], ci);
                                        candle.fLow = float.Parse(sStructList[7], ci);
                                        candle.fClose = float.Parse(sStructList[8], ci);
                                        candle.nVolume = System.Convert.ToInt32(sStructList[9]);


                                        arData.Add(candle);
                                    }

                                }
                                // Candles may arrive newest first. Comparing only the first and
                                // last times decides whether the whole list is reversed into
                                // ascending order before it is added.
                                if (arData.Count > 1)
                                {
                                    CCandle first = (CCandle)arData[0];
                                    CCandle last = (CCandle)arData[arData.Count - 1];

                                    if (first.dtDateTime > last.dtDateTime)
                                        arData.Reverse();
                                }
                                // If no line parsed as a candle, oSymbol stays null and nothing is
                                // added, but the state still returns to READY below.
                                if (oSymbol != null)
                                {
                                    foreach (CCandle newCandle in arData)
                                        oSymbol.AddCandle(newCandle, true);
                                    oSymbol.UpdateEmptyFreeSpaceCandles();
                                }
                                CSymbol oMySymb = Program.m_oMainForm.m_oGraphic.m_oSymbol;
                                // When the chart shown is built from this symbol, the same candles
                                // are regrouped into the chart's period. The converters return
                                // restamped copies, so the source symbol keeps its candles.
                                if (oSymbol != null && oMySymb.m_oSourceSymbol == oSymbol)
                                {
                                    //пересчетное дело
                                    ArrayList new_arData = new ArrayList();
                                    // For a weekly chart each candle is restamped by
                                    // ConvertByInterval into week buckets starting at the first
                                    // candle's date. All other periods go through
                                    // ConvertToComplicatedDate.
                                    if (oMySymb.sPeriod == "W")
                                    {
                                        if (arData.Count > 0)
                                        {
                                            DateTime prev_date = ((CCandle)arData[0]).dtDateTime.Date;

                                            System.TimeSpan week = new System.TimeSpan(7 * 24, 0, 0);

                                            for (int index = 0; index < arData.Count; index++)
                                            {
                                                new_arData.Add(ConvertByInterval((CCandle)arData[index], prev_date, oMySymb, week));
                                                // prev_date advances one week only after a candle
                                                // dated on or past the bucket's end. With a first
                                                // candle on day 1, candles on days 3 and 6 are
                                                // stamped day 1, while a candle on day 9 keeps day 9
                                                // and moves prev_date to day 8.
                                                if (((CCandle)arData[index]).dtDateTime.Date >= prev_date + week)
                                                    prev_date += week;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int index = 0; index < arData.Count; index++)
                                        {
                                            new_arData.Add(ConvertToComplicatedDate((CCandle)arData[index], oMySymb));
                                        }
                                    }
                                    // Restamped candles that now share a time are merged into one
                                    // before being added to the chart's symbol.
                                    new_arData = UnionCandles(new_arData);
                                    for (int i = 0; i < new_arData.Count; i++)
                                        oMySymb.AddCandle((CCandle)new_arData[i], true);
                                    oMySymb.UpdateEmptyFreeSpaceCandles();
                                }
                                // Back to READY so the queued-request step below can send the next
                                // request, then the UI is told that history arrived.
                                m_nState = SERVER_STATE.READY;
                                HistoryDataReceived();
                                break;
                            // In QUIT the timer is stopped, QUIT is sent and receiving is shut
                            // down. The return skips re-arming BeginReceive, so the read chain
                            // ends here.
                            case SERVER_STATE.QUIT:
                                if (m_oKeepAliveTicker != null)
                                {
                                    m_oKeepAliveTicker.Dispose();
                                    m_oKeepAliveTicker = null;
                                }
                                SendString("QUIT");
                                m_oSocket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                                return;
                        }
                        // Once the server is ready, one queued request is sent, HISN queue
                        // first, then HIST.
                        if (m_nState == SERVER_STATE.READY)
                            if (state.m_oSocket.Connected)
                            {
                                if (m_arsHisnRequests.Count > 0)
                                {
                                    string sStruct = m_arsHisnRequests[0];
                                    m_arsHisnRequests.RemoveAt(0);
                                    SendString("HISN");
                                    SendString(sStruct);
                                    SendString(".");
                                    // While in REQUEST, further RequestData calls queue instead of
                                    // sending, so only one request is outstanding at a time.
                                    m_nState = SERVER_STATE.REQUEST;
                                }
                                else if (m_arsHistRequests.Count > 0)
                                {
                                    string sStruct = m_arsHistRequests[0];
                                    m_arsHistRequests.RemoveAt(0);
                                    SendString("HIST");
                                    SendString(sStruct);
                                    SendString(".");
                                    m_nState = SERVER_STATE.REQUEST;
                                }
                            }
                    }
                }
            }
            catch (SocketException)
            {
                // A socket failure in EndReceive or in the blocking reads restarts the whole
                // connection. The return skips re-arming the old socket.
                Reconnect();
                return;
            }
            catch (Exception e)
            {
                // Other failures, such as a parse error, are reported. The read is then re-armed
                // below with the state left as it was.
                Program.ExceptionMessage(e);
            }
            try
            {
                // Each callback arms the next BeginReceive itself, so the receive chain continues
                // only while the state is not QUIT and the socket is connected.
                if (m_nState != SERVER_STATE.QUIT)
                    if (state.m_oSocket.Connected)
                        state.m_oSocket.BeginReceive(state.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
            }
            catch (SocketException)
            {
                Reconnect();
            }
        }

        /// <summary>
        /// Blocks in Connect until a host accepts, then starts the asynchronous receive chain with
        /// a new StateObject bound to the fresh socket.
        /// </summary>
        public override void Start()
        {
            try
            {
                Connect();
                StateObject state = new StateObject();
                state.m_oSocket = m_oSocket;
                m_oSocket.BeginReceive(state.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        // Остановка сервера
        public override void Stop()
        {
            // HELO is stopped before QUIT is sent. QUIT goes through SendString, whose failure on
            // that command does not reconnect, and receiving is then shut down.
            try
            {
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }
                if (m_oSocket != null)
                {
                    SendString("QUIT");
                    m_oSocket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. A failed send here goes through SendString's
        /// reconnect path like any other command.
        /// </summary>
        public void KeepAliveCallback(object stateInfo)
        {
            SendString("HELO");
        }
        /// <summary>
        /// Does nothing once the program is exiting. Shutdown and close errors are ignored since
        /// the socket may already be dead. The state is reset to CONNECT so the next greeting
        /// restarts the handshake, and Start reconnects on the calling thread.
        /// </summary>
        private void Reconnect()
        {
            if (!Program.m_bExit)
            {
                Program.Log("History server reconnect");
                try
                {
                    if (m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }
                    m_oSocket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                    m_oSocket.Close();
                }
                catch (Exception)
                {
                }
                m_nState = SERVER_STATE.CONNECT;
                Start();
            }
        }
        // Функция соединения с сервером
        protected override bool Connect()
        {
            // Loops until a connection is confirmed. Each pass rebuilds the endpoint list from the
            // primary, secondary and third configured hosts, and a pass whose endpoints all fail
            // starts over with fresh DNS lookups.
            while (true)
            {
            m_arHostEndPoints.Clear();
            string sServerName = Program.m_config.HistoryServerPrimaryIP;
            int nServerPort = Program.m_config.HistoryServerPrimaryIPPort;

            try
            {
                System.Net.IPHostEntry oPrimaryHost;

// Every address a host name resolves to becomes an endpoint on that host's port; a failed lookup
// just leaves that host out.
oPrimaryHost = System.Net.Dns.GetHostEntry(sServerName);
System.Net.IPEndPoint ep;
foreach (System.Net.IPAddress ip in oPrimaryHost.AddressList)
{
   ep = new System.Net.IPEndPoint(ip, nServerPort);
   m_arHostEndPoints.Add(ep);
}               
            }
            catch (Exception)
            {
            }
            sServerName = Program.m_config.HistoryServerSecondaryIP;
            nServerPort = Program.m_config.HistoryServerSecondaryIPPort;

            try
            {
                System.Net.IPHostEntry oSecondaryHost = System.Net.Dns.GetHostEntry(sServerName);
		        foreach (System.Net.IPAddress ip in oSecondaryHost.AddressList)
		        {
		           System.Net.IPEndPoint ep = new System.Net.IPEndPoint(ip, nServerPort);
		           m_arHostEndPoints.Add(ep);
		        }               
            }
            catch (Exception)
            {
            }

            sServerName = Program.m_config.HistoryServerThirdIP;
            nServerPort = Program.m_config.HistoryServerThirdIPPort;

            try
            {
                System.Net.IPHostEntry oThirdHost = System.Net.Dns.GetHostEntry(sServerName);
		        foreach (System.Net.IPAddress ip in oThirdHost.AddressList)
		        {
		           System.Net.IPEndPoint ep = new System.Net.IPEndPoint(ip, nServerPort);
		           m_arHostEndPoints.Add(ep);
		        }               
            }
            catch (Exception)
            {
            }
            // With no endpoint at all, ShowLoseInternetMessage is called again every 5 s until it
            // returns true or another connection has set m_bSomeoneConnected. On program exit the
            // thread is aborted instead.
            if (m_arHostEndPoints.Count == 0)
            {
                while (!Program.ShowLoseInternetMessage() && !Program.m_bSomeoneConnected)
                {
                    if (Program.m_bExit)
                    {
                        System.Threading.Thread.CurrentThread.Abort();
                        return false;
                    }
                    System.Threading.Thread.Sleep(5000);
                }
            }

            Program.m_bSomeoneConnected = true;
            // A new socket is made on each pass of the outer loop.
            m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            while (m_arHostEndPoints.Count > 0)
            {
                // Endpoints are tried in random order, and each one that fails is removed. A pass
                // therefore makes at most one Connect per endpoint.
                Random rnd = new Random();
                int index = rnd.Next(0, m_arHostEndPoints.Count);
                System.Net.IPEndPoint oHostEndPoint = m_arHostEndPoints[index];
                try
                {
                    m_oSocket.Connect(oHostEndPoint);
                }
                catch (Exception)
                {
                    Program.Log("History server connect failed " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());
                    m_arHostEndPoints.Remove(oHostEndPoint);
                    continue;
                }
                while (true)
                {
                    try
                    {
                        // A zero-byte send checks that the connection is usable. Native error
                        // 10035 is retried every 100 ms, any other socket error drops this
                        // endpoint, and non-socket exceptions also retry after 100 ms.
                        byte[] arPingBytes = new byte[1];
                        m_oSocket.Send(arPingBytes, 0, System.Net.Sockets.SocketFlags.None);
                        if (m_oSocket.Connected)
                        {
                            Program.Log("History server connected " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());

                            return true;
                        }
                    }
                    catch (SocketException e)
                    {
                        if (e.NativeErrorCode.Equals(10035))
                        {
                            System.Threading.Thread.Sleep(100);
                            continue;
                        }
                        else
                        {
                            Program.Log("History server connect failed " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());
                            m_arHostEndPoints.Remove(oHostEndPoint);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            }
        }
        /// <summary>
        /// Builds the line "name field period count", so a count of 500 ends it with " 500". It is
        /// sent at once as a HISN block when READY, otherwise it is queued for ReceiveCallback.
        /// </summary>
        public void RequestData(CSymbol oSymbol, int nDataCount)
        {
            string sStruct = oSymbol.oInstrument.sName + " " + oSymbol.oInstrument.cField + " " + oSymbol.sPeriod + " " + nDataCount;
            if (m_nState == SERVER_STATE.READY)
            {
                SendString("HISN");
                SendString(sStruct);
                SendString(".");
                m_nState = SERVER_STATE.REQUEST;
            }
            else
            {
                m_arsHisnRequests.Add(sStruct);
            }

        }
        /// <summary>
        /// Moves the candle's time up to the next period boundary counted from its own midnight.
        /// The loop adds the symbol's period span to day until day is at or after the candle time,
        /// so the span must be positive for the loop to end. With a one-hour span, 10:30 becomes
        /// 11:00 and 10:00 stays 10:00. Returns a new candle and leaves the original unchanged.
        /// </summary>
        public CCandle ConvertToComplicatedDate(CCandle OldCandle, CSymbol oSymbol)
        {
            DateTime day = OldCandle.dtDateTime.Date;

            for (; ; day += oSymbol.PeriodInTimeSpan(OldCandle.dtDateTime))
                if (OldCandle.dtDateTime <= day)
                    break;
            return new CCandle { dtDateTime = day, fOpen = OldCandle.fOpen, fHigh = OldCandle.fHigh, fLow = OldCandle.fLow, fClose = OldCandle.fClose, nVolume = OldCandle.nVolume };
        }

        /// <summary>
        /// Stamps the copy with prev_date when the candle's date falls before prev_date + interval,
        /// otherwise with its own date at midnight. With prev_date on day 1 and a 7-day interval, a
        /// candle on day 6 gets day 1 and one on day 8 gets day 8.
        /// </summary>
        public CCandle ConvertByInterval(CCandle old_candle, DateTime prev_date, CSymbol oSymbol, System.TimeSpan interval)
        {
            DateTime day = old_candle.dtDateTime.Date;
                        
            if (day < prev_date + interval)
                day = prev_date;

            return new CCandle { dtDateTime = day, fOpen = old_candle.fOpen, fHigh = old_candle.fHigh, fLow = old_candle.fLow, fClose = old_candle.fClose, nVolume = old_candle.nVolume };
        }

        /// <summary>
        /// Merges runs of adjacent candles with equal times, so only candles next to each other in
        /// the list combine, and the list must not be empty. Each candle is folded into the next:
        /// the later one keeps its close and takes the earlier open, the higher high, the lower low
        /// and the summed volume. For example (open 1, high 5, low 1, vol 10) followed by (open 3,
        /// high 6, low 2, vol 5) gives open 1, high 6, low 1, vol 15. The input candles are changed
        /// in place.
        /// </summary>
        public ArrayList UnionCandles(ArrayList arData)
        {
            ArrayList new_arData = new ArrayList();
            for (int index = 0; index < arData.Count - 1; index++)
            {
                CCandle oldcandle = (CCandle)arData[index];
                CCandle newcandle = (CCandle)arData[index + 1];
                if (oldcandle.dtDateTime == newcandle.dtDateTime)
                {
                    newcandle.fHigh = Math.Max(newcandle.fHigh, oldcandle.fHigh);
                    newcandle.fLow = Math.Min(newcandle.fLow, oldcandle.fLow);
                    newcandle.fOpen = oldcandle.fOpen;
                    newcandle.nVolume = newcandle.nVolume + oldcandle.nVolume;
                    
                }
                else
                    new_arData.Add(oldcandle);
            }
            // The last candle has no successor to be folded into, so it is added here together
            // with anything merged into it.
            new_arData.Add(arData[arData.Count - 1]);
            return new_arData;
        }

        /// <summary>
        /// Builds "name field period from to" with both times written as hours:minutes:seconds
        /// day/month/year, the same time-then-date order as candle lines in the reply. It is sent
        /// at once as a HIST block when READY, otherwise it is queued.
        /// </summary>
        public void RequestData(CSymbol oSymbol, DateTime dtFrom, DateTime dtTo)
        {
            // Формирование запроса
            string sStruct = oSymbol.oInstrument.sName + " " + oSymbol.oInstrument.cField + " " + oSymbol.sPeriod + " " + dtFrom.ToString("HH':'mm':'ss' 'dd'/'MM'/'yyyy") + " " + dtTo.ToString("HH':'mm':'ss' 'dd'/'MM'/'yyyy");
            if (m_nState == SERVER_STATE.READY)
            {
                SendString("HIST");
                SendString(sStruct);
                SendString(".");
                m_nState = SERVER_STATE.REQUEST;
            }
            else
            {
                m_arsHistRequests.Add(sStruct);
            }
        }
    }
}
