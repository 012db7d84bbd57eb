using System;

namespace MiroNor.Common.Parameters
{
	/// <summary>
	/// Describes a <see cref="ValueTypes"/> entry: the CLR type its values are stored as, its default and how to parse it.
	/// </summary>
	public interface IValueTypeInfo
	{
		ValueTypes Type { get; }

		Type StorageType { get; }

		object Default { get; }

		object Parse(string value);

		T Parse<T>(string value);

		bool TryParse(string value, out object result);

		bool TryParse<T>(string value, out T result);

		string ToString(object value);

		bool IsValid(string value);
	}

	/// <summary>
	/// Implemented by value type infos whose stored values are mutable and must be copied deeply.
	/// </summary>
	public interface ICloneableValueType
	{
		/// <summary>
		/// The copy must share no mutable state with source, so edits to one never reach the other.
		/// </summary>
		object Clone(object source);
	}
}
