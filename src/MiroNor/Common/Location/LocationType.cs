namespace MiroNor.Common.Location
{
	/// <summary>
	/// Kind of a location; its number is the first part of the serialised <see cref="LocationInfo"/>.
	/// </summary>
	public enum LocationType
	{
		/// <summary>
		/// These numbers appear in serialised text, so existing values must keep them.
		/// </summary>
		Unknown = 0,
		Geo = 1,
		WiFi = 2,
		Tag = 3,
		Beacon = 4
	}
}
