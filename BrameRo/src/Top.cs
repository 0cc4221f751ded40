namespace BrameRo
{
	/// <summary>
	/// The kind of the extremum the zig-zag looks for next.
	/// </summary>
	public enum Top
	{
		None,
		Up,
		Down
	}
}
