namespace BrameRo
{
	/// <summary>
	/// How an indicator line is drawn.
	/// </summary>
	public enum LINE_TYPE
	{
		LINE,
		HISTOGRAM
	}
}
