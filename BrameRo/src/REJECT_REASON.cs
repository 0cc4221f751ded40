namespace BrameRo
{
	/// <summary>
	/// Why the dealer refused a deal or an order; the value indexes CLocalization.arsRejectReasons.
	/// </summary>
	public enum REJECT_REASON : byte
	{
		rrAfterDeal = 6,
		rrCompetRestr = 19
	}
}
