/*
 * Holds the time-ordered candles of one instrument at one period. It loads them from a binary file
 * in a Data folder beside the executing assembly and saves them back. For many derived periods,
 * UpdateSourceSymbol links a finer symbol of the same instrument, and Load, Save and history
 * requests go to that symbol first or instead. AddCandle keeps the list sorted by time and treats
 * candles whose fOpen is float.MinValue as empty: RemoveEmptySpaces drops empty candles just
 * before a real one, while UpdateEmptyFreeSpaceCandles keeps a run of them after the last candle.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace BrameRo
{
    public class CSymbol
    {
        /// <summary>
        /// Set only by the two-argument constructor; every source lookup and the file name read
        /// from it.
        /// </summary>
        CQuotesInstrument m_oInstrument;

        string m_sPeriod;
        /// <summary>
        /// Holds CCandle objects in ascending dtDateTime order, as AddCandle maintains; empty
        /// placeholder candles may sit at the end.
        /// </summary>
        public ArrayList m_arData;
        /// <summary>
        /// The finer symbol this one is built from, or null for periods UpdateSourceSymbol does not
        /// list.
        /// </summary>
        public CSymbol m_oSourceSymbol;

        /// <summary>
        /// How many empty candles AddEmptyFreeSpaceCandles appends after the last candle.
        /// </summary>
        int m_nFreeSpaceCandles = 5;

        public CSymbol()
        {
            m_arData = new ArrayList();
        }
        public CSymbol(CQuotesInstrument oInstrument, string sPeriod)
        {
            m_arData = new ArrayList();
            this.m_oInstrument = oInstrument;
            m_sPeriod = sPeriod;

            UpdateSourceSymbol();
        }

        /// <summary>
        /// Periods not listed here leave the field unchanged. Each listed period is a whole
        /// multiple of its source period, for example H6 is two H3 candles and W is seven D
        /// candles. RequestData relies on this because it divides the two minute counts as
        /// integers.
        /// </summary>
        public void UpdateSourceSymbol() 
        {
            switch (m_sPeriod)
            {
                case "M2":
                case "M3":
                case "M4":
                case "M6":
                case "M12":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("M1");
                    break;
                case "M15":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("M5");
                    break;
                case "M20":
                case "M30":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("M10");
                    break;
                case "H2":
                case "H4":
                case "H8":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("H");
                    break;
                case "H6":
                case "H12":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("H3");
                    break;
                case "W":
                    m_oSourceSymbol = m_oInstrument.GetSymbol("D");
                    break;
            }
        }

        public CQuotesInstrument oInstrument
        {
            get { return m_oInstrument; }
        }


        public int nFreeSpaceCandles
        {
            get { return m_nFreeSpaceCandles; }
            set
            {
                m_nFreeSpaceCandles = value;
                // Changing the count rebuilds the trailing empty candles straight away, so the
                // list matches the new value.
                UpdateEmptyFreeSpaceCandles();
            }
        }

        public string sPeriod
        {
            get { return m_sPeriod; }
        }

        public static string GetFieldName(SOURCE_FIELD nField)
        {
            switch (nField)
            {
                case SOURCE_FIELD.OPEN: return "Open";
                case SOURCE_FIELD.HIGH: return "High";
                case SOURCE_FIELD.LOW: return "Low";
                case SOURCE_FIELD.CLOSE: return "Close";
                default: return "Volume";
            }
        }
        /// <summary>
        /// True for every minute and hour period; D, W, M, Y and any unknown string give false.
        /// </summary>
        public bool IntoDay
        {
            get
            {
                switch (m_sPeriod)
                {
                    case "M1":
                    case "M2":
                    case "M3":
                    case "M4":
                    case "M5":
                    case "M6":
                    case "M10":
                    case "M12":
                    case "M15":
                    case "M20":
                    case "M30":
                    case "H":
                    case "H2":
                    case "H3":
                    case "H4":
                    case "H8":
                    case "H6":
                    case "H12": return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// M takes the day count of CurrentDay's month, so a 30-day month gives 30 days, and Y
        /// gives 366 days in a leap year, else 365. An unknown period falls back to one minute.
        /// </summary>
        public TimeSpan PeriodInTimeSpan(DateTime CurrentDay)
        {
            switch (m_sPeriod)
            {
                case "M1": return new TimeSpan(0, 1, 0);
                case "M2": return new TimeSpan(0, 2, 0);
                case "M3": return new TimeSpan(0, 3, 0);
                case "M4": return new TimeSpan(0, 4, 0);
                case "M5": return new TimeSpan(0, 5, 0);
                case "M6": return new TimeSpan(0, 6, 0);
                case "M10": return new TimeSpan(0, 10, 0);
                case "M12": return new TimeSpan(0, 12, 0);
                case "M15": return new TimeSpan(0, 15, 0);
                case "M20": return new TimeSpan(0, 20, 0);
                case "M30": return new TimeSpan(0, 30, 0);
                case "H": return new TimeSpan(1, 0, 0);
                case "H2": return new TimeSpan(2, 0, 0);
                case "H3": return new TimeSpan(3, 0, 0);
                case "H4": return new TimeSpan(4, 0, 0);
                case "H6": return new TimeSpan(6, 0, 0);
                case "H8": return new TimeSpan(8, 0, 0);
                case "H12": return new TimeSpan(12, 0, 0);
                case "D": return new TimeSpan(24, 0, 0);
                case "W": return new TimeSpan(168, 0, 0);
                case "M": return new TimeSpan(DateTime.DaysInMonth(CurrentDay.Year, CurrentDay.Month), 0, 0, 0);
                case "Y":
                    if (DateTime.IsLeapYear(CurrentDay.Year)) return new TimeSpan(366, 0, 0, 0);
                    else return new TimeSpan(365, 0, 0, 0);
                default: return new TimeSpan(0, 1, 0);
            }
        }

        /// <summary>
        /// Unlike PeriodInTimeSpan, M is fixed at 30 days (43200) and Y at 365 days (525600); an
        /// unknown period counts as 1 minute.
        /// </summary>
        public int nPeriodMinutes
        {
            get
            {
                switch (m_sPeriod)
                {
                    case "M1": return 1;
                    case "M2": return 2;
                    case "M3": return 3;
                    case "M4": return 4;
                    case "M5": return 5;
                    case "M6": return 6;
                    case "M10": return 10;
                    case "M12": return 12;
                    case "M15": return 15;
                    case "M20": return 20;
                    case "M30": return 30;
                    case "H": return 60;
                    case "H2": return 120;
                    case "H3": return 180;
                    case "H4": return 240;
                    case "H6": return 360;
                    case "H8": return 480;
                    case "H12": return 720;
                    case "D": return 1440;
                    case "W": return 10080;
                    case "M": return 43200;
                    case "Y": return 525600;
                    default: return 1;
                }
            }
        }

        string sFileName
        {
            get
            {
                // The Data folder is created on first use, so Save can open its file without
                // checking.
                string sDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\Data\\";
                if (!System.IO.Directory.Exists(sDir))
                    System.IO.Directory.CreateDirectory(sDir);

                // The name joins the instrument name, cField and the period, so each instrument,
                // field and period pair has its own file.
                return sDir + m_oInstrument.sName + m_oInstrument.cField + m_sPeriod + ".dat";
            }
        }

        /// <summary>
        /// Does nothing while no history server exists.
        /// </summary>
        public void RequestData(int nDataCount)
        {
            if (Program.m_oHistoryServer != null)
            {
                UpdateSourceSymbol();

                
                if (m_oSourceSymbol != null)
                {
                    // Converts the count into source candles, for example an H4 symbol with an H
                    // source gives 240 / 60 = 4, so 100 candles become a request for 400.
                    int nPeriodCount = nPeriodMinutes / m_oSourceSymbol.nPeriodMinutes;
                    Program.m_oHistoryServer.RequestData(m_oSourceSymbol, nDataCount * nPeriodCount);
                }
                else
                    Program.m_oHistoryServer.RequestData(this, nDataCount);
            }
        }

        /// <summary>
        /// Asks for the source symbol's range when one exists, so the finer data arrives and this
        /// period can be built from it.
        /// </summary>
        public void RequestData(DateTime dtFrom, DateTime dtTo)
        {
            UpdateSourceSymbol();

            if (Program.m_oHistoryServer != null)
                Program.m_oHistoryServer.RequestData((m_oSourceSymbol != null ? m_oSourceSymbol : this), dtFrom, dtTo);

        }
        /// <summary>
        /// Loads the source symbol first, which recurses down the chain of sources.
        /// </summary>
        public void Load()
        {
            try
            {
                if (m_oSourceSymbol != null)
                    m_oSourceSymbol.Load();

                // The file holds an Int32 of precision digits followed by records of an Int64 UTC
                // file time, four Singles and an Int32 volume. Reading stops only when an
                // EndOfStreamException is thrown, and that exception is swallowed, as is a missing
                // file. A record cut short at the end is dropped.
                using (System.IO.BinaryReader oReader = new System.IO.BinaryReader(new System.IO.FileStream(sFileName, System.IO.FileMode.Open)))
                {
                    int nPrecisionDigits = oReader.ReadInt32();
                    // The file's precision is adopted only when nothing else has set the
                    // instrument's info yet, and the source is then marked as the data file.
                    if (m_oInstrument.nInfoSource == INSTRUMENT_INFO_SOURCE.NONE)
                    {
                        m_oInstrument.nPrecisionDigits = nPrecisionDigits;
                        m_oInstrument.nInfoSource = INSTRUMENT_INFO_SOURCE.DATAFILE;
                    }

                    while (true)
                    {
                        CCandle oCandle = new CCandle();
                        oCandle.dtDateTime = DateTime.FromFileTimeUtc(oReader.ReadInt64());
                        oCandle.fOpen = oReader.ReadSingle();
                        oCandle.fHigh = oReader.ReadSingle();
                        oCandle.fLow = oReader.ReadSingle();
                        oCandle.fClose = oReader.ReadSingle();
                        oCandle.nVolume = oReader.ReadInt32();
                        // Without overwrite, a record whose time is already present leaves the
                        // existing candle in place.
                        AddCandle(oCandle, false);
                    }
                }
            }
            catch (System.IO.EndOfStreamException) { }
            catch (System.IO.FileNotFoundException) { }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }

            // Runs even after a failed read, so the trailing empty candles are rebuilt in every
            // case.
            UpdateEmptyFreeSpaceCandles();
            // The check reads the first candle of the symbol the main graphic shows, which need
            // not be this one.
            if (Program.m_oMainForm != null && Program.m_oMainForm.m_oGraphic != null && ((CCandle)Program.m_oMainForm.m_oGraphic.m_oSymbol.m_arData[0]).fOpen != float.MinValue)
                Program.m_oMainForm.m_oGraphic.CalculateIndicators();
        }

        public void Save()
        {
            try
            {
                // FileMode.Create truncates an existing file. Trailing empty candles in the list
                // are written too, and Load strips them again through UpdateEmptyFreeSpaceCandles.
                using (System.IO.BinaryWriter oWriter = new System.IO.BinaryWriter(new System.IO.FileStream(sFileName, System.IO.FileMode.Create)))
                {
                    oWriter.Write(m_oInstrument.nPrecisionDigits);

                    if (m_arData.Count > 0)
                    {
                        foreach (CCandle oCandle in m_arData)
                        {
                            oWriter.Write(oCandle.dtDateTime.ToFileTimeUtc());
                            oWriter.Write(oCandle.fOpen);
                            oWriter.Write(oCandle.fHigh);
                            oWriter.Write(oCandle.fLow);
                            oWriter.Write(oCandle.fClose);
                            oWriter.Write(oCandle.nVolume);
                        }
                    }
                }

                // The source is saved after this symbol, the reverse of Load's order.
                if (m_oSourceSymbol != null)
                    m_oSourceSymbol.Save();


            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Removes candles from the front in chunks of GraphicsCurrentSymbolCandlesCountToDel, so
        /// the count can end below the limit. For example, a limit of 1000, a chunk of 100 and 1050
        /// candles leave 950 after one pass.
        /// </summary>
        public void CheckTheLimit()
        {
            int nCandlesLimit = Program.m_config.GraphicsCurrentSymbolCandlesCount;
            if (m_arData.Count > nCandlesLimit)
            {
                while (m_arData.Count > nCandlesLimit)
                    m_arData.RemoveRange(0, Program.m_config.GraphicsCurrentSymbolCandlesCountToDel);

                Program.m_oMainForm.m_oGraphic.CalculateIndicators();
            }
        }

        /// <summary>
        /// An exception is reported through Program.ExceptionMessage and not rethrown, so the
        /// caller carries on with the list as far as it got.
        /// </summary>
        public void AddCandle(CCandle oCandle, bool bOverwrite)
        {
            try
            {

                if (m_arData.Count > 0)
                {
                    // A candle later than the last one is appended, and then any empty candles
                    // right before it are removed. For example, [A, e1, e2] plus B later than e2
                    // gives [A, e1, e2, B], which becomes [A, B].
                    if (oCandle.dtDateTime > ((CCandle)m_arData[m_arData.Count - 1]).dtDateTime)
                    {
                        m_arData.Add(oCandle);
                        RemoveEmptySpaces(m_arData.Count - 1);
                    }
                    else if (oCandle.dtDateTime < ((CCandle)m_arData[0]).dtDateTime)
                    {
                        // A candle earlier than the first one gets no empty-space cleanup, since
                        // nothing comes before it.
                        m_arData.Insert(0, oCandle);
                    }
                    else
                    {

                        // Runs to the last element, so a time equal to it is matched too; an earlier
                        // element always matches or is followed by a later time first, so the
                        // comparison with element i + 1 never runs past the end.
                        for (int i = 0; i < m_arData.Count; i++)
                        {
                            if (oCandle.dtDateTime == ((CCandle)m_arData[i]).dtDateTime)
                            {
                                // With bOverwrite false, a duplicate time keeps the existing
                                // candle and drops the new one.
                                if (!bOverwrite)
                                    break;

                                m_arData[i] = oCandle;
                                RemoveEmptySpaces(i);

                                break;
                            }

                            // Inserts between the first pair that surrounds the new time.
                            if (oCandle.dtDateTime < ((CCandle)m_arData[i + 1]).dtDateTime)
                            {
                                m_arData.Insert(i + 1, oCandle);
                                RemoveEmptySpaces(i + 1);
                                break;
                            }
                        }
                    }
                }
                else
                    m_arData.Add(oCandle);
            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Walks backward from the given index. While the candle at the current position is real
        /// and the one before it is empty, the empty one is removed. The real candle then shifts
        /// down one place and is checked again. Tracing [A, e1, B] from index 2 removes e1 and
        /// stops at A. If the added candle is itself empty, nothing is removed.
        /// </summary>
        void RemoveEmptySpaces(int nLastAddedIndex)
        {
            try
            {
                // Index 0 has no predecessor to clear.
                if (nLastAddedIndex == 0)
                    return;

                int nIndex = nLastAddedIndex;

                while (nIndex > 0 && ((CCandle)m_arData[nIndex--]).fOpen != float.MinValue
                    && ((CCandle)m_arData[nIndex]).fOpen == float.MinValue)
                    m_arData.RemoveAt(nIndex);

            }
            catch (Exception oExc)
            {
                Program.ExceptionMessage(oExc);
            }
        }

        /// <summary>
        /// Any field other than the four prices returns the volume converted to float.
        /// </summary>
        public float GetFieldData(int nDataIndex, SOURCE_FIELD nField)
        {
            CCandle oCandle = ((CCandle)m_arData[nDataIndex]);
            switch (nField)
            {
                case SOURCE_FIELD.OPEN: return oCandle.fOpen;
                case SOURCE_FIELD.HIGH: return oCandle.fHigh;
                case SOURCE_FIELD.LOW: return oCandle.fLow;
                case SOURCE_FIELD.CLOSE: return oCandle.fClose;
                default: return oCandle.nVolume;
            }
        }
        
        /// <summary>
        /// Removing before adding keeps exactly m_nFreeSpaceCandles empty candles at the end,
        /// rather than stacking a new run on top of the old one.
        /// </summary>
        public void UpdateEmptyFreeSpaceCandles()
        {
            RemoveEmptyFreeSpaceCandles();
            AddEmptyFreeSpaceCandles();
        }
        public void RemoveEmptyFreeSpaceCandles()
        {
            // Only empty candles at the end are stripped; empty candles between real ones stay.
            while (m_arData.Count > 0 && ((CCandle)m_arData[m_arData.Count - 1]).fOpen == float.MinValue)
                m_arData.RemoveAt(m_arData.Count - 1);
        }

        /// <summary>
        /// Starts from the last candle's time, or from the local current time when the list is
        /// empty, and steps by nPeriodMinutes. For example, an H4 symbol whose last candle is at
        /// 08:00 gets empty candles at 12:00, 16:00, 20:00, 00:00 and 04:00 when five are
        /// configured. M steps by a fixed 30 days.
        /// </summary>
        public void AddEmptyFreeSpaceCandles()
        {
            int nPeriodMin = nPeriodMinutes;
            DateTime dt = DateTime.Now;
            if (m_arData.Count > 0)
                dt = ((CCandle)m_arData[m_arData.Count - 1]).dtDateTime;

            for (int i = 0; i < m_nFreeSpaceCandles; i++)
            {
                dt = dt.AddMinutes(nPeriodMin);
                CCandle oCandle = new CCandle();
                oCandle.dtDateTime = dt;
                AddCandle(oCandle, false);
            }
        }

        /// <summary>
        /// Binary search for the first candle whose time is at or after the given time. An empty
        /// list gives 0, and a time after every candle gives the last index. For candles at minutes
        /// 10, 20 and 30, a query of 25 tests index 1 and then index 2 and returns 2; a query of 35
        /// also returns 2.
        /// </summary>
        public int GetIndexByTime(DateTime oDateTime)
        {
            if (m_arData.Count == 0)
                return 0;

            int lo = -1, hi = m_arData.Count;
            int nIndex = 0;

            while ((lo + 1) < hi)
            {
                // Because hi - lo is at least 2 here, the rounded midpoint always falls strictly
                // between lo and hi, so every step narrows the range.
                nIndex = lo + (int)(((hi - lo) / 2.0) + 0.5);
                if (((CCandle)m_arData[nIndex]).dtDateTime >= oDateTime)
                    hi = nIndex;
                else
                    lo = nIndex;
            }

            nIndex = hi;

            if (nIndex != 0 && nIndex == m_arData.Count)
                nIndex--;

            return nIndex;
        }
        /// <summary>
        /// An index out of range returns the local current time instead of throwing.
        /// </summary>
        public DateTime GetTimeByIndex(int nIndex)
        {
            if (nIndex >= m_arData.Count || nIndex < 0)
                return DateTime.Now;

            return ((CCandle)m_arData[nIndex]).dtDateTime;
        }
        /// <summary>
        /// Gives one value per candle, empty ones included. A field value outside the five listed
        /// adds nothing, so the list can come out shorter than m_arData.
        /// </summary>
        public List<Single> GetListByField(SOURCE_FIELD nField)
        {
           List<Single> Lst = new List<float>();

           foreach (CCandle oCandle in m_arData)
           {
               switch (nField)
               {
                   case SOURCE_FIELD.CLOSE: Lst.Add(oCandle.fClose); break;
                   case SOURCE_FIELD.HIGH: Lst.Add(oCandle.fHigh); break;
                   case SOURCE_FIELD.OPEN: Lst.Add(oCandle.fOpen); break;
                   case SOURCE_FIELD.LOW: Lst.Add(oCandle.fLow); break;
                   case SOURCE_FIELD.VOLUME: Lst.Add(oCandle.nVolume); break;
               }              
           }

           return Lst;
        }
    }
}
