/*
 * A single name/value pair inside a location item, flagged as either an unnamed positional value
 * or an optional named one. Create normalizes the name and strips string values to a fixed
 * character set. Parse splits raw name=value text and hands the parts to a caller-supplied
 * factory, and ToString writes the form that Parse reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiroNor.Common.Location
{
	public class LocationField : IEquatable<LocationField>
	{
		private LocationField(string name, object value, FieldType type)
		{
			Name = name;
			Value = value;
			Type = type;
		}

		public string Name { get; }
		public object Value { get; }
		public FieldType Type { get; }

		public T Get<T>()
		{
			// This is a plain cast: the stored value must already be of type T, and no conversion
			// is done.
			return (T)Value;
		}

		public bool Equals(LocationField other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return string.Equals(Name, other.Name) && Equals(Value, other.Value) && Type == other.Type;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is LocationField locationField && Equals(locationField);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (Name != null ? Name.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Value != null ? Value.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int)Type;
				return hashCode;
			}
		}

		public override string ToString()
		{
			// Invariant culture writes decimals with a dot, matching the invariant parsing used by
			// the location types.
			return (Type == FieldType.None || string.IsNullOrWhiteSpace(Name)
				? string.Format(CultureInfo.InvariantCulture, "{0}", Value)
				: string.Format(CultureInfo.InvariantCulture, "{0}={1}", Name, Value));
		}

		public static LocationField Create<T>(string name, T value)
		{
			// A blank name makes the field positional and stores an empty name.
			FieldType type = string.IsNullOrWhiteSpace(name) ? FieldType.None : FieldType.Optional;

			if (value is string stringVal)
			{
				// Removes every character other than letters, digits and the allowed set, so
				// separators such as ';', '=', '[', ']' and '|' cannot enter the serialized data.
				// For example, a;b=c becomes abc.
				value = (T) Convert.ChangeType(RemoveNotAllowedChars(stringVal), typeof(T));
			}

			return new LocationField(type == FieldType.Optional ? name : string.Empty, value, type);
		}
        
		public static LocationField Create<T>(T value)
		{
			return Create(string.Empty, value);
		}

		private static readonly HashSet<char> AdditionalAllowedChars = new HashSet<char> { '$', '_', '-', '!', '@', '#', ':', '.', ',', ' '};

		internal static LocationField Parse(string field, int index, Func<string, string, int, LocationField> fieldFactory)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			if (!field.Contains("="))
			{
				return fieldFactory(string.Empty, field, index);
			}

			// Empty pieces are dropped, so alt= gives name alt with an empty value. For a=b=c,
			// only a and b are kept.
			string[] v = field.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);
			return fieldFactory(v[0], v.Length > 1 ? v[1] : string.Empty, index);
		}

		private static string RemoveNotAllowedChars(string stringValue)
		{
			var result = new StringBuilder();

			foreach (char ch in stringValue)
			{
				if (char.IsLetterOrDigit(ch) || AdditionalAllowedChars.Contains(ch))
				{
					result.Append(ch);
				}
			}

			return result.ToString();
		}
	}
}
