using System;

namespace BrameRo
{
	// -----------------------------------------
	/// <summary>
	/// Класс позиции по инструменту
	/// </summary>
	public class CPosition
	{
		// переменные		
		private int						m_nInstrumentID; // Идентификатор инструмента
		private float					m_fLot;		// Размер лота
		private float					m_fRate;	// Курс по которому открыта позиция
		private float					m_fFullProfit; // Полная прибыль в валюте депо
		// -----------------------------------------
		/// <summary>
		/// Конструктор
		/// </summary>
		public CPosition()
		{
			m_nInstrumentID	= -1;
			m_fLot			= 0;
			m_fRate			= 0;
		}
		// -----------------------------------------
        /// <summary>
        /// Идентификатор инструмента
        /// </summary>
		public int nInstrumentID
		{
			set
			{
				m_nInstrumentID = value;
			}
			get
			{
				return m_nInstrumentID;
			}
		}
		// -----------------------------------------
		/// <summary>
		/// Размер позиции
		/// </summary>
		public float fLot
		{
			set
			{
				m_fLot = value;
			}
			get
			{
				return m_fLot;
			}
		}
		// -----------------------------------------
		/// <summary>
		/// Курс позиции в точках
		/// </summary>
		public float fRate
		{
			set
			{
				m_fRate = value;
			}
			get
			{
				return m_fRate;
			}
		}


        /// <summary>
        /// Курс позиции, скорректированный на точность
        /// </summary>
        public float fCorrectRate
        {
            get
            {
                if (oInstrument != null)
                    return m_fRate / (int)Math.Pow(10, oInstrument.nPrecisionDigits);

                return 0;
            }
        }
		// -----------------------------------------
		/// <summary>
		/// Информация о инструменте
		/// </summary>
		public CInstrument oInstrument
		{
			get
			{
				return Program.m_oDataServer.GetInstrument(nInstrumentID);
			}
		}
		// -----------------------------------------
		/// <summary>
		/// Символ запроса котировок для текущей позиции
		/// </summary>
		public char cInstrumentRequestLetter
		{
			get
			{
				// Negative lots are short positions and use quote side 'A'; zero and positive lots
				// use 'B'.
				if (m_fLot < 0)
					return 'A';
				else
					return 'B';
			}
		}
		// -----------------------------------------
		/// <summary>
		/// Полная прибыль в валюте депо
		/// </summary>
		public float fFullProfit
		{
			get
			{
				return m_fFullProfit;
			}
			set
			{
				m_fFullProfit = value;
			}
		}
		// -----------------------------------------
		/// <summary>
		/// Расчитывает прибыль в пунктах
		/// </summary>
		public int GetPipsProfit()
		{
			if (oInstrument == null)
				return 0;

			CQuotesInstrument oCurrentQuote = Program.GetInstrument(oInstrument.sName, cInstrumentRequestLetter);
			if (oCurrentQuote == null || !oCurrentQuote.bValidValue)
				return 0;

			int nPrecision = (int)Math.Pow(10, oInstrument.nPrecisionDigits);
			int nProfitPips = 0;
			if (m_fLot > 0)
			{
				// Long positions earn when the quote rises, shorts when it falls; the price gap
				// times 10^digits gives points, e.g. 1.2350 - 1.2345 with 4 digits is 5.
				nProfitPips = Convert.ToInt32((oCurrentQuote.fValue - fCorrectRate) * nPrecision);
			}
			else
			{
				nProfitPips = Convert.ToInt32((fCorrectRate - oCurrentQuote.fValue) * nPrecision);
			}
			return nProfitPips;
		}
		// -----------------------------------------
		/// <summary>
		/// Расчитывает прибыль в валюте депо
		/// </summary>
		public float GetProfit()
		{
			if (oInstrument == null)
				return 0;

			CQuotesInstrument oCurrentQuote = Program.GetInstrument(oInstrument.sName, cInstrumentRequestLetter);
			if (oCurrentQuote == null || !oCurrentQuote.bValidValue)
				return 0;

			float fProfit = 0;
			float fXValue = 0;

			// An empty cross-quote name means the deposit conversion comes from this instrument's
			// own quote, or 1 when nReverse is 1.
			if (oInstrument.sXQuote.Trim() == "")
			{ // В текущем инструменте валюта p.a.
				if (oInstrument.nReverse == 1)
				{
					fXValue = 1;
				}
				else
				{
					fXValue = oCurrentQuote.fValue;
				}
			}
			else
			{
				CInstrument oXQuote = Program.m_oDataServer.GetInstrument(oInstrument.sXQuote);
				float fValue = Program.m_oQuotesServer.GetInstrumentData(oInstrument.sXQuote, cInstrumentRequestLetter);
				if (oXQuote.nReverse == 1)
				{
					// A reversed cross quote is inverted to a conversion rate, e.g. 0.8 becomes
					// 1.25.
					fXValue = 1 / fValue;
				}
				else
				{
					fXValue = fValue;
				}
			}

			// A zero or negative conversion rate returns 0 rather than divide by it.
			if (fXValue > 0)
			{
				// The price move is scaled by a fixed 1000000 and lot size, then divided by the
				// conversion rate; for a short position the lot is negative, which flips the sign.
				fProfit = ((oCurrentQuote.fValue - fCorrectRate) * 1000000) * m_fLot / fXValue;
			}
			return fProfit;
		}


	}
	// -----------------------------------------
} //namespace
