/*
 * Holds one reported position: its instrument, lot size and rate.
 */
namespace BrameRo
{
    public class CReportPosition
    {
        public CInstrument m_oInstrument;
        public float m_fLot;
        public float m_fRate;
        
        public CReportPosition()
        { }
    }
}
