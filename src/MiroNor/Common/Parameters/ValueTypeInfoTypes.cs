/*
 * Value type infos for string, time span, URI, untyped, nested parameter, XML, recurrence,
 * location and media format values. Each supplies the CLR storage type, a default and a TryParse
 * that reports success through its return value. The obsolete ToString overloads turn a stored
 * value back into text. Parameter and media format parsing go through the base class's
 * DispatchParse, which hands the text to an XML, JSON or raw handler. The infos whose values are
 * mutable objects, parameters and XML elements, also implement ICloneableValueType so that values
 * can be copied deeply.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using MiroNor.Common.Location;
using MiroNor.Common.Text;

namespace MiroNor.Common.Parameters
{
	// The value type infos ValueTypeInfo.cs lists but does not define (Guid, Int32 and Int64 have files of their own).

	internal class ValueTypeInfoString : ValueTypeInfoBase
	{
		/// <summary>
		/// Null when no pattern was given; then every non-null string is accepted.
		/// </summary>
		private readonly Regex _validator;

		public ValueTypeInfoString(ValueTypes type, string validationPattern) : base(type)
		{
			ValidationPattern = validationPattern ?? string.Empty;
			// A null pattern skips the regex, while an empty one builds a regex that matches
			// everything; either way ValidationPattern reads empty. An invalid pattern makes the
			// Regex constructor throw here, at construction.
			_validator = validationPattern == null ? null : new Regex(validationPattern, RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// The regular expression a valid value matches; empty if every string is valid.
		/// </summary>
		public string ValidationPattern { get; }

		public override Type StorageType => typeof(string);
		public override object Default => string.Empty;

		public override bool TryParse(string value, out object result)
		{
			// Null always fails. IsMatch finds a match anywhere in the string, so an unanchored
			// pattern need not cover the whole value.
			if (value == null || (_validator != null && !_validator.IsMatch(value)))
			{
				result = null;
				return false;
			}
			result = value;
			return true;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			return value?.ToString() ?? string.Empty;
		}
	}

	internal class ValueTypeInfoTimeSpan : ValueTypeInfoBase
	{
		public ValueTypeInfoTimeSpan(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(TimeSpan);
		public override object Default => TimeSpan.Zero;

		public override bool TryParse(string value, out object result)
		{
			result = null;
			// Blank input fails before either parser runs.
			if (string.IsNullOrWhiteSpace(value))
				return false;

			// The invariant constant format comes first, e.g. "01:30:00" gives 1 h 30 min.
			if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var parsed))
			{
				result = parsed;
				return true;
			}

			// ISO 8601 durations (PT1H30M) as written by the data contract serializers
			try
			{
				// Text that neither parser accepts throws FormatException here, which is reported
				// as false.
				result = XmlConvert.ToTimeSpan(value.Trim());
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			// Any value that is not a TimeSpan, null included, prints as "00:00:00". The "c"
			// format is one that the invariant TimeSpan.TryParse reads back.
			return ((value as TimeSpan?) ?? TimeSpan.Zero).ToString("c", CultureInfo.InvariantCulture);
		}
	}

	internal class ValueTypeInfoUri : ValueTypeInfoBase
	{
		public ValueTypeInfoUri(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(Uri);
		public override object Default => null;

		public override bool TryParse(string value, out object result)
		{
			// Relative URIs are accepted as well, so plain text such as "docs/a" yields a relative
			// Uri.
			if (!string.IsNullOrWhiteSpace(value) && Uri.TryCreate(value.Trim(), UriKind.RelativeOrAbsolute, out var uri))
			{
				result = uri;
				return true;
			}
			result = null;
			return false;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			// OriginalString keeps the text exactly as it was parsed, not the Uri's canonical
			// form.
			return (value as Uri)?.OriginalString ?? value?.ToString() ?? string.Empty;
		}
	}

	/// <summary>
	/// <see cref="ValueTypes.Undefined"/>: any value, kept as it is.
	/// </summary>
	internal class ValueTypeInfoObject : ValueTypeInfoBase
	{
		public ValueTypeInfoObject(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(object);
		public override object Default => null;

		public override bool TryParse(string value, out object result)
		{
			// Any string, null included, succeeds and is stored unchanged.
			result = value;
			return true;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			return value?.ToString() ?? string.Empty;
		}
	}

	internal class ValueTypeInfoParameter : ValueTypeInfoBase, ICloneableValueType
	{
		public ValueTypeInfoParameter(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(Parameter);
		public override object Default => null;

		public override bool TryParse(string value, out object result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace(value))
				return false;

			// DispatchParse picks a handler by the form of the text. Plain text that is neither
			// XML nor JSON cannot describe a parameter, so its handler throws.
			var parsed = DispatchParse(
				value,
				xml => Parameter.DeserializeFromString(xml, false),
				json => Parameter.DeserializeFromString(json),
				val => { throw new Exception("Cannot parse a raw value into Parameter type"); });
			result = parsed.IsSuccess ? parsed.Value : null;
			return parsed.IsSuccess;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			return (value as Parameter)?.SerializeToString() ?? string.Empty;
		}

		public object Clone(object source)
		{
			// Sources that are not a Parameter, null included, clone to null.
			return (source as Parameter)?.Clone();
		}
	}

	/// <summary>
	/// <see cref="ValueTypes.Xml"/> and <see cref="ValueTypes.MultiLingualText"/> (stored as its "mlText" element).
	/// </summary>
	internal class ValueTypeInfoXml : ValueTypeInfoBase, IEqualityComparer, ICloneableValueType
	{
		public ValueTypeInfoXml(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(XElement);
		/// <summary>
		/// A new element is built on each read, so changing one default does not affect another.
		/// </summary>
		public override object Default => new XElement(Type == ValueTypes.MultiLingualText ? "mlText" : "root");

		public override bool TryParse(string value, out object result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace(value))
				return false;

			// Multilingual text is read by MultiLingualText.TryParse rather than parsed as XML.
			// The result is stored as its mlText element, the same shape that the JSON converter
			// produces.
			if (Type == ValueTypes.MultiLingualText)
			{
				// plain text is taken as the default translation
				if (!MultiLingualText.TryParse(value, out var text))
					return false;
				result = text.ToXml("mlText");
				return true;
			}

			try
			{
				// XElement.Parse needs a single root element; malformed text throws XmlException,
				// which becomes false.
				result = XElement.Parse(value);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			// Values that are not elements print as the empty default, e.g. "<root />", or
			// "<mlText />" for multilingual text.
			return ((value as XElement) ?? (XElement) Default).ToString(SaveOptions.DisableFormatting);
		}

		bool IEqualityComparer.Equals(object x, object y)
		{
			// Elements compare by structure and content rather than by reference. Anything that is
			// not an XElement is never equal, not even null to null.
			return x is XElement xElement && y is XElement yElement && XNode.DeepEquals(xElement, yElement);
		}

		int IEqualityComparer.GetHashCode(object obj)
		{
			return obj.GetHashCode();
		}

		public object Clone(object source)
		{
			// The XElement copy constructor copies the whole subtree, so changing the clone leaves
			// the source intact.
			return source is XElement element ? new XElement(element) : null;
		}
	}

	internal class ValueTypeInfoRecurrence : ValueTypeInfoBase
	{
		public ValueTypeInfoRecurrence(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(RecurrenceInfo);
		public override object Default => null;

		public override bool TryParse(string value, out object result)
		{
			// Unlike most infos here, this one does not reject blank input itself;
			// RecurrenceInfo.TryParse gets the text as it is.
			var success = RecurrenceInfo.TryParse(value, out var recurrence);
			result = recurrence;
			return success;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			return value?.ToString() ?? string.Empty;
		}
	}

	internal class ValueTypeInfoLocation : ValueTypeInfoBase
	{
		public ValueTypeInfoLocation(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(LocationInfo);
		/// <summary>
		/// A GeoLocation built from (0, 0), created anew on each read.
		/// </summary>
		public override object Default => (LocationInfo) new GeoLocation(0, 0);

		public override bool TryParse(string value, out object result)
		{
			var success = LocationInfo.TryParse(value, out var location);
			result = location;
			return success;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			// Null prints the default location.
			return (value ?? Default).ToString();
		}
	}

	internal class ValueTypeInfoMediaFormat : ValueTypeInfoBase
	{
		// MediaFormat has only a private parameterless constructor and private setters
		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
		};

		public ValueTypeInfoMediaFormat(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(MediaFormat);
		public override object Default => null;

		public override bool TryParse(string value, out object result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace(value))
				return false;

			// XML goes through the base class's ParseAsXml, and JSON goes through Json.NET with
			// the settings above.
			var parsed = DispatchParse(
				value,
				ParseAsXml<MediaFormat>,
				json => JsonConvert.DeserializeObject<MediaFormat>(json, JsonSettings),
				val => { throw new Exception("Cannot parse a raw value into MediaFormat type"); });
			result = parsed.IsSuccess ? parsed.Value : null;
			return parsed.IsSuccess;
		}

		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			// Written as JSON with default settings, the form the JSON branch of TryParse reads.
			return value == null ? string.Empty : JsonConvert.SerializeObject(value);
		}
	}
}
