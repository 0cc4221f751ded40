using System;
using System.Xml.Serialization;

namespace BrameRo.LineStudies
{
    /// <summary>
    /// Каждый элемент класса - точка, через которую проходит кривая олицетворяющая собой линию с графика
    /// </summary>
    public class CControlPoint
    {
        /// <summary>
        /// Not serialized; rebuilt lazily from DateTime, which is the stored form.
        /// </summary>
        [XmlIgnore]
        public int m_nIndex
        {
            get {
                // -1 means not computed yet; points with no value never look up an index.
                if (m_nCountedIndex == -1 && m_fValue != float.MinValue)
                {
                    m_nCountedIndex = Program.m_oMainForm.m_oGraphic.m_oSymbol.GetIndexByTime(DateTime);

                }
                return m_nCountedIndex; 
            }
            set 
            {
                DateTime = Program.m_oMainForm.m_oGraphic.m_oSymbol.GetTimeByIndex(value);
                m_nCountedIndex = value;
            }
        }
        public float m_fValue = float.MinValue;
        [XmlIgnore]
        private int m_nCountedIndex = -1;//внутренняя кэшированная переменная, int , а не ushort также для совместимости с другими версиями
        public DateTime nDateTime = new DateTime();
        [XmlIgnore]
        public DateTime DateTime
        {
            get { return nDateTime; }
            // Setting the time also refreshes the cached index, so both stay in step.
            set { nDateTime = value;
            m_nCountedIndex = Program.m_oMainForm.m_oGraphic.m_oSymbol.GetIndexByTime(value);
            }
        }
        /// <summary>
        /// Setting m_nIndex also sets DateTime from the symbol's bar times.
        /// </summary>
        public CControlPoint(float fValue, int nIndex){
            m_fValue = fValue;
            m_nIndex = nIndex;
        }
        public CControlPoint()
        {
        }
    }
}
