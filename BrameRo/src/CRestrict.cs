/*
 * Holds a buy or sell restriction for one instrument, with its lot and deposit, as settable
 * properties; oInstrument resolves the stored ID through Program.m_oDataServer on every read.
 */
namespace BrameRo
{
	public class CRestrict
	{
		private RESTRICT_TYPE m_nType;
		private int m_nInstrumentID;
		private float m_fLot;
		private float m_fDeposit;

		public CRestrict ()
		{
		}

		// атрибуты

		// тип ограничения (BUY или SELL)
		public RESTRICT_TYPE nType
		{
			get { return m_nType; }
			set { m_nType = value; }
		}

		// ID инструмента
		public int nInstrumentID
		{
			get { return m_nInstrumentID; }
			set { m_nInstrumentID = value; }
		}

		// инструмент
		public CInstrument oInstrument
		{
			get { return Program.m_oDataServer.GetInstrument(m_nInstrumentID); }
		}

		// лот
		public float fLot
		{
			get { return m_fLot; }
			set { m_fLot = value; }
		}

		// залог
		public float fDeposit
		{
			get { return m_fDeposit; }
			set { m_fDeposit = value; }
		}
	}
}
