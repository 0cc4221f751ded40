namespace BrameRo
{
	/// <summary>
	/// How the chart draws candles; the values are the indexes of the chart type combo.
	/// </summary>
	public enum SHOW_TYPE
	{
		CANDLE = 0,
		BAR = 1,
		LINE = 2,
		SHOW_ASK = CANDLE
	}
}
