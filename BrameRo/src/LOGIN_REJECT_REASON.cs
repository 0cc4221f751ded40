namespace BrameRo
{
	/// <summary>
	/// Why the server refused a login; the value indexes CLocalization.arsLoginRejectReasons.
	/// </summary>
	public enum LOGIN_REJECT_REASON : byte
	{
	}
}
