// Stands in for the broker's dealing system behind the dealer and data servers: the instrument
// table (stubs/instruments.txt) with prices moving by a random walk, and the accounts
// (stubs/accounts.txt) with their deposit, positions, pending orders and operations, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BrameRo;

namespace StandIns
{
    class CStubInstrument
    {
        public string sName, sXQuote;
        public int nDivisor, nReverse, nDigits, nID, nSpread;
        public double fStart, fStartWalk;
        public float fLongSwap, fShortSwap;

        public double Bid(DateTime dtTime)
        {
            return Math.Round(fStart * Math.Exp(CMarket.Walk(nID, dtTime) - fStartWalk), nDigits);
        }

        public double Price(DateTime dtTime, char cField)
        {
            return cField == 'A' ? Math.Round(Bid(dtTime) + (double)nSpread / nDivisor, nDigits) : Bid(dtTime);
        }

        public int Points(DateTime dtTime, char cField)
        {
            return (int)Math.Round(Price(dtTime, cField) * nDivisor);
        }
    }

    class CStubRestrict
    {
        public int nInstrumentID;
        public RESTRICT_TYPE nType;
        public float fValue;
    }

    class CStubPosition
    {
        public float fLot, fSwap;
        public int nRate;
    }

    class CStubOrder
    {
        public int nID, nInstrumentID, nPrice, nTypeID, nLinked1, nLinked2;
        public float fLot;
        public ORDER_STATE nState;
        public ORDER_SLTP_TYPE nSLTPType;
        public DateTime dtTime = DateTime.Now;
    }

    class CStubOperation
    {
        public DateTime dtTime = DateTime.Now;
        public int nInstrumentID, nRate;
        public float fLot, fProfit, fDeposit;
        public byte nOperation;
        public string sComment;
    }

    class CStubAccount
    {
        public string sLogin, sPassword, sMessage;
        public ACCOUNT_TYPE nType;
        public float fDeposit, fMinLot, fMaxLot;
        public bool bChangePassword, bBlocked, bClosed;
        public int nLoginID;
        public List<CStubRestrict> arRestricts = new List<CStubRestrict>();
        public SortedDictionary<int, CStubPosition> arPositions = new SortedDictionary<int, CStubPosition>();
        public List<CStubOrder> arOrders = new List<CStubOrder>();
        public List<CStubOperation> arOperations = new List<CStubOperation>();
        public List<CFrameClient> arClients = new List<CFrameClient>();
    }

    static class CMarket
    {
        // Indexes into the client's language lists: arsLoginRejectReasons ("Invalid login or password",
        // "New password is not acceptable"), arsRejectReasons ("Order not found") and arOperationNames.
        public const byte LOGIN_INVALID = 1, PASSWORD_NOT_ACCEPTED = 6, REJECT_NO_ORDER = 10, OPERATION_BUY = 0, OPERATION_SELL = 1, OPERATION_DEPOSIT = 2;

        /// <summary>
        /// The arsRejectReasons index for a broken restriction: lot too big, lot too small,
        /// instrument prohibited.
        /// </summary>
        public static byte RejectReason(byte nRestrict)
        {
            return (byte)(nRestrict == (byte)RESTRICT_TYPE.rstrMaxLotOper || nRestrict == (byte)RESTRICT_TYPE.rstrMaxLotPos ? 3 : nRestrict == (byte)RESTRICT_TYPE.rstrMinLot ? 4 : 7);
        }

        public static readonly object m_oLock = new object();
        public static List<CStubInstrument> m_arInstruments = new List<CStubInstrument>();
        public static List<CStubAccount> m_arAccounts = new List<CStubAccount>();
        static int m_nNextOrderID = 100;
        static readonly DateTime m_dtEpoch = new DateTime(2000, 1, 1);

        /// <summary>
        /// The walk of an instrument's log price at a moment: random steps on every time scale from
        /// about a second to weeks, joined linearly, so any moment, past or present, has its price.
        /// </summary>
        public static double Walk(int nSeed, DateTime dtTime)
        {
            double fMinutes = (dtTime - m_dtEpoch).TotalMinutes, fSum = 0;
            for (int nLevel = -6; nLevel <= 16; nLevel++)
            {
                double fScale = Math.Pow(2, nLevel), fPos = fMinutes / fScale, fIndex = Math.Floor(fPos);
                double fStep0 = Noise(nSeed, nLevel, (long)fIndex), fStep1 = Noise(nSeed, nLevel, (long)fIndex + 1);
                fSum += Math.Sqrt(fScale) * (fStep0 + (fStep1 - fStep0) * (fPos - fIndex));
            }
            return fSum * 5e-4;
        }

