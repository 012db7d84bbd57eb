namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// The types a <see cref="TypedValue"/> or <see cref="Parameter"/> can hold; <see cref="ValueTypeInfo.For"/> describes each.
	/// Values from 65500 on are reserved (no info, not serializable); custom types registered at runtime start at 65536.
	/// </summary>
	public enum ValueTypes
	{
		/// <summary>
		/// Undefined is also default(ValueTypes), the value of any field never assigned.
		/// </summary>
		Undefined = 0,

		Boolean = 1,
		Integer = 2,
		Int32 = 3,
		Decimal = 4,

		Date = 5,
		DateTime = 6,
		Time = 7,
		TimeSpan = 8,

		String = 9,
		Password = 10,
		Email = 11,
		UserName = 12,
		RegEx = 13,
		Script = 14,
		IpV4Address = 15,
		FullyQualifiedDomain = 16,
		Json = 17,
		Culture = 18,
		Uri = 19,

		Color = 20,
		Enum = 21,

		Domain = 22,
		Task = 23,
		Prompt = 24,
		Guid = 25,
		UserReference = 26,
		GroupReference = 27,
		Scenario = 28,
		Incident = 29,
		DataCollector = 30,
		Report = 31,
		Console = 32,
		DeviceRegistration = 33,
		MonitorConsoleObject = 34,

		Binary = 35,
		BinaryAudio = 36,
		Image = 37,

		Char = 38,

		Parameter = 39,

		Xml = 40,
		MultiLingualText = 41,

		Dictionary = 42,
		Collection = 43,
		CustomizedReference = 44,

		Recurrence = 45,
		Location = 46,
		MediaFormat = 47,

		// reserved entries
		None = 65500,
		Any = 65501
	}
}
