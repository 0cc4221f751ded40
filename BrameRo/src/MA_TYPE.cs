namespace BrameRo
{
	/// <summary>
	/// Moving average method; the values are the indexes of the indicators' MA combos.
	/// </summary>
	public enum MA_TYPE
	{
		SIMPLE = 0,
		WEIGHTED = 1,
		EXPONENTIAL = 2,
		SMA = SIMPLE
	}
}
