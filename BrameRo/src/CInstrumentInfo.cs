/*
 * Holds one trading instrument's parameters: a name, an unsigned 16-bit spread and pip price, and
 * signed 16-bit long and short swaps. They sit behind plain get/set properties with no checks and
 * no derived values.
 */
using System;

namespace BrameRo
{
    public class CInstrumentInfo
    {
        private string m_sName;
        private UInt16 m_nSpread;
        /// <summary>
        /// The swaps are signed, unlike the spread and the pip price, so they can hold negative
        /// values.
        /// </summary>
        private Int16 m_nLongSwap;
        private Int16 m_nShortSwap;
        private UInt16 m_nPipsPrice;

        /// <summary>
        /// Leaves the name null and every numeric value zero until the properties are set.
        /// </summary>
        public CInstrumentInfo()
        {
        }
        public CInstrumentInfo(string sName, UInt16 nSpread, Int16 nLong, Int16 nShort, UInt16 nPipsPrice)
        {
            m_sName = sName;
            m_nSpread = nSpread;
            m_nLongSwap = nLong;
            m_nShortSwap = nShort;
            m_nPipsPrice = nPipsPrice;
        }

        public string sName
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public UInt16 nSpread
        {
            get { return m_nSpread; }
            set { m_nSpread = value; }
        }

        public Int16 nLongSwap
        {
            get { return m_nLongSwap; }
            set { m_nLongSwap = value; }
        }

        public Int16 nShortSwap
        {
            get { return m_nShortSwap; }
            set { m_nShortSwap = value; }
        }

        public UInt16 nPipsPrice
        {
            get { return m_nPipsPrice; }
            set { m_nPipsPrice = value; }
        }
    }
}
