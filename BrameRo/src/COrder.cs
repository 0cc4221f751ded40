/*
 * Holds one pending order as plain get/set properties over private fields. On top of these sit
 * read-only views that look up the instrument through Program.m_oDataServer, scale the stored
 * price, and turn the SL/TP type and the state into display text.
 */
using System;

namespace BrameRo
{
	public class COrder
	{
		private int m_nID;
		private int m_nInstrumentID;
		private float m_fPrice;
		private float m_fLot;
		private ORDER_SLTP_TYPE m_nSLTPType;
		private ORDER_STATE m_nState;
		private int m_nLinkedOrder1ID;
		private int m_nLinkedOrder2ID;
		private DateTime m_dtDateTime;
		private int m_nTypeID;

		public COrder ()
		{
		}

		// атрибуты

		// ID
		public int nID
		{
			get { return m_nID; }
			set { m_nID = value; }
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
			// Uses the same backing ID as nInstrumentID.
			get { return Program.m_oDataServer.GetInstrument(m_nInstrumentID); }
		}

		// цена
		public float fPrice
		{
			get { return m_fPrice; }
			set { m_fPrice = value; }
		}

		/// <summary>
		/// Divides the stored price by 10 to the power of the instrument's precision: a price of
		/// 12345 with 4 digits gives 12345 / 10000 = 1.2345. Returns 0 when no instrument is found
		/// for the ID.
		/// </summary>
		public float fCorrectPrice
		{
			get
			{
				// Each read of oInstrument is a fresh GetInstrument lookup.
				if (oInstrument != null)
					return m_fPrice / (int) Math.Pow(10, oInstrument.nPrecisionDigits);

				return 0;
			}
		}

		// лот
		public float fLot
		{
			get { return m_fLot; }
			set { m_fLot = value; }
		}

		// тип отложенного ордера
		public ORDER_SLTP_TYPE nSLTPType
		{
			get { return m_nSLTPType; }
			set { m_nSLTPType = value; }
		}

		// статус отложки
		public ORDER_STATE nState
		{
			get { return m_nState; }
			set { m_nState = value; }
		}

		// первая привязанная к отложке позиция
		public int nLinkedOrder1ID
		{
			get { return m_nLinkedOrder1ID; }
			set { m_nLinkedOrder1ID = value; }
		}

		// вторая привязанная к отложке позиция
		public int nLinkedOrder2ID
		{
			get { return m_nLinkedOrder2ID; }
			set { m_nLinkedOrder2ID = value; }
		}

		// дата и время установки отложенного ордера сервером
		public DateTime dtDateTime
		{
			get { return m_dtDateTime; }
			set { m_dtDateTime = value; }
		}

		// тип отложки
		public string sType
		{
			get
			{
				// Buy and sell share a label: both SL kinds read "Stop", both TP kinds read
				// "Limit", and anything else gives the empty string.
				switch (m_nSLTPType)
				{
					case ORDER_SLTP_TYPE.SL_BUY:
					case ORDER_SLTP_TYPE.SL_SELL :
						return "Stop";
					case ORDER_SLTP_TYPE.TP_BUY :
					case ORDER_SLTP_TYPE.TP_SELL :
						return "Limit";
					default :
						return "";
				}		
			}
		}

		// статус отложки в виде строки
		public string sStatus
		{
			get
			{
				// The text comes from the current Program.m_oLocalization, so it follows a
				// language change; unknown states give the empty string.
				switch (m_nState)
				{
					case ORDER_STATE.ACTIVE : return Program.m_oLocalization.sActive;
					case ORDER_STATE.DONE : return Program.m_oLocalization.sDone;
					case ORDER_STATE.CANCELLED : return Program.m_oLocalization.sCancelled;
					case ORDER_STATE.SUSPEND : return Program.m_oLocalization.sSuspend;
					default : return "";
				}
			}
		}

		// id позиции
		public int nTypeID
		{
			get { return m_nTypeID; }
			set { m_nTypeID = value; }
		}
	}
}
