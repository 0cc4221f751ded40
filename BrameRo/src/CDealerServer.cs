/*
 * Keeps the client's TCP session with the dealer server: it picks primary and backup endpoints by
 * account type, logs in, pings every 10 seconds, turns incoming packets into account, instrument
 * and report data and form notifications, and builds outgoing order and request packets. Every
 * frame in both directions is one id byte, a little-endian ushort body length, the body, and the
 * same id byte again as a trailer. Start runs Connect, then UserLogin, then posts the first
 * asynchronous receive, and ReceiveCallback posts the next receive itself after each chunk.
 * Reconnect closes the session and calls Start again. State is shared through
 * Program.m_oDataServer, the account object, the static keep-alive timer and the pending buy/sell
 * fields, which are replayed after each accepted login.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CustumisationsM;
using BrameRo.Servers;
using BrameRo.Properties;




namespace BrameRo
{
    /// <summary>
    /// One instance serves one account; its receive handler runs on thread-pool threads and reaches
    /// the forms only through the Invoke helpers below.
    /// </summary>
    public class CDealerServer : CServer
    {
        /// <summary>
        /// Written as the first body byte of every login frame built by UserLogin; the field is
        /// public, so it can be changed before Start.
        /// </summary>
        public byte nProtocolVersion = 22;
        /// <summary>
        /// Set once in the constructor. It supplies the login credentials and the login id, and the
        /// receive loop fills its deposit, orders, positions and restrictions.
        /// </summary>
        CAccount m_oAccount;
        /// <summary>
        /// Holds the id of the frame being parsed. After the body is read, the trailing byte must
        /// equal it, or ReceiveCallback throws "Read packet error".
        /// </summary>
        private PACKET_ID m_nPacketID;

        /// <summary>
        /// Keeps its constructor values until an ntServerVersionInfo packet overwrites the major,
        /// minor, release and build fields.
        /// </summary>
        public CVersion m_version = new CVersion(1,0,0,0,1);
        

        /// <summary>
        /// Static, so every CDealerServer instance shares one timer. Start, Stop, Reconnect and the
        /// finalizer each dispose it, and Start creates a new one that fires KeepAliveCallback
        /// after 10 s and then every 10 s.
        /// </summary>
        private static System.Threading.Timer m_oKeepAliveTicker;
               
        /// <summary>
        /// Describes the last Buy or Sell that has no deal answer yet: instrument, lot and
        /// direction. While the instrument is non-null, each accepted login sends the same order
        /// again. ntBoughtNlf, ntSoldNlf and ntReject set it back to null.
        /// </summary>
        private CInstrument m_oBuySellRequestInstrument;
        private float m_fBuySellRequestLot;
        private bool m_bBuySellRequestIsBuy;
        /// <summary>
        /// Buy and Sell set it to false right after sending. While it is false, an ntReject with
        /// reason rrAfterDeal is not shown; a deal answer or any other reject sets it back to true.
        /// </summary>
        private bool m_bAfterDealRejectEnable = true;//ставим true в тот момент когда получаем ответ на покупку/продажу

        /// <summary>
        /// Only stores the account; no connection is made until Start is called.
        /// </summary>
        public CDealerServer(CAccount oAccount)
        {
            m_oAccount = oAccount;
        }

        /// <summary>
        /// Acts only when the socket exists and is still connected. Because the timer field is
        /// static, disposing it here also stops keep-alives for any other instance.
        /// </summary>
        ~CDealerServer()
        {
            if (m_oSocket != null)
                if (m_oSocket.Connected)
                {
                    if (m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }
                    m_oSocket.Close();
                }
        }

        private delegate void OnPriceReceiveDelegate();
        /// <summary>
        /// The helpers below share one pattern: when the form exists and InvokeRequired is true,
        /// the form method runs on the UI thread through a synchronous Invoke, so the receive
        /// thread waits until the handler returns. When the form is null, or the caller is already
        /// on the UI thread, nothing is called at all. This one tells the new-position form that a
        /// price has been stored in its instrument.
        /// </summary>
        void OnPriceReceive()
        {
            if (Program.m_oNewPositionForm != null)
                if (Program.m_oNewPositionForm.InvokeRequired)
                    Program.m_oNewPositionForm.Invoke(new OnPriceReceiveDelegate(Program.m_oNewPositionForm.OnPriceReceive));
        }

        private delegate void ResetButtonStatePositionFormDelegate();
        /// <summary>
        /// Called after ntReject (except an rrAfterDeal reason) and after ntRejectRestr, so the
        /// new-position form can reset its buttons.
        /// </summary>
        void OnResetButtonStatePositionForm()
        {
            if (Program.m_oNewPositionForm != null)
                if (Program.m_oNewPositionForm.InvokeRequired)
                    Program.m_oNewPositionForm.Invoke(new ResetButtonStatePositionFormDelegate(Program.m_oNewPositionForm.ResetButtonState));
        }
        
        private delegate void OnConfirmOrderReceiveDelegate();
        /// <summary>
        /// Used by the confirmations of plain order add, replace and remove. It runs before the
        /// frame body is read, which is harmless because the reader is local to ReceiveCallback.
        /// </summary>
        void OnConfirmOrderReceive()
        {
            if (Program.m_oNewOrderForm != null)
                if (Program.m_oNewOrderForm.InvokeRequired)
                    Program.m_oNewOrderForm.Invoke(new OnConfirmOrderReceiveDelegate(Program.m_oNewOrderForm.OnConfirmOrderReceive));
        }

        private delegate void OnConfirmOCOOrderReceiveDelegate();
        /// <summary>
        /// Notifies the OCO order form when an ntConfirmOCONlf frame arrives.
        /// </summary>
        void OnConfirmOCOOrderReceive()
        {
            if (Program.m_oNewOCOOrderForm != null)
                if (Program.m_oNewOCOOrderForm.InvokeRequired)
                    Program.m_oNewOCOOrderForm.Invoke(new OnConfirmOCOOrderReceiveDelegate(Program.m_oNewOCOOrderForm.OnConfirmOCOOrderReceive));
        }

        private delegate void OnConfirmIDOrderReceiveDelegate();
        /// <summary>
        /// Notifies the if-done order form when an ntConfirmIfDoneNlf frame arrives.
        /// </summary>
        void OnConfirmIDOrderReceive()
        {
            if (Program.m_oNewIDOrderForm != null)
                if (Program.m_oNewIDOrderForm.InvokeRequired)
                    Program.m_oNewIDOrderForm.Invoke(new OnConfirmIDOrderReceiveDelegate(Program.m_oNewIDOrderForm.OnConfirmIDOrderReceive));
        }

        private delegate void OnRejectOrderReceiveDelegate();
        /// <summary>
        /// Notifies the plain order form of an ntRejectOrder before the reason byte is read and
        /// shown.
        /// </summary>
        void OnRejectOrderReceive()
        {
            if (Program.m_oNewOrderForm != null)
                if (Program.m_oNewOrderForm.InvokeRequired)
                {
                    Program.m_oNewOrderForm.Invoke(new OnRejectOrderReceiveDelegate(Program.m_oNewOrderForm.OnRejectOrderReceive));
                }
        }

        private delegate void OnRejectOCOOrderReceiveDelegate();
        /// <summary>
        /// Notifies the OCO order form of an ntRejectOCO before the reason byte is read and shown.
        /// </summary>
        void OnRejectOCOOrderReceive()
        { 
            if (Program.m_oNewOCOOrderForm != null)
                if (Program.m_oNewOCOOrderForm.InvokeRequired)
                {
                    Program.m_oNewOCOOrderForm.Invoke(new OnRejectOCOOrderReceiveDelegate(Program.m_oNewOCOOrderForm.OnRejectOCOOrderReceive));
                }
        }

        private delegate void OnRejectIDOrderReceiveDelegate();
        /// <summary>
        /// Notifies the if-done order form of an ntRejectIfDone before the reason byte is read and
        /// shown.
        /// </summary>
        void OnRejectIDOrderReceive()
        {
            if (Program.m_oNewIDOrderForm != null)
                if (Program.m_oNewIDOrderForm.InvokeRequired)
                {
                    Program.m_oNewIDOrderForm.Invoke(new OnRejectIDOrderReceiveDelegate(Program.m_oNewIDOrderForm.OnRejectIDOrderReceive));
                }
        }

        private delegate void OnNeedCloseAnotherLoginDelegate();

        private delegate void CloseMainFormDelegate();
        /// <summary>
        /// After the main form is closed on its own thread, Program.m_oMainForm is cleared so later
        /// helpers see null and skip. When this is called on the UI thread, neither step happens.
        /// </summary>
        void CloseMainForm()
        {
            if (Program.m_oMainForm != null)
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new CloseMainFormDelegate(Program.m_oMainForm.Close));
                    Program.m_oMainForm = null;
                }
        }

        private delegate void UpdateFormDelegate();
        /// <summary>
        /// Asks the main form to redraw after deposit, orders, positions or the instrument list
        /// have changed.
        /// </summary>
        void UpdateForm()
        {
            if (Program.m_oMainForm != null)
                if (Program.m_oMainForm.InvokeRequired)
                    Program.m_oMainForm.Invoke(new  UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
            
        }

        private delegate void ShowDealerMessageDelegate();
        /// <summary>
        /// The text travels through Program.m_sDealerMessage, so callers set it first, as the
        /// ntMessage and ntNotWorkTime cases do.
        /// </summary>
        void ShowDealerMessageForm()
        {
            if (Program.m_oMainForm != null)
                if (Program.m_oMainForm.InvokeRequired)
                    Program.m_oMainForm.Invoke(new ShowDealerMessageDelegate(Program.m_oMainForm.ShowDealerMessage));

        }

        private delegate void ShowAccountRestrictsFormDelegate();
        /// <summary>
        /// Displays m_oAccount.m_arRestricts once an ntRestricts frame has rebuilt it.
        /// </summary>
        void ShowAccountRestrictsForm()
        {
            if (Program.m_oMainForm != null)
                if (Program.m_oMainForm.InvokeRequired)
                    Program.m_oMainForm.Invoke(new ShowAccountRestrictsFormDelegate(Program.m_oMainForm.ShowAccountRestrictsForm));
        }

        private delegate void ReportReceivedDelegate();
        /// <summary>
        /// Tells the report form that Program.m_oDataServer.m_oReport has been refilled.
        /// </summary>
        void ReportReceived()
        {
            if (Program.m_oRequestReportForm != null)
                if (Program.m_oRequestReportForm.InvokeRequired)
                    Program.m_oRequestReportForm.Invoke(new ReportReceivedDelegate(Program.m_oRequestReportForm.ReportReceived));
        }

        /// <summary>
        /// Completes one asynchronous receive, parses the chunk as a run of frames, then posts the
        /// next BeginReceive with the same state object, so only one receive is pending at a time.
        /// A SocketException calls Reconnect and returns without re-arming, because Start inside
        /// Reconnect posts a receive on the new socket. Any other exception is reported, the rest
        /// of the chunk is dropped, and the receive is still re-armed.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject oState = (StateObject)ar.AsyncState;

            try
            {
                if (oState.m_oSocket.Connected)
                {

                    // A result of 0 bytes means the peer closed the connection, so the session is
                    // rebuilt by Reconnect.
                    int nReceiveLen = oState.m_oSocket.EndReceive(ar);
                    if (nReceiveLen == 0)
                    {
                        Reconnect();
                        return;
                    }
                    if (nReceiveLen > 0)
                    {
                        // All bytes parsed in this call sit in one MemoryStream. Extra reads are
                        // appended to its end, so nReceiveLen always equals the number of valid
                        // bytes and Position marks how far parsing has got.
                        MemoryStream mStream = new System.IO.MemoryStream();
                        BinaryReader oReader = new BinaryReader(mStream);
                        mStream.Write(oState.m_arBuffer, 0, nReceiveLen);
                        mStream.Seek(0, System.IO.SeekOrigin.Begin);
                        // One chunk can hold several frames, and any bytes fetched beyond the
                        // current frame stay in the stream for the next pass of this loop.
                        while (oReader.BaseStream.Position < nReceiveLen)
                        {
                            // The id is read before the completeness check, so only the rest of a
                            // frame can be split across reads. For example, with 4 bytes left
                            // after the id and a length word of 10, 10 + 3 = 13 > 4, so reading
                            // continues until at least 13 bytes follow the id.
                            PACKET_ID nPacketID = (PACKET_ID)oReader.ReadByte();
                            m_nPacketID = nPacketID;
                            // Waits for the length word, the body and the trailer byte
                            while ((nReceiveLen - oReader.BaseStream.Position < 2) || (BitConverter.ToUInt16(mStream.GetBuffer(), (int)oReader.BaseStream.Position) + 3 > (nReceiveLen - oReader.BaseStream.Position)))
                            {
                                // The top-up is a blocking read of up to 5000 bytes on m_oSocket,
                                // made while the asynchronous receive is not pending.
                                byte[] arBuffer = new byte[5000];
                                int nRLen = m_oSocket.Receive(arBuffer);
                                if (nRLen == 0)
                                {
                                    Reconnect();
                                    return;
                                }
                                nReceiveLen += nRLen;
                                // The parse position is saved, the new bytes are written at the
                                // end, and the position is restored, so parsing resumes right
                                // after the id byte.
                                long nPos = oReader.BaseStream.Position;
                                oReader.BaseStream.Seek(0, SeekOrigin.End);
                                oReader.BaseStream.Write(arBuffer, 0, nRLen);
                                oReader.BaseStream.Seek(nPos, SeekOrigin.Begin);
                            }
                            // The length counts only the body; it excludes both id bytes and the
                            // length word itself.
                            ushort nLen = oReader.ReadUInt16();


                            switch (nPacketID)
                            {
                                case PACKET_ID.ntInstrInfo:
                                    {
                                        // Each record is 15 bytes: a 7-byte zero-padded name
                                        // followed by spread, long swap, short swap and pip price
                                        // at 2 bytes each. For example, nLen 45 gives 3 records,
                                        // which are appended to the instrument info list.
                                        int nCount = nLen / 15;
                                        for (int nIdx = 0; nIdx < nCount; nIdx++)
                                        {
                                            string sName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                            ushort nSpread = oReader.ReadUInt16();
                                            short nLongSwap = oReader.ReadInt16();
                                            short nShortSwap = oReader.ReadInt16();
                                            ushort nPipsPrice = oReader.ReadUInt16();

                                            CInstrumentInfo oInstrumentInfo = new CInstrumentInfo(sName, nSpread, nLongSwap, nShortSwap, nPipsPrice);
                                            Program.m_oDataServer.m_arInstrumentInfos.Add(oInstrumentInfo);
                                        }
                                        break;
                                    }
                                case PACKET_ID.ntUserInfo:
                                    {
                                       
                                            
                                       // The first word of the body is skipped and the deposit
                                       // follows. For example, nLen 20 leaves 14 bytes of group
                                       // name.
                                       oReader.ReadUInt16();
                                        m_oAccount.fDeposit = oReader.ReadSingle();

                                        m_oAccount.sGroupName = Program.m_oEncoding.GetString(oReader.ReadBytes(nLen - 2 - 4), 0, nLen - 2 - 4); //Ушла банка - минус 2 байта, Ушла баланс - минус 4 байта
                                        UpdateForm();
                                        break;
                                    }
                                case PACKET_ID.ntChangeOrder:
                                    {
                                        // A leading word is skipped. The lot arrives in hundredths
                                        // (raw 150 gives 1.5), while the price is stored in fPrice
                                        // as its raw integer, not divided by the divisor.
                                        oReader.ReadUInt16();
                                        int nInstrumentID = oReader.ReadByte();
                                        float fLot = oReader.ReadSingle();
                                        fLot /= 100.0f;
                                        ushort nPrice = oReader.ReadUInt16();
                                        int nOrderID = (int)oReader.ReadUInt32();
                                        int nType = oReader.ReadByte();
                                        ORDER_STATE nState = (ORDER_STATE)oReader.ReadByte();
                                        ushort nDate = oReader.ReadUInt16();
                                        ushort nTime = oReader.ReadUInt16();
                                        DateTime dtDateTime = Program.IDSTimeToDateTime(nDate, nTime);

                                        COrder oOrder = m_oAccount.GetOrder(nOrderID);
                                        // A zero lot signals removal: the order with that id is
                                        // deleted if it is known, and nothing happens otherwise. A
                                        // non-zero lot updates an existing order in place or
                                        // appends a new one.
                                        if (fLot == 0)
                                        {
                                            if (oOrder != null)
                                                m_oAccount.DeleteOrder(oOrder);
                                        }
                                        else
                                        {
                                            bool bNewOrder = false;
                                            if (oOrder == null)
                                            {
                                                oOrder = new COrder();
                                                bNewOrder = true;
                                            }
                                            oOrder.nID = nOrderID;
                                            oOrder.nInstrumentID = nInstrumentID;
                                            oOrder.fLot = fLot;
                                            oOrder.fPrice = nPrice;
                                            oOrder.nState = nState;
                                            oOrder.dtDateTime = dtDateTime;
                                            oOrder.nSLTPType = (ORDER_SLTP_TYPE)nType;
                                            if (bNewOrder)
                                                m_oAccount.m_arOrders.Add(oOrder);
                                        }

                                        // The order list is sorted again after every change,
                                        // deletions included, before the main form redraws.
                                        m_oAccount.SortOrderList();
                                        UpdateForm();
                                        break;
                                    }
                                case PACKET_ID.ntMessage:
                                    {
                                        // The whole body is the message text in
                                        // Program.m_oEncoding.
                                        string sMessage = Program.m_oEncoding.GetString(oReader.ReadBytes(nLen), 0, nLen);
                                        Program.m_sDealerMessage = sMessage;
                                        ShowDealerMessageForm();
                                        break;
                                    }
                                case PACKET_ID.ntInstr:
                                    {
                                        // The list is rebuilt from scratch. Each record is 19
                                        // bytes: 7-byte name, 7-byte cross-quote name, ushort
                                        // divisor, then reverse, precision-digit and id bytes. For
                                        // example, nLen 38 gives 2 instruments.
                                        Program.m_oDataServer.m_arInstruments.Clear();
                                        int nCount = nLen / 19;
                                        for (int nIdx = 0; nIdx < nCount; nIdx++)
                                        {
                                            CInstrument oInstrument = new CInstrument();
                                            oInstrument.sName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                            oInstrument.sXQuote = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                            oInstrument.nDivisor = oReader.ReadUInt16();
                                            oInstrument.nReverse = oReader.ReadByte();
                                            oInstrument.nPrecisionDigits = oReader.ReadByte();
                                            oInstrument.nID = oReader.ReadByte();
                                            Program.m_oDataServer.m_arInstruments.Add(oInstrument);
                                        }
                                        // After the list is replaced, position subscriptions and
                                        // the quote server's instrument data are refreshed against
                                        // it.
                                        m_oAccount.SubscribePositionsInstruments();
                                        Program.m_oQuotesServer.UpdateInstrumentsData();
                                        UpdateForm();
                                        break;
                                    }
                                case PACKET_ID.ntChangeDepo:
                                    {
                                        // A leading word is skipped, then the new deposit is
                                        // stored.
                                        oReader.ReadUInt16();
                                        m_oAccount.fDeposit = oReader.ReadSingle();
                                        UpdateForm();
                                        break;
                                    }
                                case PACKET_ID.ntRestricts:
                                    {
                                        m_oAccount.m_arRestricts.Clear();
                                        // Each record is 8 bytes: instrument id, signed 16-bit lot
                                        // in hundredths, type code and a deposit float. A type
                                        // code not listed below leaves nType at its default value.
                                        int nCount = nLen / 8;
                                        for (int nIdx = 0; nIdx < nCount; nIdx++)
                                        {
                                            CRestrict oRestrict = new CRestrict();

                                            oRestrict.nInstrumentID = oReader.ReadByte();
                                            // For example, raw 250 gives 2.5 lots.
                                            oRestrict.fLot = oReader.ReadInt16() / 100.0f;
                                            byte type = oReader.ReadByte();
                                            switch (type)
                                            {
                                                case 2: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotOper; break;
                                                case 4: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotPos; break;
                                                case 5: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotAll; break;
                                                case 7: oRestrict.nType = RESTRICT_TYPE.rstrMinLot; break;
                                                case 9: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosPos; break;
                                                case 10: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosAll; break;
                                                case 11: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfPos; break;
                                                case 12: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfAll; break;
                                                case 14: oRestrict.nType = RESTRICT_TYPE.rstrIstrProhibit; break;
                                            }
                                            oRestrict.fDeposit = oReader.ReadSingle();
                                            m_oAccount.m_arRestricts.Add(oRestrict);
                                        }
                                        ShowAccountRestrictsForm();
                                                     
                                        break;
                                    }
                                case PACKET_ID.ntReport:
                                    {
                                        // This body is read by its own counts, not by nLen, so
                                        // every field has to be read exactly for the trailing id
                                        // to line up.
                                        Program.m_oDataServer.m_oReport.m_arReportOperations.Clear();
                                        Program.m_oDataServer.m_oReport.m_arReportPositions.Clear();
                                        Program.m_oDataServer.m_oReport.m_fDeposit = oReader.ReadSingle();
                                        int nNumOperations = oReader.ReadInt16();
                                        int nNumPositions = oReader.ReadInt16();
                                        int nNumComments = oReader.ReadInt16();
                                        ushort nDate = oReader.ReadUInt16();
                                        ushort nTime = oReader.ReadUInt16();
                                        Program.m_oDataServer.m_oReport.m_oDateTime = Program.IDSTimeToDateTime(nDate, nTime);

                                        for (int nIdx = 0; nIdx < nNumOperations; nIdx++)
                                        {
                                            CReportOperation oReportOperation = new CReportOperation();
                                            ushort nOperationDate = oReader.ReadUInt16();
                                            ushort nOperationTime = oReader.ReadUInt16();
                                            oReportOperation.m_oDateTime = Program.IDSTimeToDateTime(nOperationDate, nOperationTime);
                                            oReportOperation.m_oInstrument = Program.m_oDataServer.GetInstrument(oReader.ReadByte());
                                            // Operation lots come in millionths (raw 1500000 gives
                                            // 1.5), while the position lots below come in
                                            // hundredths.
                                            oReportOperation.m_fLot = oReader.ReadSingle() / 1000000;
                                            // The rate is read even when the instrument is
                                            // unknown, to keep the reader aligned. When the
                                            // instrument is known, the rate is raw divided by
                                            // 10^precision: 13520 with 4 digits gives 1.352.
                                            if (oReportOperation.m_oInstrument == null)
                                                oReader.ReadUInt16();
                                            else
                                                oReportOperation.m_fRate = (float)oReader.ReadUInt16() / (int)(Math.Pow(10, oReportOperation.m_oInstrument.nPrecisionDigits));
                                            oReportOperation.m_nID = oReader.ReadByte();
                                            oReportOperation.m_fProfit = oReader.ReadSingle();
                                            oReportOperation.m_fCommission = oReader.ReadSingle();
                                            oReportOperation.m_fDeposit = oReader.ReadSingle();

                                            Program.m_oDataServer.m_oReport.m_arReportOperations.Add(oReportOperation);
                                        }

                                        // Positions use a 32-bit rate. A position whose instrument
                                        // id is unknown is read in full and then discarded.
                                        for (int nIdx = 0; nIdx < nNumPositions; nIdx++)
                                        {
                                            CReportPosition oReportPosition = new CReportPosition();
                                            oReportPosition.m_oInstrument = Program.m_oDataServer.GetInstrument(oReader.ReadByte());
                                            oReportPosition.m_fLot = oReader.ReadSingle() / 100;
                                            if (oReportPosition.m_oInstrument == null)
                                                oReader.ReadUInt32();
                                            else
                                                oReportPosition.m_fRate = (float)oReader.ReadUInt32() / (int)(Math.Pow(10, oReportPosition.m_oInstrument.nPrecisionDigits));

                                            if (oReportPosition.m_oInstrument != null)
                                                Program.m_oDataServer.m_oReport.m_arReportPositions.Add(oReportPosition);
                                        }

                                        // Each comment is an operation index, a length byte and
                                        // the text. It is attached only when the index falls
                                        // inside the operation list read above, where index 0 is
                                        // the first operation; otherwise it is discarded.
                                        for (int nIdx = 0; nIdx < nNumComments; nIdx++)
                                        {
                                            int nOperationIdx = oReader.ReadUInt16();
                                            int nSize = oReader.ReadByte();

                                            string sComment = Program.m_oEncoding.GetString(oReader.ReadBytes(nSize), 0, nSize);
                                            if ((nOperationIdx >= 0) && (nOperationIdx < Program.m_oDataServer.m_oReport.m_arReportOperations.Count))
                                            {
                                                Program.m_oDataServer.m_oReport.m_arReportOperations[nOperationIdx].m_sComment = sComment;
                                            }
                                        }

                                        ReportReceived();

                                        break;
                                    }
                                case PACKET_ID.ntLoginReject:
                                    {
                                        // The reason byte indexes the localized login reject
                                        // reasons; a code outside that list is only logged.
                                        int nReasonCode = oReader.ReadByte();
                                        m_oAccount.IsLogined = false;
                                        if ((nReasonCode < 0) || (nReasonCode >= Program.m_oLocalization.arsLoginRejectReasons.Count))
                                        {
                                            Program.Log("DealerServer receive ntLoginReject. Code unknown: " + nReasonCode.ToString());
                                        }
                                        else
                                        {
                                            //если выбран неправильный логин или пароль, мы ждем ответа от терминального сервера, что бы понять, какой именно логин или пароль
                                            //неверен. А тут, если терминальный сервер неверно ответил, то нужно закрыть главную форму, что бы небыло перезахода по кругу.
                                            //собственно, если терминальный сервер невернул жлобам, что логин неверный, то нужно выйти из программы.
                                            if (Program.m_bExit == false)
                                            {
                                                MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[nReasonCode]);
                                                Program.Log("DealerServer receive ntLoginReject: " + ((LOGIN_REJECT_REASON)nReasonCode).ToString());
                                            }
                                        }

                                        // The logged-in event is set on both reject and accept so
                                        // that anything waiting on it wakes up; by this point
                                        // IsLogined is already false. The program is then marked
                                        // as exiting, which also makes Reconnect return without
                                        // rebuilding.
                                        m_oServerLoginedEvent.Set();


                                        Program.m_bExit = true;
                                        Program.Exit();

                                        break;
                                    }
                                case PACKET_ID.ntLoginAccept:
                                    {
                                        // The login id is stored and then written into every later
                                        // request frame, such as RequestQuote, Buy, Sell and the
                                        // order packets.
                                        ushort nLoginID = oReader.ReadUInt16();
                                        m_oAccount.nLoginID = nLoginID;
                                        m_oAccount.IsLogined = true;
                                        m_oServerLoginedEvent.Set();

                                        // A Buy or Sell still pending from before this login, for
                                        // example one sent just before a reconnect, is sent again
                                        // here with the same instrument, lot and direction.
                                        if (m_oBuySellRequestInstrument != null)
                                        {
                                            if (m_bBuySellRequestIsBuy)
                                                Buy(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                            else
                                                Sell(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                        }

                                        // Terminal info is sent after every accepted login,
                                        // including the logins that follow a reconnect.
                                        SendTerminalInfo();

                                        break;
                                    }
                                case PACKET_ID.ntNeedLogin:
                                    {
                                        // The server can ask for a login at any time; the stored
                                        // credentials are sent again on the current socket.
                                        UserLogin();
                                        break;
                                    }
                                case PACKET_ID.ntPositionsNlf:
                                    {
                                        // The position list is replaced. Each record is 9 bytes:
                                        // instrument byte, lot float in hundredths and a uint
                                        // rate, which is kept raw.
                                        m_oAccount.m_arPositions.Clear();
                                        int nCountPosition = nLen / 9;
                                        for (int nIdx = 0; nIdx < nCountPosition; nIdx++)
                                        {
                                            CPosition oPosition = new CPosition();
                                            oPosition.nInstrumentID = oReader.ReadByte();
                                            oPosition.fLot = oReader.ReadSingle() / 100;
                                            oPosition.fRate = oReader.ReadUInt32();
                                            m_oAccount.AddPosition(oPosition);
                                        }
                                        break;
                                    }
                                case PACKET_ID.ntPositionsExNlf:
                                    {
                                        // Same as ntPositionsNlf but 13 bytes per record, with a
                                        // full-profit float added at the end.
                                        m_oAccount.m_arPositions.Clear();
                                        int nCount = nLen / 13;
                                        for (int nIdx = 0; nIdx < nCount; nIdx++)
                                        {
                                            CPosition oPosition = new CPosition();
                                            oPosition.nInstrumentID = oReader.ReadByte();
                                            oPosition.fLot = oReader.ReadSingle() / 100;
                                            oPosition.fRate = oReader.ReadUInt32();
                                            oPosition.fFullProfit = oReader.ReadSingle();
                                            m_oAccount.AddPosition(oPosition);
                                        }
                                        break;
                                    }
                                case PACKET_ID.ntLinkedOrdersExNlf:
                                    {
                                        // The order list is replaced. Each record is 28 bytes: id
                                        // 4, instrument 1, lot 4, price 4, type 1, state 1, date
                                        // 2, time 2, two linked ids of 4 each, and the SL/TP type
                                        // 1. The price here is 32-bit, whereas ntChangeOrder
                                        // carries it in 16 bits.
                                        m_oAccount.m_arOrders.Clear();
                                        int nCount = nLen / 28;
                                        for (int nIdx = 0; nIdx < nCount; nIdx++)
                                        {
                                            COrder oOrder = new COrder();
                                            oOrder.nID = (int)oReader.ReadUInt32();
                                            oOrder.nInstrumentID = oReader.ReadByte();
                                            oOrder.fLot = oReader.ReadSingle() / 100.0f;
                                            oOrder.fPrice = oReader.ReadUInt32();
                                            oOrder.nTypeID = oReader.ReadByte();
                                            oOrder.nState = (ORDER_STATE)oReader.ReadByte();
                                            ushort nDate = oReader.ReadUInt16();
                                            ushort nTime = oReader.ReadUInt16();
                                            oOrder.dtDateTime = Program.IDSTimeToDateTime(nDate, nTime);
                                            oOrder.nLinkedOrder1ID = (int)oReader.ReadUInt32();
                                            oOrder.nLinkedOrder2ID = (int)oReader.ReadUInt32();
                                            oOrder.nSLTPType = (ORDER_SLTP_TYPE)oReader.ReadByte();
                                            m_oAccount.m_arOrders.Add(oOrder);
                                        }
                                        m_oAccount.SortOrderList();
                                        UpdateForm();
                                        break;
                                    }
                                case PACKET_ID.ntChangePosNlf:
                                    {
                                        // All fields are read before the instrument lookup, so
                                        // breaking out on an unknown instrument still leaves the
                                        // reader at the trailer.
                                        oReader.ReadUInt16();
                                        int nInstrumentID = oReader.ReadByte();
                                        float fLot = oReader.ReadSingle();
                                        ushort nRate = oReader.ReadUInt16();

                                        CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInstrumentID);
                                        if (oInstrument == null)
                                            break;
                                        // Each instrument has at most one position: a non-zero lot
                                        // creates or updates it, with the lot in hundredths (raw
                                        // 300 gives 3), and a zero lot removes it.
                                        if (fLot != 0.0f)
                                        {
                                            CPosition oPositionMonitoring = m_oAccount.GetPosition(oInstrument);
                                            if (oPositionMonitoring == null)
                                            {
                                                oPositionMonitoring = new CPosition();
                                                m_oAccount.AddPosition(oPositionMonitoring);
                                            }
                                            oPositionMonitoring.nInstrumentID = nInstrumentID;
                                            oPositionMonitoring.fLot = fLot / 100;
                                            oPositionMonitoring.fRate = nRate;

                                        }
                                        else
                                        {
                                            CPosition oPositionMonitoring = m_oAccount.GetPosition(oInstrument);
                                            if (oPositionMonitoring != null)
                                                m_oAccount.DeletePosition(oPositionMonitoring);
                                        }

                                        m_oAccount.SubscribePositionsInstruments();

                                        UpdateForm();

                                        break;
                                    }
                                
                                case PACKET_ID.ntNotWorkTime:
                                    {
                                        // The body text goes into the localized sNotWorkTime
                                        // template as {0}, wrapped in line breaks, with {1} being
                                        // a blank line.
                                        string sMessage = Program.m_oEncoding.GetString(oReader.ReadBytes(nLen), 0, nLen);
                                        sMessage = string.Format(Program.m_oLocalization.sNotWorkTime, ("\r\n" + sMessage + "\r\n"), "\r\n\r\n");
                                        Program.m_sDealerMessage = sMessage;
                                        ShowDealerMessageForm();
                                        break;
                                    }

                                case PACKET_ID.ntMaxMinLotNlf:
                                    {
                                        // Both limits arrive as floats in hundredths; raw 10 gives
                                        // 0.1.
                                        Program.m_oDataServer.m_fMinLot = oReader.ReadSingle() / 100.0f;
                                        Program.m_oDataServer.m_fMaxLot = oReader.ReadSingle() / 100.0f;
                                        break;
                                    }

                                case PACKET_ID.ntChangeDepoConfirm:
                                    {
                                        // No body field is read, so the frame only parses when its
                                        // body is empty; the text shown is entry 2 of
                                        // arOperationNames.
                                        MessageBox.Show(Program.m_oLocalization.arOperationNames[2]);
                                        break;
                                    }
                                case PACKET_ID.ntLoginAcceptCHGK:
                                    {
                                        ushort nLoginID = oReader.ReadUInt16();
                                        m_oAccount.nLoginID = nLoginID;
                                        m_oAccount.IsLogined = true;
                                        m_oServerLoginedEvent.Set();

                                        if (m_oBuySellRequestInstrument != null)
                                        {
                                            if (m_bBuySellRequestIsBuy)
                                                Buy(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                            else
                                                Sell(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                        }

                                        SendTerminalInfo();

                                        break;
                                    }
                                case PACKET_ID.ntBoughtNlf:
                                case PACKET_ID.ntSoldNlf:
                                    {
                                        // A deal answer ends the pending request, so later logins
                                        // do not send it again, and it re-enables after-deal
                                        // rejects.
                                        m_oBuySellRequestInstrument = null;
                                        m_bAfterDealRejectEnable = true;
                                        byte nInstrument = oReader.ReadByte();
                                        // A word is skipped between the instrument id and the
                                        // price.
                                        oReader.ReadUInt16();
                                        ushort nPrice = oReader.ReadUInt16();
                                        float fLot = oReader.ReadSingle();

                                        // When the instrument is unknown, no message is shown and
                                        // nothing is resubscribed; all fields have already been
                                        // read.
                                        CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInstrument);
                                        if (oInstrument == null)
                                            break;


                                        // The lot is scaled by 10000 for display (0.5 becomes
                                        // 5000). The price is raw divided by the divisor: 13520
                                        // with divisor 10000 gives 1.352.
                                        fLot *= 10000;
                                        float fPrice = (float)nPrice / (float)oInstrument.nDivisor;
                                        string sMessage = "";
                                        if (nPacketID == PACKET_ID.ntBoughtNlf)
                                            sMessage = string.Format(Program.m_oLocalization.sYouBought, fLot.ToString(), oInstrument.sName, fPrice);
                                        else
                                            sMessage = string.Format(Program.m_oLocalization.sYouSold, fLot.ToString(), oInstrument.sName, fPrice);

                                        MessageBox.Show(sMessage);
                                        m_oAccount.SubscribePositionsInstruments();
                                        Program.m_oQuotesServer.UpdateInstrumentsData();
                                        break;
                                    }
                                case PACKET_ID.ntConfirmAddNlf:
                                    {
                                        // The body is read field by field only to reach the
                                        // trailer and the values are discarded. Here it is 10
                                        // bytes (2+1+2+1+4), in the same field order as the
                                        // AddOrder request body.
                                        OnConfirmOrderReceive();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadSingle();
                                        MessageBox.Show(Program.m_oLocalization.sOrderPlaced);
                                        break;
                                    }
                                    
                                case PACKET_ID.ntConfirmReplaceNlf:
                                    {
                                        // The 13 body bytes (2+4+2+4+1) are read in the same sizes
                                        // and order as the ReplaceOrder request body.
                                        OnConfirmOrderReceive();
                                        oReader.ReadUInt16();
                                        oReader.ReadUInt32();
                                        oReader.ReadUInt16();
                                        oReader.ReadSingle();
                                        oReader.ReadByte();
                                        MessageBox.Show(Program.m_oLocalization.sOrderChanged);
                                        break;
                                    }
                                    
                                case PACKET_ID.ntConfirmOCONlf:
                                    {
                                        // The 10 body bytes are read and discarded before the OCO
                                        // success message is shown.
                                        OnConfirmOCOOrderReceive();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadSingle();
                                        MessageBox.Show(Program.m_oLocalization.sOCOOrdersPlaced);
                                        break;
                                    }
                                case PACKET_ID.ntConfirmIfDoneNlf:
                                    {
                                        // As with ntConfirmOCONlf, the 10 body bytes are read and
                                        // discarded before the if-done success message is shown.
                                        OnConfirmIDOrderReceive();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadUInt16();
                                        oReader.ReadByte();
                                        oReader.ReadSingle();
                                        MessageBox.Show(Program.m_oLocalization.sIfDoneOrdersPlaced);
                                        break;
                                    }

                                case PACKET_ID.ntConfirmRemove:
                                    {
                                        // The body is a word followed by a 32-bit value, the same
                                        // sizes as the DelOrder request body.
                                        OnConfirmOrderReceive();
                                        oReader.ReadUInt16();
                                        oReader.ReadUInt32();
                                        MessageBox.Show(Program.m_oLocalization.sOrderRemoved);
                                        break;
                                    }

                                case PACKET_ID.ntPasswordChanged:
                                    {
                                        MessageBox.Show(Program.m_oLocalization.sPasswordChanged);
                                        break;
                                    }

                                case PACKET_ID.ntPasswordChangedFailed:
                                    {
                                        // The reason byte indexes the same localized list that
                                        // login rejects use.
                                        LOGIN_REJECT_REASON nReason = (LOGIN_REJECT_REASON)oReader.ReadByte();
                                        MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[(byte)nReason]);
                                        break;
                                    }

                                case PACKET_ID.ntServerVersionInfo:
                                    {
                                        // Three 16-bit fields and a 32-bit build, 10 bytes in all,
                                        // overwrite m_version.
                                        m_version.m_major = oReader.ReadInt16();
                                        m_version.m_minor = oReader.ReadInt16();
                                        m_version.m_release = oReader.ReadInt16();
                                        m_version.m_build = oReader.ReadInt32();
                                        break;
                                    }

                                case PACKET_ID.ntRejectOrder:
                                    {
                                        // The reason byte indexes arsRejectReasons. For
                                        // rrCompetRestr, that entry is first formatted with the
                                        // site address of the configured language.
                                        OnRejectOrderReceive();
                                        REJECT_REASON nReason = (REJECT_REASON)oReader.ReadByte();
                                        if (nReason == REJECT_REASON.rrCompetRestr)
                                        {
                                            Program.m_oLocalization.arsRejectReasons[(byte)nReason] = String.Format(Program.m_oLocalization.arsRejectReasons[(byte)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                        }
                                        MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(byte)nReason]);
                                        break;
                                    }
                                    
                                case PACKET_ID.ntRejectOCO:
                                    {
                                        OnRejectOCOOrderReceive();
                                        REJECT_REASON nReason = (REJECT_REASON)oReader.ReadByte();
                                        if (nReason == REJECT_REASON.rrCompetRestr)
                                        {
                                            Program.m_oLocalization.arsRejectReasons[(byte)nReason] = String.Format(Program.m_oLocalization.arsRejectReasons[(byte)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                        }
                                        MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(byte)nReason]);
                                        break;
                                    }
                                case PACKET_ID.ntRejectIfDone:
                                    {
                                        OnRejectIDOrderReceive();
                                        REJECT_REASON nReason = (REJECT_REASON)oReader.ReadByte();
                                        if (nReason == REJECT_REASON.rrCompetRestr)
                                        {
                                            Program.m_oLocalization.arsRejectReasons[(byte)nReason] = String.Format(Program.m_oLocalization.arsRejectReasons[(byte)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                        }
                                        MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(byte)nReason]);
                                        break;
                                    }
                                case PACKET_ID.ntReject:
                                    {
                                        REJECT_REASON nReason = (REJECT_REASON)oReader.ReadByte();

                                        // Any reject ends the pending buy/sell, so it will not be
                                        // replayed at the next login.
                                        m_oBuySellRequestInstrument = null;

                                        if (nReason == REJECT_REASON.rrCompetRestr)
                                        {
                                            Program.m_oLocalization.arsRejectReasons[(byte)nReason] = String.Format(Program.m_oLocalization.arsRejectReasons[(byte)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                        }

                                        // For example, Buy sends its frame and sets the flag to
                                        // false; an rrAfterDeal arriving before the deal answer is
                                        // then dropped silently, while one arriving after
                                        // ntBoughtNlf is shown.
                                        if (nReason == REJECT_REASON.rrAfterDeal)
                                        {
                                            if (!m_bAfterDealRejectEnable)
                                                break;

                                            MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(byte)nReason]);
                                            break;
                                        }

                                        // Any reject reason other than rrAfterDeal re-enables
                                        // after-deal rejects, is shown, and resets the
                                        // new-position form's buttons.
                                        m_bAfterDealRejectEnable = true;
                                    	MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(byte)nReason]);
                                        OnResetButtonStatePositionForm();
                                        break;
                                        
                                    }
                                case PACKET_ID.ntRejectRestr:
                                    {
                                        // The restriction byte indexes arsRestrictsType for the
                                        // message. For code 19, the arsRejectReasons entry of the
                                        // same index is also formatted with the site address.
                                        int nRestriction = oReader.ReadByte();
                                        if (nRestriction == 19)
                                            Program.m_oLocalization.arsRejectReasons[nRestriction] = String.Format(Program.m_oLocalization.arsRejectReasons[nRestriction], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                        MessageBox.Show(Program.m_oLocalization.sRejectRestrictMessage + " " + Program.m_oLocalization.arsRestrictsType[nRestriction]);
                                        OnResetButtonStatePositionForm();
                                        break;
                                    }
             
                                case PACKET_ID.ntPing:
                                    {
                                        // Each server ping is answered with an ntPingResponse
                                        // frame.
                                        OnPing();
                                        break;
                                    }
                                case PACKET_ID.ntGetRequest:
                                    {
                                        // The body is read and discarded.
                                        oReader.ReadBytes(nLen);
                                        break;
                                    }
                                case PACKET_ID.ntPrice:
                                    {
                                        // The fields are instrument, a skipped word, bid, ask and
                                        // a valid-time byte. Prices are raw divided by the
                                        // divisor: 15025 with divisor 100 gives 150.25.
                                        byte nInst = oReader.ReadByte();
                                        oReader.ReadUInt16();
                                        ushort nBid = oReader.ReadUInt16();
                                        ushort nAsk = oReader.ReadUInt16();
                                        byte nValidTime = oReader.ReadByte();
                                        CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInst);
                                        if (oInstrument == null)
                                            break;
                                        oInstrument.fAsk = (float)nAsk / (float)oInstrument.nDivisor;
                                        oInstrument.fBid = (float)nBid / (float)oInstrument.nDivisor;
                                        oInstrument.nValidTime = nValidTime;
                                        OnPriceReceive();
                                        break;
                                    }

                                case PACKET_ID.ntNeedClose_AnotherLogon:
                                    {
                                        // The exit flag is set before the message box appears, so
                                        // Reconnect refuses to rebuild the session while the box
                                        // is open.
                                        Program.m_bExit = true;
                                        MessageBox.Show(Program.m_oLocalization.sNeedCloseAnotherLogon);
                                        Program.Exit();
                                        break;
                                    }

                                default:
                                    {
                                        // An unknown id is logged and its body skipped using nLen,
                                        // so the following frame still parses.
                                        Program.Log("Dealer server receive packetID=" + nPacketID.ToString());
                                        oReader.ReadBytes(nLen);
                                        break;
                                    }
                            }
                            // The trailer must repeat the leading id. A mismatch means the reader
                            // has lost alignment; the exception ends this chunk and is reported by
                            // the generic catch below.
                            nPacketID = (PACKET_ID)oReader.ReadByte();
                            if (nPacketID != m_nPacketID)
                            {
                                throw (new Exception("Read packet error"));
                            }
                        }
                    }
                }


            }
            catch (SocketException)
            {
                // Returns without re-arming, because Start, called by Reconnect, posts the receive
                // on the new socket.
                Reconnect();
                return;
            }
            catch (Exception oExc)
            {
                // After the report, execution falls through and the receive is re-armed on the
                // same socket.
                Program.ExceptionMessage(oExc);
            }

           
            try
            {
                if (oState.m_oSocket.Connected)
                {
                    // The same buffer is reused, which works because the previous chunk was copied
                    // into the MemoryStream.
                    oState.m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), oState);
                }
            }
            catch (SocketException)
            {
                Reconnect();
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Builds a 4-byte frame with an empty body: id, two zero length bytes, id.
        /// </summary>
        private void OnPing()
        {
            try
            {

                PACKET_ID nPacketID = PACKET_ID.ntPingResponse;
                ushort nLen = 0;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)nPacketID);


                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Sends the login frame; the outcome arrives later as ntLoginAccept or ntLoginReject. It
        /// returns true once the frame has been handed to SendBuffer, which handles its own errors,
        /// so true does not confirm delivery. It returns false only when building the frame throws.
        /// </summary>
        private bool UserLogin()
        {
            // Требует, чтобы уже был сконнекчен внутри сокет
            try
            {

                PACKET_ID nPacketID = PACKET_ID.ntLogin182;
                // The 200-byte array is replaced by the result of Encrypt two lines below.
                byte[] arEncryptedPassword = new byte[200];
                byte nLangID = (byte)m_oAccount.language;
                string sLoginAndPassword = m_oAccount.sLogin + " " + m_oAccount.sPassword;

                arEncryptedPassword = Encrypt(Program.m_oEncoding.GetBytes(sLoginAndPassword));
                // The body is the version byte, the language byte and the credentials. nLen counts
                // the characters of login, space and password, and that many bytes of the Encrypt
                // result are written. For example, "abc" and "xy" make the 6-character "abc xy",
                // so nLen is 8.
                ushort nLen = (ushort)(2 + sLoginAndPassword.Length);

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write(nProtocolVersion);             // VERSION ОЧЕНЬ ВАЖЕН
                // Language codes 0 and 2 are remapped to 2 and 3 before sending; any other code is
                // sent unchanged.
                switch (nLangID)
                {
                    case 0:
                        nLangID = 2; // ВРОДЕ У НАС ТАКОЙ ЯЗЫК
                        break;
                    case 2:
                        nLangID = 3; // ВРОДЕ У НАС ТАКОЙ ЯЗЫК
                        break;
                }
                oWriter.Write(nLangID);
                oWriter.Write(arEncryptedPassword, 0, sLoginAndPassword.Length);
                oWriter.Write((byte)nPacketID);


                SendBuffer(mStream);
                return true;
            }
            catch(Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
            return false;
        }

        /// <summary>
        /// The login frame is sent before the receive is posted, so the answer is picked up by the
        /// first ReceiveCallback. Connect blocks until a socket is connected. Reconnect calls Start
        /// while holding its lock.
        /// </summary>
        public override void Start()
        {
            try
            {

                Connect();
                UserLogin();

                StateObject oState = new StateObject();
                oState.m_oSocket = m_oSocket;


                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }
                // The previous timer is disposed first, so at most one keep-alive timer exists at
                // a time.
                m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback), null, 10000, 10000);


                m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), oState);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The timer is disposed first so that no ping fires at a closing socket. Receive is shut
        /// down and the socket closed only while it is still connected; Stop does not set
        /// Program.m_bExit.
        /// </summary>
        public override void Stop()
        {
            if (m_oKeepAliveTicker != null)
            {
                m_oKeepAliveTicker.Dispose();
                m_oKeepAliveTicker = null;
            }
            if (m_oSocket != null)
            {
                if (m_oSocket.Connected)
                {
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
            }


        }

        /// <summary>
        /// The body is 7 bytes: instrument id, login id, and the lot times 100 as a float (0.25
        /// becomes 25.0).
        /// </summary>
        public void RequestQuote(CInstrument oInstrument, float fLot)
        {
            try
            {

                PACKET_ID nPacketID = PACKET_ID.ntRequestNlf;
                ushort nLen = 7;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write(fLot * 100);
                oWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is 2 bytes: just the login id.
        /// </summary>
        public void CancelRequest()
        {
            try
            {

                PACKET_ID nPacketID = PACKET_ID.ntCancelRequest;
                ushort nLen = 2;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Every outgoing frame goes through here. GetBuffer can return an array longer than what
        /// was written, so the stream's Length limits the send. Without a socket, Reconnect runs
        /// first. A SocketException also triggers Reconnect, and the frame is not sent again.
        /// </summary>
        private void SendBuffer(MemoryStream mStream)
        {
            if (m_oSocket == null)
                Reconnect();
            try
            {
                m_oSocket.Send(mStream.GetBuffer(), (int)mStream.Length, SocketFlags.None);
            }
            catch (SocketException)
            {
                Reconnect();
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The request is recorded before sending so that a login accept can replay it. The price
        /// is the ask times the divisor, rounded: 1.3521 with divisor 10000 gives 13521.
        /// Convert.ToUInt16 throws OverflowException above 65535, which the catch reports; no frame
        /// is sent then, but the pending request fields are already set.
        /// </summary>
        public void Buy(CInstrument oInstrument, float fLot)
        {
            try
            {
                m_oBuySellRequestInstrument = oInstrument;
                m_fBuySellRequestLot = fLot;
                m_bBuySellRequestIsBuy = true;
                ushort nPrice = Convert.ToUInt16(Math.Round(oInstrument.fAsk * (float)oInstrument.nDivisor));
                PACKET_ID nPacketID = PACKET_ID.ntBuyNlf;
                // The body is 9 bytes: instrument id 1, login id 2, price 2, and the lot times 100
                // as a float, 4.
                ushort nLen = 9;

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write(nPrice);
                oWriter.Write(fLot * 100);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
                // This runs only after SendBuffer returns. A deal answer or a non-after-deal
                // reject sets it back to true.
                m_bAfterDealRejectEnable = false;
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Works like Buy but prices from the bid, so 1.3519 with divisor 10000 gives 13519.
        /// </summary>
        public void Sell(CInstrument oInstrument, float fLot)
        {
            try
            {
                m_oBuySellRequestInstrument = oInstrument;
                m_fBuySellRequestLot = fLot;
                m_bBuySellRequestIsBuy = false;
                ushort nPrice = Convert.ToUInt16(Math.Round(oInstrument.fBid * (float)oInstrument.nDivisor));
                PACKET_ID nPacketID = PACKET_ID.ntSellNlf;
                ushort nLen = 9;

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write(nPrice);
                oWriter.Write(fLot * 100);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
                m_bAfterDealRejectEnable = false;
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 10 s and sends a 4-byte ntPing frame; a socket
        /// failure inside SendBuffer leads to Reconnect from this thread.
        /// </summary>
        public void KeepAliveCallback(System.Object stateInfo)
        {
            try
            {

                PACKET_ID nPacketID = PACKET_ID.ntPing;
                ushort nLen = 0;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Ensures that Reconnect calls from the timer thread and the receive thread run one at a
        /// time.
        /// </summary>
        private readonly object m_oReconnectLock = new object();

        private void Reconnect()
        {
            // The keep-alive timer and the receive callback can both find the line broken: the
            // socket that failed is replaced once.
            Socket oFailedSocket = m_oSocket;
            lock (m_oReconnectLock)
            {
                // Returns when the program is exiting, or when another caller has already replaced
                // the failed socket.
                if (Program.m_bExit || oFailedSocket != m_oSocket)
                    return;
                Program.Log("Dealer server reconnect");
                // Teardown errors are ignored because the failed socket may already be closed or
                // disconnected; Start then builds a fresh one.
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
                { }
                Start();
            }
        }

        /// <summary>
        /// Loops until a socket is connected and returns true, or aborts the current thread and
        /// returns false when the program exits while no endpoint resolves. Each pass rebuilds the
        /// endpoint list from DNS for the primary and backup hosts of the account type; any type
        /// not named in the switch uses the real-account servers.
        /// </summary>
        protected override bool Connect()
        {
            while (true)
            {
                m_arHostEndPoints.Clear();

                string sServerIP;
                int nServerPort;
                string sServerBackupIP;
                int nServerBackupPort;

                switch (m_oAccount.nType)
                {
                    case ACCOUNT_TYPE.VIRTUAL:
                        sServerIP = Program.m_config.VirtualDealerServerPrimaryIP;
                        nServerPort = Program.m_config.VirtualDealerServerPrimaryIPPort;
                        sServerBackupIP = Program.m_config.VirtualDealerServerSecondaryIP;
                        nServerBackupPort = Program.m_config.VirtualDealerServerSecondaryIPPort;
                        break;
                    case ACCOUNT_TYPE.BUKA:
                        sServerIP = Program.m_config.RealFBDealerServerPrimaryIP;
                        nServerPort = Program.m_config.RealFBDealerServerPrimaryIPPort;
                        sServerBackupIP = Program.m_config.RealFBDealerServerSecondaryIP;
                        nServerBackupPort = Program.m_config.RealFBDealerServerSecondaryIPPort;
                        break;
                    case ACCOUNT_TYPE.CHGK:
                        sServerIP = Program.m_config.CHGKDealerServerPrimaryIP;
                        nServerPort = Program.m_config.CHGKDealerServerPrimaryIPPort;
                        sServerBackupIP = Program.m_config.CHGKDealerServerSecondaryIP;
                        nServerBackupPort = Program.m_config.CHGKDealerServerSecondaryIPPort;
                        break;
                    default:
                        sServerIP = Program.m_config.RealDealerServerPrimaryIP;
                        nServerPort = Program.m_config.RealDealerServerPrimaryIPPort;
                        sServerBackupIP = Program.m_config.RealDealerServerSecondaryIP;
                        nServerBackupPort = Program.m_config.RealDealerServerSecondaryIPPort;
                        break;
                }

                try
                {
                    // A failed DNS lookup adds nothing. Every address the host resolves to gets
                    // the configured port.
                    IPHostEntry oIPHostEntry = Dns.GetHostEntry(sServerIP);
                    foreach (IPAddress oIPAddress in oIPHostEntry.AddressList)
                    {
                        IPEndPoint oHostEndPoint = new IPEndPoint(oIPAddress, nServerPort);
                        m_arHostEndPoints.Add(oHostEndPoint);
                    }
                }
                catch (Exception) { }

                try
                {
                    IPHostEntry oIPHostEntry = Dns.GetHostEntry(sServerBackupIP);
                    foreach (IPAddress oIPAddress in oIPHostEntry.AddressList)
                    {
                        IPEndPoint oHostEndPoint = new IPEndPoint(oIPAddress, nServerBackupPort);
                        m_arHostEndPoints.Add(oHostEndPoint);
                    }
                }
                catch (Exception) { }


                // With no endpoints, it waits in 5-second steps until ShowLoseInternetMessage
                // returns true or another server has already connected. If the list is still empty
                // after the wait, the connect loop below is skipped and the outer loop resolves
                // again.
                if (m_arHostEndPoints.Count == 0)
                {
                    while ((Program.ShowLoseInternetMessage() == false) && (Program.m_bSomeoneConnected == false))
                    {
                        if (Program.m_bExit)
                        {
                            Thread.CurrentThread.Abort();
                            return false;
                        }
                        Thread.Sleep(5000);
                    }
                }
                // This flag is set on every pass that gets past the wait.
                Program.m_bSomeoneConnected = true;



                // Each pass creates a new IPv4 TCP socket, and all endpoint attempts in that pass
                // use it.
                m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
               
                while (m_arHostEndPoints.Count > 0)
                {
                    Random oRandom = new Random();
                    // An endpoint is picked at random from those left. Failed ones are removed, so
                    // each is tried at most once per pass; once all are gone, the outer loop
                    // resolves the hosts again.
                    int nIdx = oRandom.Next(0, m_arHostEndPoints.Count);
                    

                    IPEndPoint oIPEndPoint = m_arHostEndPoints[nIdx];
                    
                    try
                    {

                        m_oSocket.Connect(oIPEndPoint);
                    }
                    catch (Exception)
                    {
                        Program.Log("Dealer server connect failed " + oIPEndPoint.Address.ToString() + ":" + oIPEndPoint.Port.ToString());
                        m_arHostEndPoints.Remove(oIPEndPoint);
                        continue;
                    }
                    // A zero-byte Send probes the connection, and the method returns true once
                    // Connected holds. Native error 10035 makes it sleep 100 ms and probe again;
                    // any other socket error drops the endpoint; a non-socket exception waits 100
                    // ms and retries.
                    while (true)
                    {
                        try
                        {

                            byte[] arBuffer = new byte[1];
                            m_oSocket.Send(arBuffer, 0, 0);
                            
                            if (m_oSocket.Connected)
                            {
                                Program.Log("Dealer server connected " + oIPEndPoint.Address.ToString() + ":" + oIPEndPoint.Port.ToString());
                                return true;

                            }
                            
                        }
                        catch (SocketException oExc)
                        {

                            if (oExc.NativeErrorCode.Equals(10035))
                            {
                                System.Threading.Thread.Sleep(100);
                                continue;
                            }
                            Program.Log("Dealer server connect failed " + oIPEndPoint.Address.ToString() + ":" + oIPEndPoint.Port.ToString());
                            m_arHostEndPoints.Remove(oIPEndPoint);
                            break;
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
        /// The body is 10 bytes: login id 2, instrument id 1, price 2, type byte 1 (always 0 here),
        /// and the lot times 100 as a float, 4. The price is fPrice times the divisor, rounded: 1.2
        /// with divisor 10000 gives 12000.
        /// </summary>
        public void AddOrder(CInstrument oInstrument, float fLot, float fPrice)
        {
            try
            {
                byte nType = 0;
                PACKET_ID nPacketID = PACKET_ID.ntAddOrderNlf;
                ushort nLen = 10;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)Math.Round(fPrice * oInstrument.nDivisor));
                oWriter.Write(nType);
                oWriter.Write(fLot * 100);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is 6 bytes: login id and the order id as a uint. The reply comes back as
        /// ntConfirmRemove.
        /// </summary>
        public void DelOrder(COrder oOrder)
        {

            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntDelOrder;
                ushort nLen = 6;

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((uint)oOrder.nID);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is 13 bytes: login id, order id, new price 2, new lot times 100 as a float, and
        /// the instrument id last.
        /// </summary>
        public void ReplaceOrder(COrder oOrder, CInstrument oInstrument, float fLot, float fPrice)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntReplaceOrderNlf;
                ushort nLen = 13;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((uint)oOrder.nID);
                oWriter.Write((ushort)Math.Round(fPrice * oInstrument.nDivisor));
                oWriter.Write(fLot * 100);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is 15 bytes: login id, instrument id, then two price/lot pairs, each a 2-byte
        /// scaled price and a 4-byte lot in hundredths. For example, 1.25 and 0.5 lots with divisor
        /// 10000 give 12500 and 50.0.
        /// </summary>
        public void AddOCOOrder(CInstrument oInstrument, float fLot1, float fLot2, float fPrice1, float fPrice2)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntAddOCONlf;
                ushort nLen = 15;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)Math.Round(fPrice1 * oInstrument.nDivisor));
                oWriter.Write(fLot1 * 100);
                oWriter.Write((ushort)Math.Round(fPrice2 * oInstrument.nDivisor));
                oWriter.Write(fLot2 * 100);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is 21 bytes: login id 2, instrument id 1, then three 6-byte price/lot pairs,
        /// the opening order first and the two if-done legs after it.
        /// </summary>
        public void AddIDOrder(CInstrument oInstrument, float fOpenOrderLot, float fIDOrder1Lot, float fIDOrder2Lot, float fOpenOrderPrice, float fIDOrder1Price, float fIDOrder2Price)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntAddIfDoneNlf;
                ushort nLen = 21;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((byte)oInstrument.nID);
                oWriter.Write((ushort)Math.Round(fOpenOrderPrice * oInstrument.nDivisor));
                oWriter.Write(fOpenOrderLot * 100);
                oWriter.Write((ushort)Math.Round(fIDOrder1Price * oInstrument.nDivisor));
                oWriter.Write(fIDOrder1Lot * 100);
                oWriter.Write((ushort)Math.Round(fIDOrder2Price * oInstrument.nDivisor));
                oWriter.Write(fIDOrder2Lot * 100);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Uses the same 6-byte body as DelOrder but sends ntClearOrder.
        /// </summary>
        public void RemoveDoneOrder(COrder oOrder)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntClearOrder;
                ushort nLen = 6;

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((ushort)m_oAccount.nLoginID);
                oWriter.Write((uint)oOrder.nID);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The caller picks the packet id. The old and new passwords are joined by "\r"; nLen is
        /// that string's character count, and that many bytes of the Encrypt result are written.
        /// For example, "old" and "new1" give 8. The answer arrives as ntPasswordChanged or
        /// ntPasswordChangedFailed.
        /// </summary>
        public void ChangePassword(string sOldPassword, string sNewPassword, PACKET_ID nRequestPacketID)
        {
            try
            {
                PACKET_ID nPacketID = nRequestPacketID;
                byte[] arBuffer = new byte[1000];
                string sPassword = sOldPassword + "\r" + sNewPassword;
                arBuffer = Encrypt(Program.m_oEncoding.GetBytes(sPassword));
                ushort nLen = (ushort)sPassword.Length;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write(arBuffer, 0, sPassword.Length);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Sends an ntInit frame with an empty body: id, zero length, id.
        /// </summary>
        public void Init()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntInit;
                ushort nLen = 0;
                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// The body is a device byte of 3 followed by the version string as UTF-16 bytes. nLen is
        /// twice the character count plus 1, so "1.2.3" gives 11. It is sent after each accepted
        /// login.
        /// </summary>
        public void SendTerminalInfo()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntTerminalInfo;
                string sClientVersion = Resources.Version;
                Encoding enc = Encoding.Unicode;
                byte[] arBuffer = enc.GetBytes(sClientVersion);
                ushort nLen = (ushort)(sClientVersion.Length * 2 + 1);
                byte nDevice = 3;

                MemoryStream mStream = new System.IO.MemoryStream();
                BinaryWriter oWriter = new BinaryWriter(mStream);
                oWriter.Write((byte)nPacketID);
                oWriter.Write(nLen);
                oWriter.Write(nDevice);
                oWriter.Write(arBuffer);
                oWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }            
        }
    }
}
