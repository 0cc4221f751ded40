// Stands in for the broker's dealer server and data server: the binary frames of protocol.md §2
// ([id][u16 length][payload][id]), one CFrameClient per connection of the client's CDealerServer or
// CDataServer, answering from the accounts and instruments of CMarket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BrameRo;

namespace StandIns
{
    class CFrameClient
    {
        public static readonly Encoding m_oEncoding = Encoding.GetEncoding(1251);
        readonly Socket m_oSocket;
        public readonly bool m_bDealer;
        readonly ACCOUNT_TYPE[] m_arTypes;
        CStubAccount m_oAccount;
        Timer m_oQuote;
        volatile int m_nRequest;

        public CFrameClient(Socket oSocket, bool bDealer, ACCOUNT_TYPE[] arTypes)
        {
            m_oSocket = oSocket;
            m_bDealer = bDealer;
            m_arTypes = arTypes;
        }

        public void Run()
        {
            using (new Timer(o => Send(PACKET_ID.ntPing, w => { }), null, 30000, 30000))
            {
                try
                {
                    while (true)
                    {
                        byte[] arHead = Read(3);
                        byte[] arData = Read(arHead[1] | arHead[2] << 8);
                        if (Read(1)[0] != arHead[0])
                            return;
                        lock (CMarket.m_oLock)
                        {
                            try
                            {
                                Handle((PACKET_ID)arHead[0], new BinaryReader(new MemoryStream(arData)), arData);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine((PACKET_ID)arHead[0] + ": " + e.Message);
                            }
                        }
                    }
                }
                finally
                {
                    lock (CMarket.m_oLock)
                    {
                        if (m_oAccount != null)
                            m_oAccount.arClients.Remove(this);
                    }
                }
            }
        }

        byte[] Read(int nCount)
        {
            byte[] arData = new byte[nCount];
            for (int nRead = 0; nRead < nCount; )
            {
                int nPart = m_oSocket.Receive(arData, nRead, nCount - nRead, SocketFlags.None);
                if (nPart == 0)
                    throw new IOException("closed");
                nRead += nPart;
            }
            return arData;
        }

