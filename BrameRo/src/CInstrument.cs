namespace BrameRo
{
	/// <summary>
	/// A dealing instrument as the ntInstr packet gives it, with the last dealer prices asked for.
	/// </summary>
	public class CInstrument
	{
		public string sName = "";
		// инструмент для пересчета прибыли в валюту депо, пусто если не нужен
		public string sXQuote = "";
		public int nDivisor = 1;
		public int nReverse;
		public int nPrecisionDigits;
		public int nID;
		public float fAsk;
		public float fBid;
		// время действия цены дилера в секундах
		public int nValidTime;

		public override string ToString()
		{
			return sName;
		}
	}
}
