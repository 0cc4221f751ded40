namespace BrameRo
{
	/// <summary>
	/// The user of the program and the account logged in with.
	/// </summary>
	public class CClient
	{
		public CAccount oAccount;
	}
}
