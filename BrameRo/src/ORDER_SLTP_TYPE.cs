namespace BrameRo
{
	/// <summary>
	/// Kind of a pending order (stop or limit, buy or sell) as the server sends it.
	/// </summary>
	public enum ORDER_SLTP_TYPE : byte
	{
		SL_BUY = 0,
		SL_SELL = 1,
		TP_BUY = 2,
		TP_SELL = 3
	}
}
