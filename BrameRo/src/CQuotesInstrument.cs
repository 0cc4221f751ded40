/*
 * Holds the live quote state of one trading instrument: its identity and display settings, the
 * current price with the two prices before it, the running high and low with their times, two tick
 * lists and the CSymbol objects kept per period. Assigning fValue does most of the work: it shifts
 * the earlier values down one slot, then widens the high or low and stamps it with the time
 * already held in dtValueTime. A caller feeding a new tick therefore sets dtValueTime before
 * fValue. GetSymbol finds the CSymbol for a period or creates one, passing this instrument to it
 * as owner.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Sockets;


namespace BrameRo
{
    public class CQuotesInstrument
    {
        //--
        //конструктор
        public CQuotesInstrument()
        {
            // No value has arrived yet, so both validity flags start false and the prices hold -1,
            // which only marks "nothing recorded"; check bValidValue and bValidLastValue before
            // using them.
            m_bIsSubscribed = false;
            m_fValue = -1f;
            m_bValidValue = false;
            m_fLastValue = -1f;
            m_fLastValue2 = -1f;
            m_bValidLastValue = false;
            m_arSymbols = new List<CSymbol>();
            mTickHistory = new List<CTickHistory>();
            mTickListForRT = new List<CTickHistory>();
        }

        //имя инструмента
        private string m_sName;
        public string sName
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }
        //поля выборки из кватериды 
        private char m_cField;
        /// <summary>
        /// Maps the stored code to a name, e.g. 'B' gives "Bid"; any code other than A, B, L or P
        /// returns null, including the default char of an unset field.
        /// </summary>
        public string sField
        {
            get
            {
                switch (m_cField)
                {
                    case 'A':
                        return "Ask";
                    case 'B':
                        return "Bid";
                    case 'L':
                        return "Last";
                    case 'P':
                        return "Proc";
                }
                return null;
            }
        }
        //тип источника инструмента
        private INSTRUMENT_INFO_SOURCE m_nInfoSource;
        public INSTRUMENT_INFO_SOURCE nInfoSource
        {
            get
            {
                return m_nInfoSource;
            }
            set
            {
                m_nInfoSource = value;
            }
        }
        //поля выборки из кватериды
        public char cField
        {
            get
            {
                return m_cField;
            }
            set
            {
                m_cField = value;
            }
        }
        //тип совпадающий с типом в папке символов
        private string m_sType;
        public string sType
        {
            get
            {
                return m_sType;
            }
            set
            {
                m_sType = value;
            }
        }
        //описание инструмента
        private string m_sDescription;
        public string sDescription
        {
            get
            {
                return m_sDescription;
            }
            set
            {
                m_sDescription = value;
            }
        }
        //количество знаков после запятой
        private int m_nPrecisionDigits = 4;
        public int nPrecisionDigits
        {
            get
            {
                return m_nPrecisionDigits;
            }
            set
            {
                m_nPrecisionDigits = value;
            }
        }
        //подписан ли терминал на получение ежесекундной информации
        private bool m_bIsSubscribed;
        public bool bIsSubscribed
        {
            get
            {
                return m_bIsSubscribed;
            }
            set
            {
                m_bIsSubscribed = value;
            }
        }
        //значение Bid или Ask
        private float m_fValue;
        public float fValue
        {
            get
            {
                return m_fValue;
            }
            set
            {
                // On the first assignment the value is only marked valid; each later assignment
                // moves fLastValue into fLastValue2 and the old fValue into fLastValue. Example:
                // assigning 1.10, 1.20, 1.30 leaves fValue 1.30, fLastValue 1.20 and fLastValue2
                // 1.10, while right after the second assignment bValidLastValue is already true
                // and fLastValue2 still holds -1.
                if (m_bValidValue)
                {
                    m_fLastValue2 = m_fLastValue;
                    m_fLastValue = m_fValue;
                    m_bValidLastValue = true;
                }
                else
                {
                    m_bValidValue = true;
                }
                m_fValue = value;
                // The new value is compared with whatever fHigh and fLow currently hold, including
                // values assigned directly through those setters, and the extreme's time is taken
                // from dtValueTime as it stands at that moment.
                if (m_fValue > m_fHigh)
                {
                    m_fHigh = m_fValue;
                    m_dtHighValueTime = m_dtValueTime;
                }
                if (m_fValue < m_fLow)
                {
                    m_fLow = m_fValue;
                    m_dtLowValueTime = m_dtValueTime;
                }
            }
        }

        //тиковый объем
        private float m_fTickVolume;
        public float fTickVolume
        {
            get
            {
                return m_fTickVolume;
            }
            set
            {
                m_fTickVolume = value;
            }
        }

        //время actual 
        private DateTime m_dtValueTime;
        public DateTime dtValueTime
        {
            get
            {
                return m_dtValueTime;
            }
            set
            {
                m_dtValueTime = value;
            }
        }

        /// <summary>
        /// Has no setter; it turns true on the first fValue assignment and nothing in this class
        /// turns it back to false.
        /// </summary>
        private bool m_bValidValue;
        public bool bValidValue
        {
            get
            {
                return m_bValidValue;
            }
        }

        //за предыдущие две секунды
        private float m_fLastValue;
        public float fLastValue
        {
            get
            {
                return m_fLastValue;
            }
        }

        private float m_fLastValue2;
        public float fLastValue2
        {
            get
            {
                return m_fLastValue2;
            }
        }

        /// <summary>
        /// True from the second fValue assignment on; it covers fLastValue only, since fLastValue2
        /// needs a third assignment before it stops being -1.
        /// </summary>
        private bool m_bValidLastValue;
        public bool bValidLastValue
        {
            get
            {
                return m_bValidLastValue;
            }
        }

        //история тиков
        public List<CTickHistory> mTickHistory;
        /// <summary>
        /// Both lists are public and start empty; this class neither fills nor reads them, so their
        /// contents depend entirely on the code that uses the instrument.
        /// </summary>
        public List<CTickHistory> mTickListForRT;

        //символы по периодам
        public List<CSymbol> m_arSymbols;

        //--
        //возвращает символ для периода, создавая его при отсутствии
        public CSymbol GetSymbol(string sPeriod)
        {
            // Linear search comparing the period string exactly; the first match wins. If none is
            // found, a new CSymbol is built with this instrument and appended, so later calls with
            // the same period return that same object.
            CSymbol oSymbol = null;
            foreach (CSymbol oItem in m_arSymbols)
            {
                if (oItem.sPeriod == sPeriod)
                {
                    oSymbol = oItem;
                    break;
                }
            }
            if (oSymbol == null)
            {
                oSymbol = new CSymbol(this, sPeriod);
                m_arSymbols.Add(oSymbol);
            }
            return oSymbol;
        }

        //--
        //добавляет символ для периода
        public void AddSymbol(string sPeriod)
        {
            // Appends without checking for an existing period, so a repeated period makes a
            // duplicate that GetSymbol never returns, because GetSymbol stops at the first match.
            m_arSymbols.Add(new CSymbol(this, sPeriod));
        }

        //цена открытия
        private float m_fOpen;
        public float fOpen
        {
            get
            {
                return m_fOpen;
            }
            set
            {
                m_fOpen = value;
            }
        }

        //максимум
        private float m_fHigh;
        public float fHigh
        {
            get
            {
                return m_fHigh;
            }
            set
            {
                m_fHigh = value;
            }
        }

        //минимум
        private float m_fLow;
        public float fLow
        {
            get
            {
                return m_fLow;
            }
            set
            {
                m_fLow = value;
            }
        }

        //время максимума
        private DateTime m_dtHighValueTime;
        public DateTime dtHighValueTime
        {
            get
            {
                return m_dtHighValueTime;
            }
            set
            {
                m_dtHighValueTime = value;
            }
        }

        //время минимума
        private DateTime m_dtLowValueTime;
        public DateTime dtLowValueTime
        {
            get
            {
                return m_dtLowValueTime;
            }
            set
            {
                m_dtLowValueTime = value;
            }
        }
    }
}
