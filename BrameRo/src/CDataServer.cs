/*
 * Keeps a TCP session with a data server for one account, decodes the frames the server sends into
 * account, instrument, order, position, restriction and report data, and sends commands back.
 * Start connects, logs in, starts a keep-alive timer and arms an asynchronous receive;
 * ReceiveCallback parses each chunk and re-arms itself. Frames in both directions are a packet ID
 * byte, a little-endian 16-bit body length, the body, and the same ID byte again as a trailer.
 * Network failures seen while receiving or sending go to Reconnect, which tears the socket down
 * and runs Start again. Results reach the UI through Program's forms, marshalled with Invoke.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using BrameRo.Servers;

namespace BrameRo
{
    /// <summary>
    /// Runs the data-server connection for one CAccount and holds the instrument list, lot limits
    /// and last report parsed from the server; the socket, Encrypt and m_oServerLoginedEvent are
    /// used here but declared in CServer.
    /// </summary>
    public class CDataServer : CServer
    {
        /// <summary>
        /// Filled field by field when an ntServerVersionInfo packet arrives; until then it keeps
        /// the values passed here.
        /// </summary>
        public CVersion m_version = new CVersion(1,0,0,0,1);
        /// <summary>
        /// Static, so one event is shared by every instance; it is created unsignaled.
        /// </summary>
        public static ManualResetEvent ConnectDone = new ManualResetEvent(false);
        /// <summary>
        /// Status byte carried in ntUserSpecalCondition; BLOCKED_USER opens an error form and
        /// NEED_TO_CHANGE_PWD opens the password form, while WORK falls to the default branch and
        /// does nothing.
        /// </summary>
        public enum WORK_STATION : byte
        {
            WORK = 0,
            NEED_TO_CHANGE_PWD = 1,
            BLOCKED_USER = 2
        }
        /// <summary>
        /// Supplies the login, password, language and account type used to connect, and receives
        /// the deposit, orders, positions and restrictions parsed from packets.
        /// </summary>
        CAccount m_oAccount;
        /// <summary>
        /// ID of the packet being parsed; after the body is consumed the trailer byte is compared
        /// against it to detect a misaligned stream.
        /// </summary>
        PACKET_ID m_nPacketID;
        /// <summary>
        /// Cleared and refilled on each ntInstr packet; GetInstrument searches it, so position and
        /// report packets referring to instrument IDs resolve to null until this list is loaded.
        /// </summary>
        public List<CInstrument> m_arInstruments;
        /// <summary>
        /// Appended to on each ntInstrInfo packet and not cleared here.
        /// </summary>
        public List<CInstrumentInfo> m_arInstrumentInfos;
 
        /// <summary>
        /// Set from ntMaxMinLotNlf; with the defaults of zero and float.MaxValue, IsLotValid
        /// performs no range check.
        /// </summary>
        public float m_fMinLot = 0;
        public float m_fMaxLot = float.MaxValue;

        public CReport m_oReport;
        /// <summary>
        /// Static, so there is one keep-alive timer for all instances; Start, Stop, Reconnect and
        /// the finalizer dispose whatever timer is current.
        /// </summary>
        static private System.Threading.Timer m_oKeepAliveTicker;

        private delegate void MethodInvoker();

        private delegate void UpdateFormDelegate();
        /// <summary>
        /// Runs the main form's UpdateForm on its UI thread through a synchronous Invoke, so the
        /// receive thread waits until the form has redrawn; when the form is null or the caller is
        /// already on the UI thread the call does nothing.
        /// </summary>
        private void UpdateForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
                Program.m_oMainForm.Invoke(new UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
        }

        private delegate void ReportReceivedDelegate();
        /// <summary>
        /// Same marshalling pattern as UpdateForm, targeting the report request form after a report
        /// has been parsed into m_oReport.
        /// </summary>
        private void ReportReceived()
        {
            if (Program.m_oRequestReportForm != null && Program.m_oRequestReportForm.InvokeRequired)
                Program.m_oRequestReportForm.Invoke(new ReportReceivedDelegate(Program.m_oRequestReportForm.ReportReceived));
        }

        private delegate void CloseMainFormDelegate();
        /// <summary>
        /// Closes the main form on its UI thread and then drops the Program reference.
        /// </summary>
        void CloseMainForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new CloseMainFormDelegate(Program.m_oMainForm.Close));
                // Cleared after Close so that the other helpers, which test for null, stop
                // invoking on the closed form.
                Program.m_oMainForm = null;
            }
        }

        private delegate void ShowDealerMessageDelegate();
        void ShowDealerMessageForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
                Program.m_oMainForm.Invoke(new ShowDealerMessageDelegate(Program.m_oMainForm.ShowDealerMessage));
        }

        private delegate void ShowAccountRestrictsFormDelegate();
        void ShowAccountRestrictsForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
                Program.m_oMainForm.Invoke(new ShowAccountRestrictsFormDelegate(Program.m_oMainForm.ShowAccountRestrictsForm));
        }

        /// <summary>
        /// Creates empty lists and an empty report; no network activity happens until Start is
        /// called.
        /// </summary>
        public CDataServer(CAccount oAccount)
        {
            m_oAccount = oAccount;
            m_arInstruments = new List<CInstrument>();
            m_arInstrumentInfos = new List<CInstrumentInfo>();
            m_oReport = new CReport();
        }

        /// <summary>
        /// Disposes the static timer, so finalizing any instance stops keep-alive pings for
        /// whichever connection owns the timer, and closes the socket if it is still connected.
        /// </summary>
        ~CDataServer()
        {
            if (m_oKeepAliveTicker != null)
                m_oKeepAliveTicker.Dispose();
            if (m_oSocket != null)
                if (m_oSocket.Connected)
                    m_oSocket.Close();
        }

        /// <summary>
        /// Completion handler for BeginReceive; runs on a thread-pool thread. It copies the
        /// received chunk into a MemoryStream, then walks it frame by frame: read the ID, make sure
        /// the length word, body and trailer are all present (blocking on extra Receive calls if
        /// not), read the length, dispatch on the ID, and check the trailer. Afterwards it re-arms
        /// BeginReceive with the same state object unless a reconnect already started a new
        /// receive.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject oState = (StateObject)ar.AsyncState;

            try
            {
                // If the socket was closed meanwhile, parsing is skipped and the re-arm check
                // below also fails, so the receive chain ends.
                if (oState.m_oSocket.Connected)
                {
                    // EndReceive returns zero when the peer closed the connection gracefully.
                    int nByteCount = oState.m_oSocket.EndReceive(ar);
                    // A closed connection triggers Reconnect; the return matters because Start
                    // inside Reconnect already arms a receive on the new socket, and falling
                    // through would arm a second one on the old state.
                    if (nByteCount == 0)
                    {
                        Reconnect();
                        return;
                    }

                    if (nByteCount > 0)
                    {
                        // A fresh stream per chunk: extra bytes fetched synchronously are appended
                        // to it, so a frame that the chunk cut short is completed within this same
                        // callback.
                        MemoryStream mStream = new MemoryStream();
                        BinaryReader oReader = new BinaryReader(mStream);
                        
                        // С помощью MemoryStream 
                        // можно скопировать полученные данные и работать с
                        //  ними как с локальными. По завершению работы дождаться получения данных.
                        //  Бинарный ридер из этого потока позволяет читать данные benri-endian 
                        //  нативным способом.  
                        mStream.Write(oState.m_arBuffer, 0, nByteCount);
                        // Rewinds to the start so the reader begins at the first frame's ID byte.
                        mStream.Seek(0, SeekOrigin.Begin);
                        // nByteCount grows when more data is appended below, so the loop keeps
                        // going until every byte read so far has been parsed.
                        while (oReader.BaseStream.Position < nByteCount)
                        {
                            // The ID is read before the completeness check, which is why that
                            // check measures from the byte after it.
                            PACKET_ID nPacketID = (PACKET_ID)oReader.ReadByte();                            
                            // Stored in the field so the trailer check after the switch can
                            // compare against it.
                            m_nPacketID = nPacketID;
                            // Waits for the length word, the body and the trailer byte
                            while ((nByteCount - oReader.BaseStream.Position < 2) || (BitConverter.ToUInt16(mStream.GetBuffer(), (int)oReader.BaseStream.Position) + 3 > (int)(nByteCount - oReader.BaseStream.Position)))
                            {
                                // Reached when fewer than two bytes follow the ID, or when the
                                // bytes after the ID are fewer than body length plus 3 (two length
                                // bytes and one trailer); for example a length of 15 read at
                                // position 1 needs 18 bytes from position 1, so a chunk of 12
                                // bytes makes this loop fetch more.
                                byte[] arByte = new byte[5000];
                                // Blocking Receive on the current m_oSocket field; the callback
                                // thread waits here until the server sends the rest of the frame.
                                int nReadBCount = m_oSocket.Receive(arByte);
                                if (nReadBCount == 0)
                                {
                                    Reconnect();
                                    return;
                                }
                                // Counting the new bytes into nByteCount extends both this loop's
                                // check and the outer loop's end condition.
                                nByteCount += nReadBCount;
                                // Appending moves the stream position to the end, so the parse
                                // position is saved and restored to keep the next read at the
                                // length word.
                                long nLastPos = oReader.BaseStream.Position;
                                oReader.BaseStream.Seek(0, SeekOrigin.End);
                                oReader.BaseStream.Write(arByte, 0, nReadBCount);
                                oReader.BaseStream.Seek(nLastPos, SeekOrigin.Begin);
                            }
                            // Body length in bytes, excluding the ID, the length word itself and
                            // the trailer; several cases divide it by a fixed record size to get
                            // their record count.
                            ushort nDataByte = oReader.ReadUInt16();

                            // Each case must consume exactly the body bytes, otherwise the trailer
                            // read below lands on the wrong byte.
                            switch (nPacketID)
                            {
                                // Login was refused; the body is one reason byte used as an index
                                // into the localized reason texts.
                                case PACKET_ID.ntLoginReject :
                                    {
                                        // A byte value, so it lies in 0..255 and the range check
                                        // below only has to guard against indexes past the end of
                                        // the localized list.
                                        int iReason = oReader.ReadByte();
                                        m_oAccount.IsLogined = false;
                                        // Unknown codes are logged, and known codes show a message
                                        // box unless the program is already exiting; both paths
                                        // then shut down.
                                        if (iReason < 0 || iReason >= Program.m_oLocalization.arsLoginRejectReasons.Count)
                                            Program.Log("DataServer receive ntLoginReject. Code unknown: " + iReason.ToString());
                                        else if (Program.m_bExit == false)
                                        {
                                            MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[iReason]);
                                            Program.Log("DataServer receive ntLoginReject: " + (LOGIN_REJECT_REASON)iReason);
                                        }
                                        // Signalled even on rejection so a thread waiting for the
                                        // login outcome is released; IsLogined being false tells
                                        // it the login failed.
                                        m_oServerLoginedEvent.Set();
                                        // The exit flag is raised before Program.Exit so that
                                        // Reconnect, which checks it, does not reopen the
                                        // connection when the socket drops.
                                        Program.m_bExit = true;
                                        Program.Exit();
                                    }
                                    break;   
                                // Login succeeded; the body starts with the session's 16-bit login
                                // ID.
                                case PACKET_ID.ntLoginAccept:
                                    {// Сообщение о том, что вход в счет разрешен
                                        ushort iLoginID = oReader.ReadUInt16();
                                        m_oAccount.nLoginID = iLoginID;
                                        m_oAccount.IsLogined = true;
                                        // Releases whoever waits for the login result before the
                                        // follow-up packets are sent.
                                        m_oServerLoginedEvent.Set();
                                        // Init is sent before SendTerminalInfo, both right after
                                        // the accept.
                                        Init();
                                        SendTerminalInfo();
                                    }
                                    break;
                                // The server's ping is answered immediately with an empty
                                // ntPingResponse frame.
                                case PACKET_ID.ntPing:
                                    OnPing();
                                    break;
                                // Records of 15 bytes: a 7-byte zero-padded name, spread, long
                                // swap, short swap and pip price as 16-bit values.
                                case PACKET_ID.ntInstrInfo:
                                    {// Информация по инструментам
                                        // Integer division, so trailing bytes that do not fill a
                                        // whole record are not read; for example a body of 45
                                        // bytes yields 3 records.
                                        int nCountInstrumentInfo = nDataByte / 15;
                                        for (int i = 0; i < nCountInstrumentInfo; i++)
                                        {
                                            // Names occupy a fixed 7 bytes and shorter names are
                                            // padded with zero bytes, which TrimEnd strips.
                                            string sName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd(new char[] { (char)0 });
                                            ushort nSpread = oReader.ReadUInt16();
                                            short nLongSwap = oReader.ReadInt16();
                                            short nShortSwap = oReader.ReadInt16();
                                            ushort nPipsPrice = oReader.ReadUInt16();
                                            CInstrumentInfo oInstrumentInfo = new CInstrumentInfo(sName, nSpread, nLongSwap, nShortSwap, nPipsPrice);
                                            m_arInstrumentInfos.Add(oInstrumentInfo);
                                        }
                                    }
                                    break;
                                // Body is a skipped 16-bit login ID, a 4-byte deposit, and the
                                // group name filling the rest.
                                case PACKET_ID.ntUserInfo:
                                    {// Информация по счету
                                        // Login ID repeated by the server; read to advance the
                                        // stream and discarded.
                                        oReader.ReadUInt16();//обработка login_id сервером тоже ни к чему 
                                        m_oAccount.fDeposit = oReader.ReadSingle();
                                        // Takes nDataByte minus 6 bytes for the group name; a body
                                        // of 14 bytes gives an 8-byte name. Zero padding is not
                                        // trimmed here.
                                        m_oAccount.sGroupName = Program.m_oEncoding.GetString(oReader.ReadBytes(nDataByte - 2 - 4), 0, nDataByte - 2 - 4);
                                        UpdateForm();
                                    }
                                    break;
                                // Full order list replacing the account's current orders; each
                                // record is 28 bytes (ID 4, instrument 1, lot 4, price 4, type 1,
                                // state 1, date 2, time 2, two linked IDs 4 each, SL/TP type 1).
                                case PACKET_ID.ntLinkedOrdersExNlf:
                                    {
                                        // Cleared first, so an empty body leaves the account with
                                        // no orders.
                                        m_oAccount.m_arOrders.Clear();
                                        int nCountOrders = nDataByte / 28;
                                        for (int i = 0; i < nCountOrders; i++)
                                        {
                                            COrder oOrder = new COrder();
                                            oOrder.nID = (int)oReader.ReadUInt32();
                                            oOrder.nInstrumentID = oReader.ReadByte();
                                            // Lots travel multiplied by 100; a wire value of 250
                                            // becomes 2.5.
                                            oOrder.fLot = oReader.ReadSingle() / 100f;
                                            // The integer price is stored as is, without dividing
                                            // by the instrument's precision.
                                            oOrder.fPrice = oReader.ReadUInt32();
                                            oOrder.nTypeID = oReader.ReadByte();
                                            oOrder.nState = (ORDER_STATE)oReader.ReadByte();
                                            ushort nDate = oReader.ReadUInt16();
                                            ushort nTime = oReader.ReadUInt16();
                                            // Program.IDSTimeToDateTime combines the server's
                                            // 16-bit date and time words into one DateTime.
                                            oOrder.dtDateTime = Program.IDSTimeToDateTime(nDate, nTime);
                                            oOrder.nLinkedOrder1ID = (int)oReader.ReadUInt32();
                                            oOrder.nLinkedOrder2ID = (int)oReader.ReadUInt32();
                                            oOrder.nSLTPType = (ORDER_SLTP_TYPE)oReader.ReadByte();
                                            m_oAccount.m_arOrders.Add(oOrder);
                                        }
                                        // Sorting runs once, after the whole list is loaded.
                                        m_oAccount.SortOrderList();
                                        UpdateForm();
                                    }
                                    break;
                                // Full position list with float rates and profits, 13 bytes per
                                // record: instrument 1, lot 4, rate 4, profit 4.
                                case PACKET_ID.ntPositions2:
                                    {
                                        m_oAccount.m_arPositions.Clear();
                                        // A body of 26 bytes gives two positions.
                                        int nCountPositions = nDataByte / 13;
                                        for (int i = 0; i < nCountPositions; i++)
                                        {
                                            CPosition oPosition = new CPosition();
                                            oPosition.nInstrumentID = oReader.ReadByte();
                                            oPosition.fLot = oReader.ReadSingle() / 100f;
                                            oPosition.fRate = oReader.ReadSingle();
                                            oPosition.fFullProfit = oReader.ReadSingle();
                                            m_oAccount.AddPosition(oPosition);
                                        }
                                        UpdateForm();
                                    }
                                    break;
                                // Full position list without profit, 9 bytes per record; the rate
                                // is an integer converted to float with no scaling.
                                case PACKET_ID.ntPositionsNlf:
                                    {
                                        m_oAccount.m_arPositions.Clear();
                                        // A body of 18 bytes gives two positions.
                                        int nCountPositions = nDataByte / 9;
                                        for (int i = 0; i < nCountPositions; i++)
                                        {
                                            CPosition oPosition = new CPosition();
                                            oPosition.nInstrumentID = oReader.ReadByte();
                                            oPosition.fLot = oReader.ReadSingle() / 100f;
                                            oPosition.fRate = oReader.ReadUInt32();
                                            m_oAccount.AddPosition(oPosition);
                                        }
                                        UpdateForm();
                                    }
                                    break;
                                // Same 13-byte layout as ntPositions2, except the rate is read as
                                // an unsigned integer rather than a float.
                                case PACKET_ID.ntPositionsExNlf:
                                    {
                                        m_oAccount.m_arPositions.Clear();
                                        int nCountPositions = nDataByte / 13;
                                        for (int i = 0; i < nCountPositions; i++)
                                        {
                                            CPosition oPosition = new CPosition();
                                            oPosition.nInstrumentID = oReader.ReadByte();
                                            oPosition.fLot = oReader.ReadSingle() / 100f;
                                            oPosition.fRate = oReader.ReadUInt32();
                                            oPosition.fFullProfit = oReader.ReadSingle();
                                            m_oAccount.AddPosition(oPosition);
                                        }
                                        UpdateForm();
                                        break;
                                    }
                                // Single position update with a 16-bit rate; a lot of zero removes
                                // the position, any other lot creates or overwrites it.
                                case PACKET_ID.ntChangePosNlf:
                                    {// Изменение лота позиции, открыто через ордер
                                        // Leading 16-bit field read and ignored to reach the
                                        // instrument ID.
                                        oReader.ReadUInt16();
                                        int nInstrumentID = oReader.ReadByte();
                                        float fLot = oReader.ReadSingle();
                                        // Rate is a 16-bit integer here, whereas ntChangePos2
                                        // carries it as a float.
                                        ushort nRate = oReader.ReadUInt16();
                                        // When the instrument ID is not in m_arInstruments the
                                        // bytes are consumed but the update is dropped and the
                                        // form is not refreshed.
                                        CInstrument oInstrument = GetInstrument(nInstrumentID);
                                        if (oInstrument != null)
                                        {
                                            // Exact comparison with zero: the server's raw lot
                                            // value (before dividing by 100) decides between
                                            // update and removal.
                                            if (fLot != 0)
                                            {
                                                // The position is added to the account before its
                                                // fields are filled; the same object is updated
                                                // afterwards, so the added entry ends up complete.
                                                CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                                if (oPosition == null )
                                                {
                                                    oPosition = new CPosition();
                                                    m_oAccount.AddPosition(oPosition);
                                                }
                                                oPosition.nInstrumentID = nInstrumentID;
                                                oPosition.fLot = fLot / 100f;
                                                oPosition.fRate = nRate;
                                            }
                                            else
                                            {
                                                // Removing a position that does not exist is skipped
                                                // silently.
                                                CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                                if (oPosition != null)
                                                    m_oAccount.DeletePosition(oPosition);
                                            }

                                            // Called after every position change, before the form
                                            // refresh.
                                            m_oAccount.SubscribePositionsInstruments();
                                            UpdateForm();
                                        }
                                    }
                                    break;
                                // Password change refused; the reason byte indexes the same
                                // localized texts used for login rejections.
                                case PACKET_ID.ntPasswordChangedFailed:
                                    {//ИЗМЕНЕНИЕ ПАРОЛЯ
                                        // The value is cast to the enum and back to a byte-range
                                        // integer, so it is never negative and only the upper
                                        // bound needs checking.
                                        LOGIN_REJECT_REASON reason = (LOGIN_REJECT_REASON)oReader.ReadByte();
                                        int iReason = (byte)reason;
                                        if (iReason < Program.m_oLocalization.arsLoginRejectReasons.Count)
                                            MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[iReason]);
                                        else
                                            Program.Log("DataServer receive ntPasswordChangedFailed. Code unknown: " + iReason.ToString());
                                    }
                                    break;
                                // No body is read here; a zero-length body is assumed by the
                                // trailer check that follows.
                                case PACKET_ID.ntPasswordChanged:
                                    {//ИЗМЕНЕНИЕ ПАРОЛЯ
                                        MessageBox.Show(Program.m_oLocalization.sPasswordChanged);
                                    }
                                    break;
                                // Same add, update or remove logic as ntChangePosNlf, but the rate
                                // arrives as a 4-byte float.
                                case PACKET_ID.ntChangePos2:
                                    {// Изменение лота позиции, без ордера
                                        oReader.ReadUInt16();
                                        int nInstrumentID = oReader.ReadByte();
                                        float fLot = oReader.ReadSingle();
                                        // Stored without conversion, unlike the integer rates of
                                        // the Nlf variants.
                                        float fRate = oReader.ReadSingle();
                                        CInstrument oInstrument = GetInstrument(nInstrumentID);
                                        if (oInstrument != null)
                                        {
                                            if (fLot != 0)
                                            {
                                                CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                                if (oPosition == null)
                                                {
                                                    oPosition = new CPosition();
                                                    m_oAccount.AddPosition(oPosition);
                                                }
                                                oPosition.nInstrumentID = nInstrumentID;
                                                oPosition.fLot = fLot / 100f;
                                                oPosition.fRate = fRate;
                                            }
                                            else 
                                            {
                                                CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                                if (oPosition != null)
                                                    m_oAccount.DeletePosition(oPosition);
                                            }
                                            m_oAccount.SubscribePositionsInstruments();
                                            UpdateForm();
                                        }
                                    }
                                    break;
                                // The whole body is decoded as text with Program.m_oEncoding.
                                case PACKET_ID.ntMessage:
                                {
                                        // nDataByte bytes are read, so the message length is
                                        // exactly the body length.
                                        string sMessage = Program.m_oEncoding.GetString(oReader.ReadBytes(nDataByte), 0, nDataByte);
                                        Program.m_sDealerMessage = sMessage;
                                        ShowDealerMessageForm();
                                }
                                    break;
                                // Body is two floats, minimum lot then maximum lot, both
                                // multiplied by 100 on the wire.
                                case PACKET_ID.ntMaxMinLotNlf:
                                    {
                                        // A wire value of 10 gives a minimum lot of 0.1; these
                                        // limits feed IsLotValid.
                                        m_fMinLot = oReader.ReadSingle() / 100f;
                                        m_fMaxLot = oReader.ReadSingle() / 100f;
                                    }
                                    break;
                                // Replaces the instrument list; records are 19 bytes: 7-byte name,
                                // 7-byte quote name, 16-bit divisor, reverse flag, precision
                                // digits and ID.
                                case PACKET_ID.ntInstr:
                                    {
                                        // Cleared first, so GetInstrument briefly finds nothing
                                        // while the list is rebuilt.
                                        m_arInstruments.Clear();

                                        // A body of 57 bytes gives three instruments.
                                        int nInstrumentsCount = nDataByte / 19;
                                        for (int i = 0; i < nInstrumentsCount; i++)
                                        {
                                            CInstrument oInstrument = new CInstrument();
                                            // Both text fields are fixed 7-byte slots with zero
                                            // padding removed.
                                            string sName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd(new char[] { (char)0 });
                                            oInstrument.sName = sName;
                                            string sXQuote = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd(new char[] { (char)0 });
                                            oInstrument.sXQuote = sXQuote;
                                            oInstrument.nDivisor = oReader.ReadUInt16();
                                            oInstrument.nReverse = oReader.ReadByte();
                                            oInstrument.nPrecisionDigits = oReader.ReadByte();
                                            oInstrument.nID = oReader.ReadByte();
                                            m_arInstruments.Add(oInstrument);
                                        }
                                        // Runs after the list is complete so instrument lookups
                                        // made while resubscribing find the new entries.
                                        m_oAccount.SubscribePositionsInstruments();
                                        // Если включен сервер котировок -  
                                        // обновить данные по инструментам.
                                        if (Program.m_oQuotesServer != null)
                                            Program.m_oQuotesServer.UpdateInstrumentsData();
                                        UpdateForm();
                                    }
                                    break;
                                // Deposit update: a skipped 16-bit field followed by the new
                                // deposit as a float.
                                case PACKET_ID.ntChangeDepo:
                                    {
                                        oReader.ReadUInt16();
                                        m_oAccount.fDeposit = oReader.ReadSingle();
                                        UpdateForm();
                                    }
                                    break;
                                // Another login for the same account means this session must
                                // close.
                                case PACKET_ID.ntNeedClose_AnotherLogon:
                                    // Set before the blocking message box so that a reconnect
                                    // attempt triggered while it is open does nothing.
                                    Program.m_bExit = true;
                                        MessageBox.Show(Program.m_oLocalization.sNeedCloseAnotherLogon);
                                        Program.Exit();
                                    break;
                                // Account restrictions, 8 bytes each: instrument ID 1, lot 2, type
                                // code 1, deposit 4.
                                case PACKET_ID.ntRestricts:
                                    {//Ограниения для счета;
                                        m_oAccount.m_arRestricts.Clear();
                                        // A body of 24 bytes gives three restrictions.
                                        int nCount = nDataByte / 8;
                                        for (int i = 0; i < nCount; i++)
                                        {
                                            CRestrict oRestrict = new CRestrict();
                                            oRestrict.nInstrumentID = oReader.ReadByte();                 //ID инструмента, на который установлен данный ограничитель 
                                            // Signed 16-bit lot divided by 100, so 150 becomes
                                            // 1.5.
                                            oRestrict.fLot = oReader.ReadInt16() / 100f;                  //Размер лота 
                                            byte nType = oReader.ReadByte();                              //Тип ограничения
                                            // Type codes not listed leave nType at its default
                                            // value, and the restriction is still added to the
                                            // list.
                                            switch (nType)
                                            {
                                                case 2 : oRestrict.nType = RESTRICT_TYPE.rstrMaxLotOper;
                                                    break;
                                                case 4: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotPos;
                                                    break;
                                                case 5: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotAll;
                                                    break;
                                                case 7: oRestrict.nType = RESTRICT_TYPE.rstrMinLot;
                                                    break;
                                                case 9: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosPos;
                                                    break;
                                                case 10: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosAll;
                                                    break;
                                                case 11: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfPos;
                                                    break;
                                                case 12: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfAll;
                                                    break;
                                                case 14: oRestrict.nType = RESTRICT_TYPE.rstrIstrProhibit;
                                                    break;
                                                default: break;
                                            }

                                            // The deposit is read for every record whatever the
                                            // type, keeping each record at 8 bytes.
                                            oRestrict.fDeposit = oReader.ReadSingle();                    //Депозит в валюте депо 

                                            m_oAccount.m_arRestricts.Add(oRestrict);
                                        }
                                        ShowAccountRestrictsForm();
                                    }
                                    break;
                                // Confirmation carries no body; it shows the third entry of the
                                // localized operation names.
                                case PACKET_ID.ntChangeDepoConfirm:
                                    {/*Подтверждение перевода из торговой в неторговую и наоборот*/
                                        MessageBox.Show(Program.m_oLocalization.arOperationNames[2]);
                                    }
                                    break;
                                // Report parsing relies on the counts in its header instead of
                                // nDataByte: a 14-byte header (deposit, three counts, date, time),
                                // then 24-byte operations, 9-byte positions, and comments of 3
                                // bytes plus their text.
                                case PACKET_ID.ntReport:
                                    {
                                        try
                                        {
                                            // Both lists are emptied before reading so a failed
                                            // parse leaves no stale entries mixed with new ones.
                                            m_oReport.m_arReportOperations.Clear();
                                            m_oReport.m_arReportPositions.Clear();

                                            // Header fields are read in wire order before any of
                                            // them is used.
                                            float fDeposit = oReader.ReadSingle();
                                            int nOperationsCount = oReader.ReadInt16();
                                            int nPositionsCount = oReader.ReadInt16();
                                            int nCommentsCount = oReader.ReadInt16();
                                            ushort nServerDate = oReader.ReadUInt16();
                                            ushort nServerTime = oReader.ReadUInt16();

                                            m_oReport.m_fDeposit = fDeposit;
                                            m_oReport.m_oDateTime = Program.IDSTimeToDateTime(nServerDate, nServerTime);

                                            // Each operation: date, time, instrument ID, lot,
                                            // 16-bit rate, ID byte, profit, commission, deposit.
                                            for (int i = 0; i < nOperationsCount; i++)
                                            {
                                                CReportOperation oROperation = new CReportOperation();

                                                ushort nDate = oReader.ReadUInt16();
                                                ushort nTime = oReader.ReadUInt16();
                                                oROperation.m_oDateTime = Program.IDSTimeToDateTime(nDate, nTime);
                                                oROperation.m_oInstrument = GetInstrument(oReader.ReadByte());
                                                // Operation lots use a factor of 1000000; a wire
                                                // value of 1500000 gives 1.5.
                                                oROperation.m_fLot = oReader.ReadSingle() / 1000000f;
                                                // With an unknown instrument the rate word is still
                                                // read to keep the stream aligned, and the rate
                                                // keeps its default value; with a known one, 12345
                                                // at precision 4 becomes 1.2345.
                                                if (oROperation.m_oInstrument == null)
                                                    oReader.ReadUInt16();
                                                else
                                                    oROperation.m_fRate = (float)oReader.ReadUInt16() / (float)System.Math.Pow(10, oROperation.m_oInstrument.nPrecisionDigits);


                                                oROperation.m_nID = oReader.ReadByte();
                                                oROperation.m_fProfit = oReader.ReadSingle();
                                                oROperation.m_fCommission = oReader.ReadSingle();
                                                oROperation.m_fDeposit = oReader.ReadSingle();

                                                m_oReport.m_arReportOperations.Add(oROperation);
                                            }

                                            // Each position: instrument ID, lot divided by 100,
                                            // 32-bit rate scaled by the instrument's precision.
                                            for (int i = 0; i < nPositionsCount; i++)
                                            {
                                                CReportPosition oRPosition = new CReportPosition();
                                                oRPosition.m_oInstrument = GetInstrument(oReader.ReadByte());
                                                oRPosition.m_fLot = oReader.ReadSingle() / 100f;
                                                // The rate is read even when the instrument is
                                                // unknown so the next record starts at the right
                                                // byte; 123456 at precision 5 becomes 1.23456.
                                                if (oRPosition.m_oInstrument == null)
                                                    oReader.ReadUInt32();
                                                else
                                                    oRPosition.m_fRate = (float)oReader.ReadUInt32() / (int)System.Math.Pow(10, oRPosition.m_oInstrument.nPrecisionDigits);
                                                // Positions whose instrument is not in
                                                // m_arInstruments are parsed but left out of the
                                                // report.
                                                if (oRPosition.m_oInstrument != null)
                                                    m_oReport.m_arReportPositions.Add(oRPosition);
                                            }


                                            // Each comment names an operation by its index in the
                                            // order operations were read.
                                            for (int i = 0; i < nCommentsCount; i++)
                                            {
                                                int nOperationIdx = oReader.ReadUInt16();
                                                byte nLength = oReader.ReadByte();
                                                string strComment = Program.m_oEncoding.GetString(oReader.ReadBytes(nLength), 0, nLength);

                                                // The text is read before this check, so an
                                                // out-of-range index skips the comment without
                                                // breaking alignment.
                                                if (nOperationIdx >= m_oReport.m_arReportOperations.Count ||
                                                    nOperationIdx < 0)
                                                    continue;

                                                m_oReport.m_arReportOperations[nOperationIdx].m_sComment = strComment;
                                            }
                                        }
                                        catch
                                        {
                                            // On any parse error the request form is closed
                                            // through Invoke and the exception is rethrown; the
                                            // outer handler reports it, the remaining bytes of the
                                            // chunk are abandoned and receiving resumes.
                                            if (Program.m_oRequestReportForm != null)
                                                Program.m_oRequestReportForm.Invoke(new MethodInvoker(Program.m_oRequestReportForm.Close));
                                            throw;
                                        }
                                        // The report form is notified only after the whole report
                                        // parsed without an exception.
                                        ReportReceived();
                                    }
                                    break;
                                // The server asks for credentials again; the login packet is
                                // resent on this receive thread.
                                case PACKET_ID.ntNeedLogin:
                                    {
                                        UserLogin();
                                    }
                                       break;
                                // Account status: a skipped 16-bit field, a skipped float, the
                                // status byte, a 16-bit byte count and a UTF-16 message.
                                case PACKET_ID.ntUserSpecalCondition:
                                    {
                                        // Статус аккаунта пользователя
                                        oReader.ReadUInt16();
                                        oReader.ReadSingle(); //состояние счета пользователя
                                        // Values outside the defined members still cast without
                                        // error and fall to the default branch.
                                        WORK_STATION iUserStatus = (WORK_STATION)oReader.ReadByte();
                                        // Size in bytes; characters are read two bytes each, so a
                                        // size of 10 yields 5 characters.
                                        ushort nBufferSize = oReader.ReadUInt16();
                                        string strMessage = new string(' ', 0);
                                        try
                                        {
                                            // Read errors are swallowed, so a truncated message is
                                            // shown with whatever characters were read.
                                            for(int j=0;j< nBufferSize/2; j++)
                                                strMessage += (char)oReader.ReadUInt16();
                                        }
                                        catch { }
                                        // The message text is used only for the blocked-user form.
                                        switch (iUserStatus)
                                        {
                                            case WORK_STATION.BLOCKED_USER:
                                                {
                                                    // Сообщение на экран о закрытии аккаунта. Тому,
                                                    // кто в этот аккаунт входит.
                                                    Program.ShowErrorForm("Счет заблокирован", strMessage);
                                                }
                                                break;
                                            case WORK_STATION.NEED_TO_CHANGE_PWD:
                                                {
                                                    // Окно запроса нового пароля.
                                                    Program.ShowChangePWDForm();
                                                }
                                                break;
                                            default: break;
                                        }
                                    }
                                    break;
                                // Version fields are read without braces or a body-length check;
                                // the last field is 32-bit while the others are 16-bit.
                                case PACKET_ID.ntServerVersionInfo:
                                    m_version.m_major = oReader.ReadInt16();
                                    m_version.m_minor = oReader.ReadInt16();
                                    m_version.m_release = oReader.ReadInt16();
                                    m_version.m_build = oReader.ReadInt32();
                                    break;

                                // Unknown IDs are logged and their body skipped using the length
                                // word, so parsing continues at the trailer.
                                default:
                                    Program.Log("Data server receive packetID=" + nPacketID);
                                    // Reading nDataByte bytes moves the position past the body
                                    // without interpreting it.
                                    oReader.ReadBytes(nDataByte);
                                    break;
                            }
                            // The trailer must repeat the packet ID; a mismatch means the bytes
                            // consumed did not match the declared layout.
                            nPacketID = (PACKET_ID)oReader.ReadByte();
                            // The exception lands in the general handler below, which reports it;
                            // the rest of the chunk is dropped and a new receive is armed.
                            if (nPacketID != m_nPacketID)
                                throw new Exception("Read packet error");
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // Socket errors reconnect, and the return prevents re-arming on the old socket
                // because Start arms its own receive.
                Reconnect();
                return;
            }
            catch (Exception oException)
            {
                // Parse errors are reported but do not reconnect; control falls through to re-arm
                // the receive.
                Program.ExceptionMessage(oException);
            }
            // Re-arming with the same StateObject reuses its buffer for the next chunk.
            try
            {
                if (oState.m_oSocket.Connected)
                {
                    // Nothing re-arms when the socket is no longer connected, which ends this
                    // receive chain.
                    oState.m_oSocket.BeginReceive(oState.m_arBuffer, 0,
                       StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), oState);
                }
            }
            catch (SocketException)
            {
                Reconnect();
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Empty-body response frame of 4 bytes: ID, zero length, ID.
        /// </summary>
        private void OnPing() {/*Отправка на сервер ответа на запрос связи.*/
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntPingResponse;
                ushort nDataLength = 0;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                // Layout matches what ReceiveCallback expects from the server: ID byte,
                // little-endian length written by BinaryWriter, body, trailer ID.
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Empty-body ntInit frame; sent from the ntLoginAccept handler right after login succeeds.
        /// </summary>
        public void Init()
        {/*Посылка пакета на сервер, сигнализирующего о том, что подключение установлено*/
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntInit;
                ushort nDataLength = 0;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Sends a terminal ID byte and the version string from the resources as UTF-16.
        /// </summary>
        public void SendTerminalInfo()
        {/*Отсылается версия терминала, с которого был вход на сервер.*/
            try
                {
                    PACKET_ID ntCommand = PACKET_ID.ntTerminalInfo;
                    string strVersion = Properties.Resources.Version;
                    Encoding encoding = Encoding.Unicode;
                    byte[] arBytes = encoding.GetBytes(strVersion);
                    // Encoding.Unicode produces two bytes per character, so the length is the
                    // version bytes plus the terminal ID byte; a 5-character version gives 11.
                    ushort nDataLength = (ushort)(strVersion.Length * 2 + 1);
                    byte nTerminalID = 3;// WM
                    MemoryStream mStream = new MemoryStream();
                    BinaryWriter oWriter = new BinaryWriter(mStream);
                    oWriter.Write((byte)ntCommand);
                    oWriter.Write(nDataLength);
                    // The terminal ID byte goes first in the body, ahead of the version bytes.
                    oWriter.Write(nTerminalID);
                    oWriter.Write(arBytes);
                    oWriter.Write((byte)ntCommand);
                    SendBuffer(mStream);
                }
                catch (Exception oException)
                {
                    Program.ExceptionMessage(oException);
                }
        }

        /// <summary>
        /// Sends ntLogin182 with the terminal ID, a localization byte and the encrypted "login
        /// password" text. Returns true once the frame has been handed to SendBuffer, which catches
        /// its own exceptions, so true does not prove delivery.
        /// </summary>
        private bool UserLogin()
        {/*Вход на сервер*/
            try
            {
                PACKET_ID ntCommand;
                byte nTerminalID;
                byte[] arEncryptedPassword;
                byte nLocalizationID;
                ntCommand = PACKET_ID.ntLogin182;
                nTerminalID = 22; // WM Mobile 22
                arEncryptedPassword = new byte[200];
                // Taken from the account's language and remapped below before sending.
                nLocalizationID = (byte)m_oAccount.language;

                // Login and password are joined with one space and encrypted together.
                string strPassword = m_oAccount.sLogin + " " + m_oAccount.sPassword;
                arEncryptedPassword = Encrypt(Program.m_oEncoding.GetBytes(strPassword));
                // Two header bytes plus one per character; login "abc" with password "xy" gives
                // "abc xy", 6 characters, so the length is 8.
                ushort nDataLength = (ushort)(2 + strPassword.Length);
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write(nTerminalID);
                // Values 0 and 2 are rewritten to 2 and 3; any other value is sent unchanged.
                switch (nLocalizationID)
                {
                    case 0: nLocalizationID = 2; break;
                    case 2: nLocalizationID = 3; break;
                    default: break;
                }
                oWriter.Write(nLocalizationID);
                // Writes as many encrypted bytes as the plain text has characters, matching the
                // length field above.
                oWriter.Write(arEncryptedPassword, 0, strPassword.Length);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream);
                return true;
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
            return false;
        }
        /// <summary>
        /// Connect blocks until a server accepts (or aborts the thread on exit), then the login is
        /// sent, the keep-alive timer is restarted, and the first BeginReceive arms
        /// ReceiveCallback; errors are reported rather than thrown.
        /// </summary>
        public override void Start()
        {
            try
            {
                // Connect assigns m_oSocket, which every later step in this method uses.
                Connect();
                UserLogin();

                StateObject state = new StateObject();
                state.m_oSocket = m_oSocket;
                // The previous session's timer is disposed first so pings from two timers never
                // run at once.
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }
                // Pings start 10 seconds after this call and repeat every 10 seconds on a timer
                // thread.
                m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback), null, 10 * 1000, 10 * 1000);
                // The state captures this socket, so the receive chain stays bound to it even
                // after Reconnect replaces m_oSocket.
                m_oSocket.BeginReceive(state.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Stops pings, shuts down receiving and closes the socket if connected; it does not set
        /// Program.m_bExit, so a later socket error can still trigger Reconnect.
        /// </summary>
        public override void Stop()
        {/*Остановка*/
            if (m_oKeepAliveTicker != null)
            {
                m_oKeepAliveTicker.Dispose();
                m_oKeepAliveTicker = null;
            }
            if (m_oSocket != null)
                if (m_oSocket.Connected)
                {
                    // Shutdown of the receive side precedes Close; a pending BeginReceive then
                    // completes and its callback finds the socket closed.
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
        }
        /// <summary>
        /// Serializes Reconnect between the receive callback, the timer thread and senders.
        /// </summary>
        private readonly object m_oReconnectLock = new object();

        /// <summary>
        /// Runs Start again under a lock when the current socket failed and the program is not
        /// exiting.
        /// </summary>
        private void Reconnect()
        {/*Повторное подключение к серверу*/
            // The keep-alive timer and the receive callback can both find the line broken: the
            // socket that failed is replaced once.
            Socket oFailedSocket = m_oSocket;
            lock (m_oReconnectLock)
            {
                // The socket captured before locking is compared with the current one: if another
                // thread already reconnected, the fields differ and this call returns without
                // touching the new socket.
                if (Program.m_bExit == false && oFailedSocket == m_oSocket)
                {
                    Program.Log("Data server reconnect");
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
                    catch (Exception) { }
                    // Start runs inside the lock and blocks in Connect, so concurrent callers wait
                    // and then skip because m_oSocket has changed.
                    Start();
                }
            }
        }
        /// <summary>
        /// Sends an empty ntRefresh frame; any data the server returns arrives through
        /// ReceiveCallback.
        /// </summary>
        public void Refresh()
        {
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntRefresh;
                ushort nDataLength = 0;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Linear search returning the first match, or null when the ID is absent, as before
        /// ntInstr arrives.
        /// </summary>
        public CInstrument GetInstrument(int nInstrumentID)
        {/*Возвращет информацию по инструменту (лот и имя) по данному ID*/
            foreach (CInstrument oInstrument in m_arInstruments)
            {
                if (nInstrumentID == oInstrument.nID)
                    return oInstrument;
            }
            return null;
        }
        /// <summary>
        /// Ordinal, case-sensitive name comparison; returns null when no instrument has that name.
        /// </summary>
        public CInstrument GetInstrument(string sName)
        {/*Возвращет информацию по инструменту (лот и имя) по данному имени*/
            foreach (CInstrument oInstrument in m_arInstruments)
            {
                if (sName == oInstrument.sName )
                {
                    return oInstrument;
                }
            }
            return null;
        }

        /// <summary>
        /// Timer callback sending an empty ntPing every 10 seconds; a socket error during the send
        /// makes SendBuffer call Reconnect.
        /// </summary>
        public void KeepAliveCallback(Object stateInfo)
        {
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntPing;
                ushort nDataLength = 0;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream); 
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Resolves the primary and secondary hosts for the account type into a list of endpoints,
        /// waits while none resolve, then tries endpoints in random order until one accepts and a
        /// zero-byte send succeeds. Returns true on success; repeats the whole process if every
        /// endpoint fails.
        /// </summary>
        protected override bool Connect()
        {/*Подключение к серверу*/
            // Leaves only by returning: after a successful connection, or after aborting the
            // thread on exit.
            while (true)
            {
                // Цикл соединения.

                m_arHostEndPoints.Clear();
                string strIP = "";
                int nPORT = 0;
                string strSecondaryIP = "";
                int nPORT2 = 0;
                // Account type selects which pair of configured hosts and ports is used; REAL and
                // any unlisted type use the real-server settings.
                switch (m_oAccount.nType)
                {
                    case ACCOUNT_TYPE.VIRTUAL:
                        {/*Виртуальный*/
                            strIP = Program.m_config.VirtualDataServerPrimaryIP;
                            nPORT = Program.m_config.VirtualDataServerPrimaryIPPort;
                            strSecondaryIP = Program.m_config.VirtualDataServerSecondaryIP;
                            nPORT2 = Program.m_config.VirtualDataServerSecondaryIPPort;
                        }
                        break;
                    case ACCOUNT_TYPE.BUKA:
                        {/*Буква*/
                            strIP = Program.m_config.RealFBDataServerPrimaryIP;
                            nPORT = Program.m_config.RealFBDataServerPrimaryIPPort;
                            strSecondaryIP = Program.m_config.RealFBDataServerSecondaryIP;
                            nPORT2 = Program.m_config.RealFBDataServerSecondaryIPPort;
                        }
                        break;
                    // The default label shares this branch, so an unexpected account type still
                    // gets a server.
                    case ACCOUNT_TYPE.REAL:
                    default:
                        {/*Реальный*/
                            strIP = Program.m_config.RealDataServerPrimaryIP;
                            nPORT = Program.m_config.RealDataServerPrimaryIPPort;
                            strSecondaryIP = Program.m_config.RealDataServerSecondaryIP;
                            nPORT2 = Program.m_config.RealDataServerSecondaryIPPort;
                        }
                        break;
                }
                string sHostName = strIP;
                int nPort = nPORT;
                
                try
                {
                    // DNS failures are swallowed, so an unresolved primary host just contributes
                    // no endpoints.
                    IPHostEntry ipHostEntry = Dns.GetHostEntry(sHostName);
                    System.Net.IPAddress[] arIP = ipHostEntry.AddressList;
                    foreach (System.Net.IPAddress address in arIP)
                    {
                        IPEndPoint oHostEndPoint = new IPEndPoint(address, nPort);
                        m_arHostEndPoints.Add(oHostEndPoint);
                    }
                }
                catch (Exception)
                { }
                    {// ипы и порт - это вторичный сервер данных.
                        // The secondary host is resolved unconditionally and its endpoints are
                        // added after the primary's.
                        sHostName = strSecondaryIP;
                        nPort = nPORT2;
                        try
                        {
                            IPHostEntry ipHostEntry = Dns.GetHostEntry(sHostName);
                            System.Net.IPAddress[] arIP = ipHostEntry.AddressList;
                            foreach (System.Net.IPAddress address in arIP)
                            {
                                IPEndPoint oHostEndPoint = new IPEndPoint(address, nPort);
                                m_arHostEndPoints.Add(oHostEndPoint);
                            }
                        }
                        catch (Exception)
                        { }
                    }

                    // Если у нас две попытки соединения закончились нулем, то должна 
                    // быть информация о том, что у нас проблема с интернетом
                    if (m_arHostEndPoints.Count == 0)
                        while (!Program.ShowLoseInternetMessage()
                            && !Program.m_bSomeoneConnected/*кто-то установил соединение*/)
                        {
                            // While waiting for a connection to become possible, an exit request
                            // aborts the current thread.
                            if (Program.m_bExit)
                            {
                                Thread.CurrentThread.Abort();
                                return false;
                            }
                            Thread.Sleep(5000);
                        }
                    // Set once endpoints exist, which also ends the waiting loop of any other
                    // connection that checks this flag.
                    Program.m_bSomeoneConnected = true;
                    // One IPv4 TCP socket is created per pass of the outer loop and stored in
                    // m_oSocket before connecting; Reconnect compares against this field.
                    m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Далее просто пытаемся установить соединение с двумя серверами.
                    while (m_arHostEndPoints.Count > 0)
                    {
                        // Random is created on each pick; with three endpoints left the index is
                        // 0, 1 or 2.
                        Random oRandom = new Random();
                        // Random choice spreads connections over all resolved addresses of both
                        // hosts.
                        int nHostNumberInList = oRandom.Next(0, m_arHostEndPoints.Count);
                        IPEndPoint oHostEndPoint = m_arHostEndPoints[nHostNumberInList];
                        

                        try
                        {
                            // A refused or unreachable endpoint throws and is handled below.
                            m_oSocket.Connect(oHostEndPoint);
                        }
                        catch (Exception)
                        {
                            Program.Log("Data server connect failed " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());
                            // Failed endpoints are dropped; when the list empties the inner loop
                            // ends and the outer loop resolves the hosts again.
                            m_arHostEndPoints.Remove(oHostEndPoint);
                            continue;
                        }
                        // Probes the fresh connection with empty sends until it either proves
                        // connected or fails with a socket error.
                        while (true)// Потому что рабочую часть по соединению необходимо было отдельно проверять если было исключение недостижимости сервера.
                        {
                            try
                            {
                                byte[] arBytes = new byte[1];
                                // A zero-byte send checks the connection without transmitting any
                                // data.
                                m_oSocket.Send(arBytes, 0, 0);

                                if (m_oSocket.Connected)
                                {
                                    Program.Log("Data server connected " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());
                                    return true;
                                }
                            }
                            catch (SocketException soex)
                            {
                                int nErrorCode = soex.NativeErrorCode;
                                // This native error code is treated as transient: wait 100 ms and
                                // probe again.
                                if (nErrorCode.Equals(10035)) // параллельная нагрузка сетевого сокета во время попытки отравить кидает это исключение. Это тестовая отправка данных. Просто отправляем еще раз
                                {
                                    Thread.Sleep(100);
                                    continue;
                                }
                                Program.Log("Data server connect failed " + oHostEndPoint.Address.ToString() + ":" + oHostEndPoint.Port.ToString());
                                // Any other socket error marks the endpoint as failed and moves on
                                // to another.
                                m_arHostEndPoints.Remove(oHostEndPoint);
                                break;
                            }
                            catch (Exception)
                            {
                                // Non-socket exceptions are retried every 100 ms with no limit.
                                Thread.Sleep(100); continue;
                            }
                        }
                    }
            }
        }
        /// <summary>
        /// Sends the written part of a frame stream; a missing socket or a socket error leads to
        /// Reconnect, and other exceptions are reported.
        /// </summary>
        private void SendBuffer(MemoryStream mStream) {
            /*Отправка данных серверу*/
            if (m_oSocket == null)
                Reconnect();
            try
            {
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the data, so the stream's Length bounds what is sent.
                m_oSocket.Send(mStream.GetBuffer(), (int)mStream.Length, SocketFlags.None);
            }
            catch (SocketException)
            {
                // A failed send is not retried after reconnecting; the frame is lost.
                Reconnect();
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// Sends ntChDepo with the new deposit as a 4-byte float; the server's answer arrives as
        /// ntChangeDepoConfirm or ntChangeDepo.
        /// </summary>
        public void ChangeDeposit(float fNewDeposit) {
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntChDepo;
                // Body is exactly the one float.
                ushort nDataLength = 4;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                oWriter.Write(fNewDeposit);
                oWriter.Write((byte)ntCommand);

                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Sends ntBriefReport for the given day; the report arrives later as ntReport and is
        /// parsed into m_oReport.
        /// </summary>
        public void RequestReport(DateTime dateTime) {/*Запрос отчета*/
            try
            {
                PACKET_ID ntCommand = PACKET_ID.ntBriefReport;
                ushort nDataLength = 4;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                ushort nDate;
                ushort nTime;
                // Converts the DateTime into the server's 16-bit date and time words.
                Program.DateTimeToIDSTime(dateTime, out nDate, out nTime);
                oWriter.Write(nDate);
                // Zero is sent in place of the time word, so the request is keyed by the date
                // alone.
                oWriter.Write((ushort)0);
                oWriter.Write((byte)ntCommand);

                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        /// <summary>
        /// Checks a lot, ignoring its sign, against the server's minimum and maximum with a 0.00001
        /// tolerance.
        /// </summary>
        public bool IsLotValid(float fLot)
        {
            // Sell lots may be negative; -0.5 is checked as 0.5.
            if (fLot < 0)
                fLot = -fLot;
            // Checked only once at least one limit differs from its default; with min 0.1 and max
            // 10, a lot of 0.1 passes (difference 0) and 10.5 fails (10 - 10.5 = -0.5).
            if (m_fMinLot > 0 || m_fMaxLot < float.MaxValue)
                if ((fLot - m_fMinLot) < -0.00001f || (m_fMaxLot - fLot) < -0.00001f)
                    return false;
            return true;
        }

        /// <summary>
        /// Sends the old and new passwords encrypted together under the packet ID chosen by the
        /// caller; the answer comes back as ntPasswordChanged or ntPasswordChangedFailed.
        /// </summary>
        public void ChangePassword(string sOldPassword, string sNewPassword,PACKET_ID nRequestPacketID){
                /*Посылка данных о смене пароля с указанием старого*/
            try
            {
                PACKET_ID ntCommand = nRequestPacketID;
                byte[] arEncryptedPassword = new byte[1000];
                // A carriage return separates the old password from the new one.
                string strOldAndNewPassword = sOldPassword + "\r" + sNewPassword;
                arEncryptedPassword = Encrypt(Program.m_oEncoding.GetBytes(strOldAndNewPassword));
               
                // One byte per character of the joined text, matching the count of encrypted bytes
                // written below.
                ushort nDataLength = (ushort)strOldAndNewPassword.Length;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)ntCommand);
                oWriter.Write(nDataLength);
                // Writes exactly as many encrypted bytes as the length field declares.
                oWriter.Write(arEncryptedPassword, 0, strOldAndNewPassword.Length);
                oWriter.Write((byte)ntCommand);
                SendBuffer(mStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
    }
}
