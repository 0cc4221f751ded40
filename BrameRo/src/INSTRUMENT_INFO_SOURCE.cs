namespace BrameRo
{
	/// <summary>
	/// Where the precision of a quotes instrument came from; NONE means not known yet.
	/// </summary>
	public enum INSTRUMENT_INFO_SOURCE
	{
		NONE = 0,
		DATAFILE,
		SERVER
	}
}
