namespace BrameRo
{
	/// <summary>
	/// Kind of account restriction; the values are the server's codes and index CLocalization.arsRestrictsType.
	/// </summary>
	public enum RESTRICT_TYPE
	{
		rstrMaxLotOper = 2,
		rstrMaxLotPos = 4,
		rstrMaxLotAll = 5,
		rstrMinLot = 7,
		rstrMaxLosPos = 9,
		rstrMaxLosAll = 10,
		rstrMaxProfPos = 11,
		rstrMaxProfAll = 12,
		rstrIstrProhibit = 14
	}
}