        /// <summary>
        /// One frame in one write, then a short pause, so the client never sees a frame cut before
        /// its trailing id.
        /// </summary>
        public void Send(PACKET_ID nID, Action<BinaryWriter> oWrite)
        {
            MemoryStream oStream = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oStream);
            oWriter.Write((byte)nID);
            oWriter.Write((ushort)0);
            oWrite(oWriter);
            oWriter.Write((byte)nID);
            byte[] arFrame = oStream.ToArray();
            arFrame[1] = (byte)(arFrame.Length - 4);
            arFrame[2] = (byte)((arFrame.Length - 4) >> 8);
            lock (this)
            {
                try
                {
                    m_oSocket.Send(arFrame);
                }
                catch (Exception)
                { }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The inverse of the client's CServer.Encrypt: the bytes come reversed, negated and XORed
        /// with the repeating key.
        /// </summary>
        static string Decrypt(byte[] arData, int nStart)
        {
            byte[] arKeys = m_oEncoding.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            int nLength = arData.Length - nStart;
            byte[] arText = new byte[nLength];
            for (int j = 0; j < nLength; j++)
                arText[nLength - 1 - j] = (byte)(256 - (arData[nStart + j] ^ arKeys[j % arKeys.Length]));
            return m_oEncoding.GetString(arText);
        }

        static void Name(BinaryWriter oWriter, string sName)
        {
            byte[] arName = new byte[7];
            m_oEncoding.GetBytes(sName, 0, sName.Length, arName, 0);
            oWriter.Write(arName);
        }

        // The date and time words of Program.DateTimeToIDSTime: MS-DOS packed date and time.
        static void Time(BinaryWriter oWriter, DateTime dtTime)
        {
            oWriter.Write((ushort)((dtTime.Year - 1980) << 9 | dtTime.Month << 5 | dtTime.Day));
            oWriter.Write((ushort)(dtTime.Hour << 11 | dtTime.Minute << 5 | dtTime.Second / 2));
        }

        void Handle(PACKET_ID nID, BinaryReader oReader, byte[] arData)
        {
            if (nID == PACKET_ID.ntLogin182)
            {
                Login(Decrypt(arData, 2));
                return;
            }
            CStubAccount oAccount = m_oAccount;
            if (oAccount == null)
                return;
            switch (nID)
            {
                case PACKET_ID.ntInit:
                    Snapshot();
                    break;
                case PACKET_ID.ntRequestNlf:
                    {
                        CStubInstrument oInstrument = CMarket.Find(oReader.ReadByte());
                        oReader.ReadUInt16();
                        float fLot = oReader.ReadSingle() / 100;
                        byte nRestrict = CMarket.Check(oAccount, oInstrument == null ? 0 : oInstrument.nID, fLot);
                        if (nRestrict != 0)
                        {
                            Send(PACKET_ID.ntRejectRestr, w => w.Write(nRestrict));
                            break;
                        }
                        // the dealer quotes after a moment; a request cancelled meanwhile gets none
                        int nRequest = ++m_nRequest;
                        m_oQuote = new Timer(o =>
                        {
                            if (nRequest == m_nRequest)
                                Send(PACKET_ID.ntPrice, w =>
                                {
                                    w.Write((byte)oInstrument.nID);
                                    w.Write((ushort)oAccount.nLoginID);
                                    w.Write((ushort)oInstrument.Points(DateTime.Now, 'B'));
                                    w.Write((ushort)oInstrument.Points(DateTime.Now, 'A'));
                                    w.Write((byte)10);
                                });
                        }, null, 300, Timeout.Infinite);
                        break;
                    }
                case PACKET_ID.ntCancelRequest:
                    m_nRequest++;
                    break;
                case PACKET_ID.ntBuyNlf:
                case PACKET_ID.ntSellNlf:
                    {
                        int nInstrumentID = oReader.ReadByte();
                        oReader.ReadUInt16();
                        ushort nPrice = oReader.ReadUInt16();
                        float fLot = oReader.ReadSingle() / 100 * (nID == PACKET_ID.ntBuyNlf ? 1 : -1);
                        if (Reject(PACKET_ID.ntReject, nInstrumentID, fLot))
                            break;
                        if (CMarket.OverPositionLimit(oAccount, nInstrumentID, fLot))
                        {
                            Send(PACKET_ID.ntReject, w => w.Write(CMarket.RejectReason((byte)RESTRICT_TYPE.rstrMaxLotPos)));
                            break;
                        }
                        CStubInstrument oInstrument = CMarket.Find(nInstrumentID);
                        CMarket.Deal(oAccount, oInstrument, fLot, nPrice, null);
                        Send(nID == PACKET_ID.ntBuyNlf ? PACKET_ID.ntBoughtNlf : PACKET_ID.ntSoldNlf, w =>
                        {
                            w.Write((byte)nInstrumentID);
                            w.Write((ushort)oAccount.nLoginID);
                            w.Write(nPrice);
                            w.Write(Math.Abs(fLot) / 10000);
                        });
                        SendPosition(oInstrument);
                        SendDeposit();
                        break;
                    }
                case PACKET_ID.ntAddOrderNlf:
                    {
                        oReader.ReadUInt16();
                        int nInstrumentID = oReader.ReadByte();
                        ushort nPrice = oReader.ReadUInt16();
                        oReader.ReadByte();
                        float fLot = oReader.ReadSingle() / 100;
                        if (Reject(PACKET_ID.ntRejectOrder, nInstrumentID, fLot))
                            break;
                        CStubOrder oOrder = CMarket.AddOrder(oAccount, CMarket.Find(nInstrumentID), fLot, nPrice, 0, ORDER_STATE.ACTIVE);
                        Send(PACKET_ID.ntConfirmAddNlf, w => w.Write(arData));
                        SendOrder(oOrder, false);
                        break;
                    }
                case PACKET_ID.ntReplaceOrderNlf:
                    {
                        oReader.ReadUInt16();
                        CStubOrder oOrder = CMarket.GetOrder(oAccount, (int)oReader.ReadUInt32());
                        ushort nPrice = oReader.ReadUInt16();
                        float fLot = oReader.ReadSingle() / 100;
                        if (oOrder == null || oOrder.nState == ORDER_STATE.DONE || oOrder.nState == ORDER_STATE.CANCELLED)
                            Send(PACKET_ID.ntRejectOrder, w => w.Write(CMarket.REJECT_NO_ORDER));
                        else if (!Reject(PACKET_ID.ntRejectOrder, oOrder.nInstrumentID, fLot))
                        {
                            oOrder.fLot = fLot;
                            CMarket.SetPrice(oOrder, nPrice);
                            Send(PACKET_ID.ntConfirmReplaceNlf, w => w.Write(arData));
                            SendOrder(oOrder, false);
                        }
                        break;
                    }
                case PACKET_ID.ntDelOrder:
                case PACKET_ID.ntClearOrder:
                    {
                        oReader.ReadUInt16();
                        CStubOrder oOrder = CMarket.GetOrder(oAccount, (int)oReader.ReadUInt32());
                        if (oOrder == null)
                            break;
                        bool bOpen = oOrder.nState == ORDER_STATE.ACTIVE || oOrder.nState == ORDER_STATE.SUSPEND;
                        if (nID == PACKET_ID.ntDelOrder && bOpen)
                        {
                            CMarket.Cancel(oAccount, oOrder);
                            Send(PACKET_ID.ntConfirmRemove, w => w.Write(arData));
                            SendOrder(oOrder, false);
                        }
                        else if (nID == PACKET_ID.ntClearOrder && !bOpen)
                        {
                            oAccount.arOrders.Remove(oOrder);
                            SendOrder(oOrder, true);
                        }
                        break;
                    }
                case PACKET_ID.ntAddOCONlf:
                case PACKET_ID.ntAddIfDoneNlf:
                    {
                        bool bIfDone = nID == PACKET_ID.ntAddIfDoneNlf;
                        PACKET_ID nReject = bIfDone ? PACKET_ID.ntRejectIfDone : PACKET_ID.ntRejectOCO;
                        oReader.ReadUInt16();
                        CStubInstrument oInstrument = CMarket.Find(oReader.ReadByte());
                        List<CStubOrder> arNew = new List<CStubOrder>();
                        for (int i = 0; i < (bIfDone ? 3 : 2); i++)
                        {
                            ushort nPrice = oReader.ReadUInt16();
                            float fLot = oReader.ReadSingle() / 100;
                            if (fLot == 0 && i == 2)
                                break;
                            if (Reject(nReject, oInstrument == null ? 0 : oInstrument.nID, fLot))
                            {
                                oAccount.arOrders.RemoveAll(o => arNew.Contains(o));
                                return;
                            }
                            arNew.Add(CMarket.AddOrder(oAccount, oInstrument, fLot, nPrice, bIfDone ? (i == 0 ? 1 : 2) : 0,
                                bIfDone && i > 0 ? ORDER_STATE.SUSPEND : ORDER_STATE.ACTIVE));
                        }
                        // OCO: each order links the other. If-Done: the opening order links its
                        // legs, each leg links the opening order and the other leg.
                        int nOther = arNew.Count - 1;
                        if (!bIfDone)
                        {
                            arNew[0].nLinked1 = arNew[1].nID;
                            arNew[1].nLinked1 = arNew[0].nID;
                        }
                        else
                        {
                            arNew[0].nLinked1 = arNew[1].nID;
                            arNew[0].nLinked2 = nOther == 2 ? arNew[2].nID : 0;
                            for (int i = 1; i <= nOther; i++)
                            {
                                arNew[i].nLinked1 = arNew[0].nID;
                                arNew[i].nLinked2 = nOther == 2 ? arNew[3 - i].nID : 0;
                            }
                        }
                        Send(bIfDone ? PACKET_ID.ntConfirmIfDoneNlf : PACKET_ID.ntConfirmOCONlf, w => w.Write(arData, 0, 10));
                        SendOrders();
                        break;
                    }
                case PACKET_ID.ntChangePWDinUserSpecalCondition:
                    {
                        string[] arPasswords = Decrypt(arData, 0).Split('\r');
                        if (arPasswords.Length == 2 && arPasswords[0] == oAccount.sPassword && arPasswords[1] != "")
                        {
                            oAccount.sPassword = arPasswords[1];
                            oAccount.bChangePassword = false;
                            Send(PACKET_ID.ntPasswordChanged, w => { });
                        }
                        else
                            Send(PACKET_ID.ntPasswordChangedFailed, w => w.Write(arPasswords[0] == oAccount.sPassword ? CMarket.PASSWORD_NOT_ACCEPTED : CMarket.LOGIN_INVALID));
                        break;
                    }
                case PACKET_ID.ntBriefReport:
                    {
                        ushort nDate = oReader.ReadUInt16();
                        Report(new DateTime(1980 + (nDate >> 9), (nDate >> 5) & 15, nDate & 31));
                        break;
                    }
                case PACKET_ID.ntChDepo:
                    {
                        float fDeposit = oReader.ReadSingle();
                        if (oAccount.nType != ACCOUNT_TYPE.VIRTUAL)
                            break;
                        float fAmount = fDeposit - oAccount.fDeposit;
                        oAccount.fDeposit = fDeposit;
                        // a deposit operation carries its amount as the lot (the report shows it so), no profit
                        oAccount.arOperations.Add(new CStubOperation { fLot = fAmount / 1000000, fDeposit = fDeposit,
                            nOperation = CMarket.OPERATION_DEPOSIT, sComment = "deposit change" });
                        Send(PACKET_ID.ntChangeDepoConfirm, w => { });
                        SendDeposit();
                        break;
                    }
            }
        }

        /// <summary>
        /// Login with "login password"; a second login of the account closes the older connection.
        /// </summary>
        void Login(string sCredentials)
        {
            int nSpace = sCredentials.IndexOf(' ');
            string sLogin = nSpace < 0 ? sCredentials : sCredentials.Substring(0, nSpace);
            CStubAccount oAccount = CMarket.m_arAccounts.Find(o => o.sLogin == sLogin && Array.IndexOf(m_arTypes, o.nType) >= 0);
            if (oAccount == null || nSpace < 0 || oAccount.sPassword != sCredentials.Substring(nSpace + 1))
            {
                Send(PACKET_ID.ntLoginReject, w => w.Write(CMarket.LOGIN_INVALID));
                return;
            }
            foreach (CFrameClient oOlder in oAccount.arClients.ToArray())
            {
                if (oOlder.m_bDealer == m_bDealer && oOlder != this)
                {
                    oOlder.Send(PACKET_ID.ntNeedClose_AnotherLogon, w => { });
                    oOlder.m_oAccount = null;
                    oAccount.arClients.Remove(oOlder);
                }
            }
            if (!oAccount.arClients.Contains(this))
                oAccount.arClients.Add(this);
            m_oAccount = oAccount;
            Send(m_bDealer && oAccount.nType == ACCOUNT_TYPE.CHGK ? PACKET_ID.ntLoginAcceptCHGK : PACKET_ID.ntLoginAccept,
                w => w.Write((ushort)oAccount.nLoginID));
            // outside its trading hours the dealing desk tells so, with its message
            if (m_bDealer && oAccount.bClosed)
                Send(PACKET_ID.ntNotWorkTime, w => w.Write(m_oEncoding.GetBytes(oAccount.sMessage)));
        }

        /// <summary>
        /// What the data server sends after ntInit: the instruments and the account.
        /// </summary>
        void Snapshot()
        {
            CStubAccount oAccount = m_oAccount;
            if (oAccount.bBlocked)
            {
                SendCondition(2, oAccount.sMessage);
                return;
            }
            Send(PACKET_ID.ntInstr, w =>
            {
                foreach (CStubInstrument oInstrument in CMarket.m_arInstruments)
                {
                    Name(w, oInstrument.sName);
                    Name(w, oInstrument.sXQuote);
                    w.Write((ushort)oInstrument.nDivisor);
                    w.Write((byte)oInstrument.nReverse);
                    w.Write((byte)oInstrument.nDigits);
                    w.Write((byte)oInstrument.nID);
                }
            });
            Send(PACKET_ID.ntInstrInfo, w =>
            {
                foreach (CStubInstrument oInstrument in CMarket.m_arInstruments)
                {
                    int nBid = oInstrument.Points(DateTime.Now, 'B');
                    Name(w, oInstrument.sName);
                    w.Write((ushort)(oInstrument.nSpread * 100));
                    w.Write((short)Math.Round(oInstrument.fLongSwap * 100));
                    w.Write((short)Math.Round(oInstrument.fShortSwap * 100));
                    w.Write((ushort)Math.Round(CMarket.Profit(oInstrument, nBid, nBid + 1, 1) * 100));
                }
            });
            Send(PACKET_ID.ntUserInfo, w =>
            {
                w.Write((ushort)oAccount.nLoginID);
                w.Write(oAccount.fDeposit);
                w.Write(m_oEncoding.GetBytes(oAccount.nType.ToString()));
            });
            Send(PACKET_ID.ntPositionsExNlf, w =>
            {
                // the full profit beside the price move: the swaps the position has earned
                foreach (KeyValuePair<int, CStubPosition> oPair in oAccount.arPositions)
                {
                    w.Write((byte)oPair.Key);
                    w.Write(oPair.Value.fLot * 100);
                    w.Write((uint)oPair.Value.nRate);
                    w.Write(oPair.Value.fSwap);
                }
            });
            SendOrders();
            Send(PACKET_ID.ntMaxMinLotNlf, w =>
            {
                w.Write(oAccount.fMinLot * 100);
                w.Write(oAccount.fMaxLot * 100);
            });
            if (oAccount.arRestricts.Count > 0)
                Send(PACKET_ID.ntRestricts, w =>
                {
                    foreach (CStubRestrict oRestrict in oAccount.arRestricts)
                    {
                        // lot restrictions carry a lot, loss and profit ones an amount of the deposit currency
                        bool bLot = oRestrict.nType <= RESTRICT_TYPE.rstrMinLot;
                        w.Write((byte)oRestrict.nInstrumentID);
                        w.Write((short)(bLot ? Math.Round(oRestrict.fValue * 100) : 0));
                        w.Write((byte)oRestrict.nType);
                        w.Write(bLot ? 0 : oRestrict.fValue);
                    }
                });
            if (oAccount.sMessage != "" && !oAccount.bClosed)
                Send(PACKET_ID.ntMessage, w => w.Write(m_oEncoding.GetBytes(oAccount.sMessage)));
            if (oAccount.bChangePassword)
                SendCondition(1, "");
        }

        // ntUserSpecalCondition: status 1 asks for a new password, 2 tells the account is blocked.
        void SendCondition(byte nStatus, string sText)
        {
            Send(PACKET_ID.ntUserSpecalCondition, w =>
            {
                w.Write((ushort)m_oAccount.nLoginID);
                w.Write(m_oAccount.fDeposit);
                w.Write(nStatus);
                w.Write((ushort)(2 * sText.Length));
                w.Write(Encoding.Unicode.GetBytes(sText));
            });
        }

        bool Reject(PACKET_ID nReject, int nInstrumentID, float fLot)
        {
            byte nRestrict = CMarket.Check(m_oAccount, nInstrumentID, fLot);
            if (nRestrict == 0)
                return false;
            Send(nReject, w => w.Write(CMarket.RejectReason(nRestrict)));
            return true;
        }

        void SendPosition(CStubInstrument oInstrument)
        {
            CStubPosition oPosition;
            m_oAccount.arPositions.TryGetValue(oInstrument.nID, out oPosition);
            Send(PACKET_ID.ntChangePosNlf, w =>
            {
                w.Write((ushort)m_oAccount.nLoginID);
                w.Write((byte)oInstrument.nID);
                w.Write(oPosition == null ? 0f : oPosition.fLot * 100);
                w.Write((ushort)(oPosition == null ? 0 : oPosition.nRate));
            });
        }

        void SendDeposit()
        {
            Send(PACKET_ID.ntChangeDepo, w =>
            {
                w.Write((ushort)m_oAccount.nLoginID);
                w.Write(m_oAccount.fDeposit);
            });
        }

        void SendOrders()
        {
            Send(PACKET_ID.ntLinkedOrdersExNlf, w =>
            {
                foreach (CStubOrder oOrder in m_oAccount.arOrders)
                {
                    w.Write((uint)oOrder.nID);
                    w.Write((byte)oOrder.nInstrumentID);
                    w.Write(oOrder.fLot * 100);
                    w.Write((uint)oOrder.nPrice);
                    w.Write((byte)oOrder.nTypeID);
                    w.Write((byte)oOrder.nState);
                    Time(w, oOrder.dtTime);
                    w.Write((uint)oOrder.nLinked1);
                    w.Write((uint)oOrder.nLinked2);
                    w.Write((byte)oOrder.nSLTPType);
                }
            });
        }

        // A linked order goes with the whole list, which keeps the links; a plain one alone, lot 0 when removed.
        void SendOrder(CStubOrder oOrder, bool bRemoved)
        {
            if (!bRemoved && (oOrder.nLinked1 != 0 || oOrder.nLinked2 != 0))
            {
                SendOrders();
                return;
            }
            Send(PACKET_ID.ntChangeOrder, w =>
            {
                w.Write((ushort)m_oAccount.nLoginID);
                w.Write((byte)oOrder.nInstrumentID);
                w.Write(bRemoved ? 0f : oOrder.fLot * 100);
                w.Write((ushort)oOrder.nPrice);
                w.Write((uint)oOrder.nID);
                w.Write((byte)oOrder.nSLTPType);
                w.Write((byte)oOrder.nState);
                Time(w, oOrder.dtTime);
            });
        }

        public void SendOrderDone(CStubInstrument oInstrument, CStubOrder oOrder)
        {
            if (!m_bDealer)
                return;
            SendPosition(oInstrument);
            SendDeposit();
            SendOrder(oOrder, false);
        }

        void Report(DateTime dtFrom)
        {
            CStubAccount oAccount = m_oAccount;
            List<CStubOperation> arOperations = oAccount.arOperations.FindAll(o => o.dtTime >= dtFrom);
            Send(PACKET_ID.ntReport, w =>
            {
                w.Write(oAccount.fDeposit);
                w.Write((short)arOperations.Count);
                w.Write((short)oAccount.arPositions.Count);
                w.Write((short)arOperations.FindAll(o => o.sComment != null).Count);
                Time(w, DateTime.Now);
                foreach (CStubOperation oOperation in arOperations)
                {
                    Time(w, oOperation.dtTime);
                    w.Write((byte)oOperation.nInstrumentID);
                    w.Write(oOperation.fLot * 1000000);
                    w.Write((ushort)oOperation.nRate);
                    w.Write(oOperation.nOperation);
                    w.Write(oOperation.fProfit);
                    w.Write(0f);
                    w.Write(oOperation.fDeposit);
                }
                foreach (KeyValuePair<int, CStubPosition> oPair in oAccount.arPositions)
                {
                    w.Write((byte)oPair.Key);
                    w.Write(oPair.Value.fLot * 100);
                    w.Write((uint)oPair.Value.nRate);
                }
                for (int i = 0; i < arOperations.Count; i++)
                {
                    if (arOperations[i].sComment == null)
                        continue;
                    byte[] arComment = m_oEncoding.GetBytes(arOperations[i].sComment);
                    w.Write((ushort)i);
                    w.Write((byte)arComment.Length);
                    w.Write(arComment);
                }
            });
        }
    }
}
