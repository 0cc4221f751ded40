using System.Collections.Generic;

namespace BrameRo
{
	/// <summary>
	/// The account logged in: its credentials, and the deposit, positions, orders and
	/// restrictions that the servers send for it.
	/// </summary>
	public class CAccount
	{
		public string sLogin = "";
		public string sPassword = "";
		public ACCOUNT_TYPE nType;
		// язык интерфейса (Config.LanguageID)
		public int language;
		public int nLoginID;
		public bool IsLogined;
		public float fDeposit;
		public string sGroupName = "";

		public List<CPosition> m_arPositions = new List<CPosition>();
		public List<COrder> m_arOrders = new List<COrder>();
		public List<CRestrict> m_arRestricts = new List<CRestrict>();

		public void AddPosition(CPosition oPosition)
		{
			m_arPositions.Add(oPosition);
		}

		// позиция по инструменту, null если ее нет
		public CPosition GetPosition(CInstrument oInstrument)
		{
			foreach (CPosition oPosition in m_arPositions)
			{
				if (oPosition.nInstrumentID == oInstrument.nID)
					return oPosition;
			}
			return null;
		}

		public void DeletePosition(CPosition oPosition)
		{
			m_arPositions.Remove(oPosition);
		}

		// ордер по ID, null если его нет
		public COrder GetOrder(int nOrderID)
		{
			foreach (COrder oOrder in m_arOrders)
			{
				if (oOrder.nID == nOrderID)
					return oOrder;
			}
			return null;
		}

		public void DeleteOrder(COrder oOrder)
		{
			m_arOrders.Remove(oOrder);
		}

		/// <summary>
		/// Orders by ID, so the orders of an OCO or If-Done group stand next to each other.
		/// </summary>
		public void SortOrderList()
		{
			m_arOrders.Sort(delegate(COrder oOrder1, COrder oOrder2) { return oOrder1.nID.CompareTo(oOrder2.nID); });
		}

		/// <summary>
		/// Subscribes the Ask and Bid of every position's instrument and of its cross rate, which
		/// the profit is converted with.
		/// </summary>
		public void SubscribePositionsInstruments()
		{
			foreach (CPosition oPosition in m_arPositions.ToArray())
			{
				CInstrument oInstrument = oPosition.oInstrument;
				if (oInstrument == null)
					continue;
				foreach (string sName in new string[] { oInstrument.sName, oInstrument.sXQuote.Trim() })
				{
					if (sName == "")
						continue;
					Program.m_oQuotesServer.SubscribeInstrument(sName, 'A');
					Program.m_oQuotesServer.SubscribeInstrument(sName, 'B');
				}
			}
		}
	}
}
