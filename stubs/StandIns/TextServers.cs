// Stands in for the broker's text-line servers (protocol.md §3-§6): the quotes ("ticker") server,
// the history (candles) server and the news server the client's CQuotesServer, CHistoryServer and
// CNewsServer talk to, and the web server holding the version file MainForm.CheckUpdate reads.
// Every reply goes out in one write; HELO gets no answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    abstract class CLineClient
    {
        protected readonly Socket m_oSocket;
        protected Encoding m_oEncoding = Encoding.ASCII;
        readonly StreamReader m_oReader;

        protected CLineClient(Socket oSocket)
        {
            m_oSocket = oSocket;
            m_oReader = new StreamReader(new NetworkStream(oSocket), Encoding.ASCII);
        }

        public void Run(string sGreeting)
        {
            Send("OK " + sGreeting + "\r\n");
            string sLine;
            while ((sLine = m_oReader.ReadLine()) != null && sLine != "QUIT")
            {
                if (sLine.StartsWith("USER") || sLine.StartsWith("OPT"))
                {
                    if (sLine == "OPT")
                        Block();
                    Option(sLine);
                    Send("OK\r\n");
                }
                else
                {
                    try
                    {
                        Handle(sLine);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(sLine + ": " + e.Message);
                    }
                }
            }
        }

        protected virtual void Option(string sLine)
        { }

        protected abstract void Handle(string sLine);

        // the lines of a request up to its "." line
        protected List<string> Block()
        {
            List<string> arLines = new List<string>();
            string sLine;
            while ((sLine = m_oReader.ReadLine()) != null && sLine != ".")
                arLines.Add(sLine);
            return arLines;
        }

        public void Send(string sText)
        {
            lock (this)
            {
                try
                {
                    m_oSocket.Send(m_oEncoding.GetBytes(sText));
                }
                catch (Exception)
                { }
            }
        }

        protected static string Time(DateTime dtTime)
        {
            return dtTime.ToString("HH':'mm':'ss dd'/'MM'/'yyyy", CultureInfo.InvariantCulture);
        }

        protected static DateTime ParseTime(string sTime, string sDate)
        {
            return DateTime.ParseExact(sDate + " " + sTime, "dd'/'MM'/'yyyy HH':'mm':'ss", CultureInfo.InvariantCulture);
        }

        protected static string Value(CStubInstrument oInstrument, DateTime dtTime, char cField)
        {
            return oInstrument.Price(dtTime, cField).ToString("F" + oInstrument.nDigits, CultureInfo.InvariantCulture);
        }
    }

    class CQuotesClient : CLineClient
    {
        public static readonly List<CQuotesClient> m_arClients = new List<CQuotesClient>();
        readonly List<string> m_arSubscribed = new List<string>();
        bool m_bStreaming;
        DateTime m_dtStreamFrom;

        public CQuotesClient(Socket oSocket) : base(oSocket)
        { }

        protected override void Handle(string sLine)
        {
            StringBuilder sbReply = new StringBuilder();
            switch (sLine)
            {
                case "LIST":
                    foreach (CStubInstrument oInstrument in CMarket.m_arInstruments)
                        sbReply.Append(oInstrument.sName + " AB FX " + oInstrument.sName + " " + oInstrument.nDigits + "\r\n");
                    Send(sbReply + ".\r\n");
                    break;
                case "REQU":
                    foreach (string sSubscribed in Block())
                    {
                        lock (this)
                        {
                            if (!m_arSubscribed.Contains(sSubscribed))
                                m_arSubscribed.Add(sSubscribed);
                        }
                    }
                    Send("OK\r\n");
                    break;
                case "ELST":
                    // name field - time date open high low last - high-time high-date low-time low-date
                    DateTime dtNow = DateTime.Now;
                    foreach (string sSubscribed in m_arSubscribed.ToArray())
                    {
                        string[] arName = sSubscribed.Split(' ');
                        CStubInstrument oInstrument = CMarket.Find(arName[0]);
                        if (oInstrument == null || arName.Length < 2)
                            continue;
                        char cField = arName[1][0];
                        DateTime dtHigh = dtNow.Date, dtLow = dtNow.Date;
                        for (DateTime dtTime = dtNow.Date; dtTime < dtNow; dtTime = dtTime.AddMinutes(10))
                        {
                            if (oInstrument.Price(dtTime, cField) > oInstrument.Price(dtHigh, cField))
                                dtHigh = dtTime;
                            if (oInstrument.Price(dtTime, cField) < oInstrument.Price(dtLow, cField))
                                dtLow = dtTime;
                        }
                        sbReply.Append(sSubscribed + " 0 " + Time(dtNow) + " " + Value(oInstrument, dtNow.Date, cField) + " " + Value(oInstrument, dtHigh, cField) + " "
                            + Value(oInstrument, dtLow, cField) + " " + Value(oInstrument, dtNow, cField) + " 0 " + Time(dtHigh) + " " + Time(dtLow) + "\r\n");
                    }
                    Send(sbReply + ".\r\n");
                    break;
                case "STAR":
                    lock (this)
                    {
                        m_dtStreamFrom = DateTime.Now.AddSeconds(1.5);
                        m_bStreaming = true;
                    }
                    break;
                case "STOP":
                    lock (this)
                    {
                        m_bStreaming = false;
                        Send("OK\r\n");
                    }
                    break;
                case "HISN":
                    // the last ticks: "name field count"
                    foreach (string sRequest in Block())
                    {
                        string[] arToken = sRequest.Split(' ');
                        CStubInstrument oInstrument = CMarket.Find(arToken[0]);
                        if (oInstrument != null && arToken.Length == 3)
                            for (int i = Math.Min(int.Parse(arToken[2]), 1000) - 1; i >= 0; i--)
                                sbReply.Append(Tick(oInstrument, arToken[1][0], DateTime.Now.AddSeconds(-5 * i)) + "\r\n");
                    }
                    Send("OK\r\n" + sbReply + ".\r\n");
                    break;
                case "HIST":
                    // ticks in a time range: "name field from-time from-date to-time to-date"; the client
                    // drops the chunk that wakes its HIST state, so the data follows an OK after a pause
                    foreach (string sRequest in Block())
                    {
                        string[] arToken = sRequest.Split(' ');
                        CStubInstrument oInstrument = CMarket.Find(arToken[0]);
                        if (oInstrument == null || arToken.Length != 6)
                            continue;
                        DateTime dtTo = ParseTime(arToken[4], arToken[5]);
                        for (DateTime dtTime = ParseTime(arToken[2], arToken[3]); dtTime < dtTo; dtTime = dtTime.AddSeconds(5))
                            sbReply.Append(Tick(oInstrument, arToken[1][0], dtTime) + "\r\n");
                        sbReply.Append(Tick(oInstrument, arToken[1][0], dtTo) + "\r\n");
                    }
                    Send("OK\r\n");
                    Thread.Sleep(300);
                    Send(sbReply + ".\r\n");
                    break;
            }
        }

        string Tick(CStubInstrument oInstrument, char cField, DateTime dtTime)
        {
            return oInstrument.sName + " " + cField + " " + Time(dtTime) + " " + Value(oInstrument, dtTime, cField);
        }

        /// <summary>
        /// A new price of an instrument, one line per subscribed field and write, once the stream
        /// has run a moment.
        /// </summary>
        public void Ticked(CStubInstrument oInstrument, DateTime dtTime)
        {
            foreach (char cField in "AB")
            {
                lock (this)
                {
                    if (m_bStreaming && dtTime >= m_dtStreamFrom && m_arSubscribed.Contains(oInstrument.sName + " " + cField))
                        Send(Tick(oInstrument, cField, dtTime) + " 1\r\n");
                }
            }
        }
    }

    class CHistoryClient : CLineClient
    {
        public CHistoryClient(Socket oSocket) : base(oSocket)
        { }

        // the period lengths of CSymbol.nPeriodMinutes
        static readonly string[] m_arPeriods = { "M1", "M2", "M3", "M4", "M5", "M6", "M10", "M12", "M15", "M20", "M30", "H", "H2", "H3", "H4", "H6", "H8", "H12", "D", "W", "M", "Y" };
        static readonly int[] m_arMinutes = { 1, 2, 3, 4, 5, 6, 10, 12, 15, 20, 30, 60, 120, 180, 240, 360, 480, 720, 1440, 10080, 43200, 525600 };

        static DateTime SlotStart(DateTime dtTime, string sPeriod, int nMinutes)
        {
            switch (sPeriod)
            {
                case "W": return dtTime.Date.AddDays(-(((int)dtTime.DayOfWeek + 6) % 7));
                case "M": return new DateTime(dtTime.Year, dtTime.Month, 1);
                case "Y": return new DateTime(dtTime.Year, 1, 1);
                default: return dtTime.Date.AddMinutes(Math.Floor(dtTime.TimeOfDay.TotalMinutes / nMinutes) * nMinutes);
            }
        }

        static DateTime SlotEnd(DateTime dtStart, string sPeriod, int nMinutes)
        {
            return sPeriod == "M" ? dtStart.AddMonths(1) : sPeriod == "Y" ? dtStart.AddYears(1) : dtStart.AddMinutes(nMinutes);
        }

        protected override void Handle(string sLine)
        {
            if (sLine != "HISN" && sLine != "HIST")
                return;
            StringBuilder sbReply = new StringBuilder();
            foreach (string sRequest in Block())
            {
                // HISN: name field period count; HIST: name field period from-time from-date to-time to-date
                string[] arToken = sRequest.Split(' ');
                CStubInstrument oInstrument = CMarket.Find(arToken[0]);
                int nPeriod = Array.IndexOf(m_arPeriods, arToken.Length > 2 ? arToken[2] : "");
                if (oInstrument == null || nPeriod < 0 || arToken.Length != (sLine == "HISN" ? 4 : 7))
                    continue;
                string sPeriod = m_arPeriods[nPeriod];
                int nMinutes = m_arMinutes[nPeriod];
                // the candles stamped after "from" up to "to", or the last count ones up to now
                DateTime dtNow = DateTime.Now, dtTo = sLine == "HISN" ? dtNow : ParseTime(arToken[5], arToken[6]).AddSeconds(-1);
                List<DateTime> arStarts = new List<DateTime>();
                DateTime dtStart = SlotStart(dtTo > dtNow ? dtNow : dtTo, sPeriod, nMinutes);
                DateTime dtFrom = sLine == "HISN" ? DateTime.MinValue : ParseTime(arToken[3], arToken[4]);
                int nCount = sLine == "HISN" ? Math.Min(int.Parse(arToken[3]), 2000) : 2000;
                while (arStarts.Count < nCount && SlotEnd(dtStart, sPeriod, nMinutes) > dtFrom)
                {
                    arStarts.Insert(0, dtStart);
                    dtStart = SlotStart(dtStart.AddMinutes(-1), sPeriod, nMinutes);
                }
                foreach (DateTime dtSlot in arStarts)
                    sbReply.Append(Candle(oInstrument, arToken[1][0], sPeriod, dtSlot, SlotEnd(dtSlot, sPeriod, nMinutes), dtNow));
            }
            Send(sbReply + ".\r\n");
        }

        /// <summary>
        /// A candle from the walk sampled across its slot, stamped with the slot's end.
        /// </summary>
        static string Candle(CStubInstrument oInstrument, char cField, string sPeriod, DateTime dtStart, DateTime dtEnd, DateTime dtNow)
        {
            DateTime dtLast = dtEnd < dtNow ? dtEnd : dtNow;
            double fHigh = double.MinValue, fLow = double.MaxValue;
            for (int i = 0; i <= 12; i++)
            {
                double fValue = oInstrument.Price(dtStart.AddTicks((dtLast - dtStart).Ticks * i / 12), cField);
                fHigh = Math.Max(fHigh, fValue);
                fLow = Math.Min(fLow, fValue);
            }
            string sFormat = "F" + oInstrument.nDigits;
            CultureInfo oCulture = CultureInfo.InvariantCulture;
            return oInstrument.sName + " " + cField + " " + sPeriod + " " + Time(dtEnd) + " " + Value(oInstrument, dtStart, cField) + " "
                + fHigh.ToString(sFormat, oCulture) + " " + fLow.ToString(sFormat, oCulture) + " " + Value(oInstrument, dtLast, cField) + " "
                + (int)(100 + 90 * CMarket.Noise(oInstrument.nID, 99, dtStart.Ticks)) + "\r\n";
        }
    }

    class CStubNews
    {
        public int nID;
        public DateTime dtTime;
        public string sLanguage, sHeadline;
        public bool bRed;
        public string[] arText;
    }

    class CNewsClient : CLineClient
    {
        public static readonly List<CNewsClient> m_arClients = new List<CNewsClient>();
        static readonly List<CStubNews> m_arFile = new List<CStubNews>();
        static readonly List<CStubNews> m_arNews = new List<CStubNews>();
        string m_sLanguage = "eng";
        bool m_bStreaming;

        public CNewsClient(Socket oSocket) : base(oSocket)
        {
            m_oEncoding = CFrameClient.m_oEncoding;
        }

        /// <summary>
        /// stubs/news.txt: "language red headline | extended text line | ..."; the items are dated
        /// over the last hours, and Push later repeats them as new ones.
        /// </summary>
        public static void Load(string sFile)
        {
            foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
            {
                if (sLine.Trim().Length == 0 || sLine.StartsWith("#"))
                    continue;
                string[] arPart = sLine.Split('|');
                string[] arHead = arPart[0].Trim().Split(new char[] { ' ' }, 3);
                m_arFile.Add(new CStubNews { sLanguage = arHead[0], bRed = arHead[1] == "1", sHeadline = arHead[2].Trim(),
                    arText = Array.ConvertAll(arPart, s => s.Trim()) });
            }
            for (int i = 0; i < m_arFile.Count; i++)
                Add(m_arFile[i], DateTime.Now.AddMinutes(-37 * (m_arFile.Count - i)));
        }

        static CStubNews Add(CStubNews oItem, DateTime dtTime)
        {
            CStubNews oNews = new CStubNews { nID = m_arNews.Count + 1, dtTime = dtTime, sLanguage = oItem.sLanguage, sHeadline = oItem.sHeadline,
                bRed = oItem.bRed, arText = oItem.arText };
            m_arNews.Add(oNews);
            return oNews;
        }

        public static void Push()
        {
            lock (m_arNews)
            {
                CStubNews oNews = Add(m_arFile[m_arNews.Count % m_arFile.Count], DateTime.Now);
                lock (m_arClients)
                {
                    foreach (CNewsClient oClient in m_arClients)
                    {
                        lock (oClient)
                        {
                            if (oClient.m_bStreaming && oClient.m_sLanguage.Contains(oNews.sLanguage))
                                oClient.Send("I " + Header(oNews) + oNews.sHeadline + "\r\n");
                        }
                    }
                }
            }
        }

        // id, time, date, red, extended: 34 characters
        static string Header(CStubNews oNews)
        {
            return oNews.nID.ToString("D10") + " " + oNews.dtTime.ToString("HH':'mm':'ss dd'.'MM'.'yyyy", CultureInfo.InvariantCulture)
                + (oNews.bRed ? " 1" : " 0") + (oNews.arText.Length > 1 ? " 1" : " 0");
        }

        protected override void Option(string sLine)
        {
            if (sLine.StartsWith("OPT language="))
                m_sLanguage = sLine.Substring(13);
        }

        protected override void Handle(string sLine)
        {
            string[] arToken = sLine.Split(' ');
            StringBuilder sbReply = new StringBuilder();
            lock (m_arNews)
            {
                switch (arToken[0])
                {
                    case "LOPT":
                        Send("max-headers=" + m_arNews.Count + "\r\n.\r\n");
                        break;
                    case "HISN":
                        List<CStubNews> arNews = m_arNews.FindAll(o => m_sLanguage.Contains(o.sLanguage));
                        arNews.Reverse();
                        foreach (CStubNews oNews in arNews.GetRange(0, Math.Min(int.Parse(arToken[1]), arNews.Count)))
                            sbReply.Append(Header(oNews) + " " + oNews.sHeadline + "\r\n");
                        Send(sbReply + ".\r\n");
                        break;
                    case "STAR":
                    case "STOP":
                        lock (this)
                        {
                            m_bStreaming = arToken[0] == "STAR";
                            if (!m_bStreaming)
                                Send("OK\r\n");
                        }
                        break;
                    case "GET":
                        CStubNews oItem = m_arNews.Find(o => o.nID.ToString() == arToken[1]);
                        if (oItem != null)
                            Send(oItem.nID + "\r\n" + string.Join("\r\n", oItem.arText, 1, oItem.arText.Length - 1) + "\r\n.\r\n");
                        break;
                }
            }
        }
    }

    static class CVersionFile
    {
        /// <summary>
        /// Answers any HTTP GET with the version file (stubs/version.txt).
        /// </summary>
        public static void Serve(Socket oSocket, string sFile)
        {
            StreamReader oReader = new StreamReader(new NetworkStream(oSocket), Encoding.ASCII);
            string sLine;
            // The request line and headers are read only up to the blank line and then ignored.
            // The method and path are never checked, so any request gets version.txt with 200 OK,
            // whereas a general web server answers according to the path it is asked for.
            while ((sLine = oReader.ReadLine()) != null && sLine != "")
            { }
            byte[] arBody = File.ReadAllBytes(sFile);
            oSocket.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + arBody.Length + "\r\nConnection: close\r\n\r\n"));
            oSocket.Send(arBody);
        }
    }
}
