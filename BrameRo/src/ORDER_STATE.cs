namespace BrameRo
{
	/// <summary>
	/// State of a pending order as the server sends it.
	/// </summary>
	public enum ORDER_STATE : byte
	{
		ACTIVE = 0,
		DONE = 1,
		CANCELLED = 2,
		SUSPEND = 3
	}
}
