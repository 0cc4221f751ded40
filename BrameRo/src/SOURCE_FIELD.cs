namespace BrameRo
{
	/// <summary>
	/// Field of a candle; the first four values are the indexes of the indicators' field combos.
	/// </summary>
	public enum SOURCE_FIELD
	{
		OPEN = 0,
		HIGH = 1,
		LOW = 2,
		CLOSE = 3,
		VOLUME = 4
	}
}
