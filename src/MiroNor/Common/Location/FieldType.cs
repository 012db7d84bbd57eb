namespace MiroNor.Common.Location
{
	/// <summary>
	/// Kind of a <see cref="LocationField"/>: a positional value without name, or a named value left out when it has none.
	/// </summary>
	public enum FieldType
	{
		/// <summary>
		/// Zero is the default, so an unset kind counts as positional.
		/// </summary>
		None = 0,
		Optional = 1
	}
}