        public static double Noise(int nSeed, int nLevel, long nIndex)
        {
            ulong z = (ulong)nIndex * 0x9E3779B97F4A7C15UL ^ (ulong)(nSeed * 100 + nLevel + 50) * 0xD1B54A32D192ED03UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            z ^= z >> 31;
            return (z >> 11) * (2.0 / (1UL << 53)) - 1;
        }

        static IEnumerable<string[]> Lines(string sFile)
        {
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                if (sLine.Trim().Length > 0 && !sLine.StartsWith("#"))
                    yield return sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        static float Number(string sText)
        {
            return float.Parse(sText, CultureInfo.InvariantCulture);
        }

        public static void Load(string sFolder)
        {
            DateTime dtNow = DateTime.Now;
            foreach (string[] arField in Lines(Path.Combine(sFolder, "instruments.txt")))
            {
                CStubInstrument oInstrument = new CStubInstrument { sName = arField[0], sXQuote = arField[1] == "-" ? "" : arField[1],
                    nDivisor = int.Parse(arField[2]), nReverse = int.Parse(arField[3]), nDigits = int.Parse(arField[4]),
                    nID = int.Parse(arField[5]), fStart = Number(arField[6]), nSpread = int.Parse(arField[7]),
                    fLongSwap = Number(arField[8]), fShortSwap = Number(arField[9]) };
                // Subtracting the walk's value at load time makes each instrument's bid start at
                // its file price fStart and then drift from there. These prices are generated
                // here, not taken from any market.
                oInstrument.fStartWalk = Walk(oInstrument.nID, dtNow);
                m_arInstruments.Add(oInstrument);
            }
            foreach (string[] arField in Lines(Path.Combine(sFolder, "accounts.txt")))
            {
                CStubAccount oAccount = new CStubAccount { sLogin = arField[0], sPassword = arField[1],
                    nType = (ACCOUNT_TYPE)Enum.Parse(typeof(ACCOUNT_TYPE), arField[2]), fDeposit = Number(arField[3]),
                    fMinLot = Number(arField[4]), fMaxLot = Number(arField[5]), bChangePassword = arField[9] == "password",
                    bBlocked = arField[9] == "blocked", bClosed = arField[9] == "closed", sMessage = string.Join(" ", arField, 10, arField.Length - 10),
                    nLoginID = m_arAccounts.Count + 1 };
                foreach (string[] arItem in Items(arField[6]))
                    oAccount.arRestricts.Add(new CStubRestrict { nType = (RESTRICT_TYPE)int.Parse(arItem[0]),
                        nInstrumentID = arItem[1] == "*" ? 0 : Find(arItem[1]).nID, fValue = Number(arItem[2]) });
                // the history behind the account: its deposit two days ago, its positions opened yesterday
                oAccount.arOperations.Add(new CStubOperation { dtTime = dtNow.AddDays(-2), fLot = oAccount.fDeposit / 1000000,
                    fDeposit = oAccount.fDeposit, nOperation = OPERATION_DEPOSIT, sComment = "initial deposit" });
                foreach (string[] arItem in Items(arField[7]))
                {
                    CStubInstrument oInstrument = Find(arItem[0]);
                    float fLot = Number(arItem[1]);
                    CStubPosition oPosition = oAccount.arPositions[oInstrument.nID] = new CStubPosition { fLot = fLot, nRate = (int)Math.Round(Number(arItem[2]) * oInstrument.nDivisor),
                        fSwap = (fLot > 0 ? oInstrument.fLongSwap : oInstrument.fShortSwap) * Math.Abs(fLot) };
                    oAccount.arOperations.Add(new CStubOperation { dtTime = dtNow.AddDays(-1), nInstrumentID = oInstrument.nID, fLot = fLot, nRate = oPosition.nRate,
                        nOperation = fLot > 0 ? OPERATION_BUY : OPERATION_SELL, fDeposit = oAccount.fDeposit });
                }
                foreach (string[] arItem in Items(arField[8]))
                    AddOrder(oAccount, Find(arItem[0]), Number(arItem[1]), (int)Math.Round(Number(arItem[2]) * Find(arItem[0]).nDivisor), 0, ORDER_STATE.ACTIVE);
                m_arAccounts.Add(oAccount);
            }
        }

        // "-" or a comma list of colon-separated fields
        static IEnumerable<string[]> Items(string sText)
        {
            if (sText != "-")
                foreach (string sItem in sText.Split(','))
                    yield return sItem.Split(':');
        }

        public static CStubInstrument Find(string sName)
        {
            return m_arInstruments.Find(o => o.sName == sName);
        }

        public static CStubInstrument Find(int nID)
        {
            return m_arInstruments.Find(o => o.nID == nID);
        }

        /// <summary>
        /// The restriction a deal or order of this lot breaks (a RESTRICT_TYPE code), 0 when none.
        /// </summary>
        public static byte Check(CStubAccount oAccount, int nInstrumentID, float fLot)
        {
            fLot = Math.Abs(fLot);
            foreach (CStubRestrict oRestrict in oAccount.arRestricts)
            {
                if (oRestrict.nInstrumentID != 0 && oRestrict.nInstrumentID != nInstrumentID)
                    continue;
                if (oRestrict.nType == RESTRICT_TYPE.rstrIstrProhibit
                    || (oRestrict.nType == RESTRICT_TYPE.rstrMaxLotOper && fLot > oRestrict.fValue + 1e-5)
                    || (oRestrict.nType == RESTRICT_TYPE.rstrMinLot && fLot < oRestrict.fValue - 1e-5))
                    return (byte)oRestrict.nType;
            }
            if (Find(nInstrumentID) == null)
                return (byte)RESTRICT_TYPE.rstrIstrProhibit;
            if (fLot < oAccount.fMinLot - 1e-5)
                return (byte)RESTRICT_TYPE.rstrMinLot;
            if (fLot > oAccount.fMaxLot + 1e-5)
                return (byte)RESTRICT_TYPE.rstrMaxLotOper;
            return 0;
        }

        /// <summary>
        /// Whether a deal leaves the instrument's position above its limit (RESTRICT_TYPE 4), which
        /// the dealer checks when it deals, not when it quotes.
        /// </summary>
        public static bool OverPositionLimit(CStubAccount oAccount, int nInstrumentID, float fLot)
        {
            CStubPosition oPosition;
            oAccount.arPositions.TryGetValue(nInstrumentID, out oPosition);
            float fNet = Math.Abs((oPosition == null ? 0 : oPosition.fLot) + fLot);
            return oAccount.arRestricts.Exists(o => o.nType == RESTRICT_TYPE.rstrMaxLotPos
                && (o.nInstrumentID == 0 || o.nInstrumentID == nInstrumentID) && fNet > o.fValue + 1e-5);
        }

        /// <summary>
        /// The client's profit rule (CPosition.GetProfit): the price move times 1000000 times the
        /// lot, converted into the deposit currency.
        /// </summary>
        public static float Profit(CStubInstrument oInstrument, int nOpen, int nClose, float fLot)
        {
            double fX = oInstrument.nReverse == 1 ? 1 : (double)nClose / oInstrument.nDivisor;
            CStubInstrument oXQuote = Find(oInstrument.sXQuote);
            if (oXQuote != null)
            {
                double fValue = oXQuote.Price(DateTime.Now, fLot > 0 ? 'B' : 'A');
                fX = oXQuote.nReverse == 1 ? 1 / fValue : fValue;
            }
            return (float)((nClose - nOpen) / (double)oInstrument.nDivisor * 1000000 * fLot / fX);
        }

        /// <summary>
        /// Books a deal: positions net per instrument, and the closed part's profit goes to the deposit.
        /// </summary>
        public static void Deal(CStubAccount oAccount, CStubInstrument oInstrument, float fLot, int nPrice, string sComment)
        {
            CStubPosition oPosition;
            if (!oAccount.arPositions.TryGetValue(oInstrument.nID, out oPosition))
                oAccount.arPositions[oInstrument.nID] = oPosition = new CStubPosition();
            float fProfit = 0;
            if (oPosition.fLot != 0 && Math.Sign(oPosition.fLot) != Math.Sign(fLot))
            {
                float fClosed = Math.Sign(oPosition.fLot) * Math.Min(Math.Abs(oPosition.fLot), Math.Abs(fLot));
                fProfit = Profit(oInstrument, oPosition.nRate, nPrice, fClosed);
                if (Math.Abs(fLot) > Math.Abs(oPosition.fLot))
                {
                    oPosition.nRate = nPrice;
                    oPosition.fSwap = 0;
                }
            }
            else
                oPosition.nRate = (int)Math.Round((oPosition.nRate * oPosition.fLot + nPrice * fLot) / (oPosition.fLot + fLot));
            oPosition.fLot = (float)Math.Round(oPosition.fLot + fLot, 4);
            if (oPosition.fLot == 0)
                oAccount.arPositions.Remove(oInstrument.nID);
            oAccount.fDeposit += fProfit;
            oAccount.arOperations.Add(new CStubOperation { nInstrumentID = oInstrument.nID, fLot = fLot, nRate = nPrice,
                nOperation = fLot > 0 ? OPERATION_BUY : OPERATION_SELL, fProfit = fProfit, fDeposit = oAccount.fDeposit, sComment = sComment });
        }

        public static CStubOrder AddOrder(CStubAccount oAccount, CStubInstrument oInstrument, float fLot, int nPrice, int nTypeID, ORDER_STATE nState)
        {
            CStubOrder oOrder = new CStubOrder { nID = ++m_nNextOrderID, nInstrumentID = oInstrument.nID, fLot = fLot, nTypeID = nTypeID, nState = nState };
            SetPrice(oOrder, nPrice);
            oAccount.arOrders.Add(oOrder);
            return oOrder;
        }

        /// <summary>
        /// A buy above the market or a sell below it is a stop, the other way a limit.
        /// </summary>
        public static void SetPrice(CStubOrder oOrder, int nPrice)
        {
            CStubInstrument oInstrument = Find(oOrder.nInstrumentID);
            oOrder.nPrice = nPrice;
            if (oOrder.fLot > 0)
                oOrder.nSLTPType = nPrice > oInstrument.Points(DateTime.Now, 'A') ? ORDER_SLTP_TYPE.SL_BUY : ORDER_SLTP_TYPE.TP_BUY;
            else
                oOrder.nSLTPType = nPrice < oInstrument.Points(DateTime.Now, 'B') ? ORDER_SLTP_TYPE.SL_SELL : ORDER_SLTP_TYPE.TP_SELL;
        }

        public static CStubOrder GetOrder(CStubAccount oAccount, int nID)
        {
            return nID == 0 ? null : oAccount.arOrders.Find(o => o.nID == nID);
        }

        /// <summary>
        /// Moves the waiting legs of an If-Done opening order on: active when it is done (a stop or
        /// limit against the market then), cancelled with it.
        /// </summary>
        static void SetLegs(CStubAccount oAccount, CStubOrder oOpening, ORDER_STATE nState)
        {
            foreach (CStubOrder oLeg in oAccount.arOrders)
            {
                if (oLeg.nTypeID == 2 && oLeg.nLinked1 == oOpening.nID && oLeg.nState == ORDER_STATE.SUSPEND)
                {
                    oLeg.nState = nState;
                    SetPrice(oLeg, oLeg.nPrice);
                }
            }
        }

        public static void Cancel(CStubAccount oAccount, CStubOrder oOrder)
        {
            oOrder.nState = ORDER_STATE.CANCELLED;
            if (oOrder.nTypeID == 1)
                SetLegs(oAccount, oOrder, ORDER_STATE.CANCELLED);
        }

        /// <summary>
        /// Executes the active orders of an instrument whose price the market has reached: the deal
        /// is booked at the order's price, an OCO partner is cancelled, If-Done legs become active.
        /// </summary>
        public static void CheckOrders(CStubInstrument oInstrument, DateTime dtTime)
        {
            int nBid = oInstrument.Points(dtTime, 'B'), nAsk = oInstrument.Points(dtTime, 'A');
            foreach (CStubAccount oAccount in m_arAccounts)
            {
                foreach (CStubOrder oOrder in oAccount.arOrders.ToArray())
                {
                    if (oOrder.nState != ORDER_STATE.ACTIVE || oOrder.nInstrumentID != oInstrument.nID)
                        continue;
                    bool bReached = false;
                    switch (oOrder.nSLTPType)
                    {
                        case ORDER_SLTP_TYPE.SL_BUY: bReached = nAsk >= oOrder.nPrice; break;
                        case ORDER_SLTP_TYPE.TP_BUY: bReached = nAsk <= oOrder.nPrice; break;
                        case ORDER_SLTP_TYPE.SL_SELL: bReached = nBid <= oOrder.nPrice; break;
                        case ORDER_SLTP_TYPE.TP_SELL: bReached = nBid >= oOrder.nPrice; break;
                    }
                    if (!bReached)
                        continue;
                    oOrder.nState = ORDER_STATE.DONE;
                    Deal(oAccount, oInstrument, oOrder.fLot, oOrder.nPrice, "order " + oOrder.nID);
                    CStubOrder oPartner = GetOrder(oAccount, oOrder.nTypeID == 0 ? oOrder.nLinked1 : oOrder.nLinked2);
                    if (oOrder.nTypeID == 1)
                        SetLegs(oAccount, oOrder, ORDER_STATE.ACTIVE);
                    else if (oPartner != null && oPartner.nState == ORDER_STATE.ACTIVE)
                        oPartner.nState = ORDER_STATE.CANCELLED;
                    foreach (CFrameClient oClient in oAccount.arClients)
                        oClient.SendOrderDone(oInstrument, oOrder);
                }
            }
        }
    }
}
