/*
 * Maps each ValueTypes entry to an IValueTypeInfo that supplies its CLR storage type, its default
 * value and parsing from strings. Built-in entries come from a fixed table; values of 65536 and
 * above are sent to the custom type collection, which RegisterCustomType fills. TypeFor maps the
 * other way, from a CLR type to a ValueTypes entry, and StorageValueFor converts incoming objects
 * such as XmlDocument, Regex or JObject into the form that is stored. KnownTypes, derived from the
 * table's storage types, feeds the data contract serializers. The info classes share
 * ValueTypeInfoBase, whose Parse, typed TryParse and IsValid all go through each subclass's
 * TryParse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Collections;
using MiroNor.Common.Location;
using MiroNor.Common.Text;

namespace MiroNor.Common.Parameters
{
	public sealed class ValueTypeInfo
	{
		/// <summary>
		/// Holds the application-specific types; For reaches it for every ValueTypes value of 65536
		/// or more.
		/// </summary>
		private static readonly CustomValueTypeCollection CustomValueType = new CustomValueTypeCollection();
		
		/// <summary>
		/// Several entries share one info class, but each instance keeps its own ValueTypes, so
		/// behaviour can differ per entry, such as the Date default below. The string infos take a
		/// pattern for Email and IpV4Address and null for the rest. Color and Enum are stored as
		/// Int32.
		/// </summary>
		private static readonly LockedDictionary<ValueTypes, IValueTypeInfo> Infos = new LockedDictionary<ValueTypes, IValueTypeInfo>
		{
			{ValueTypes.Boolean, new ValueTypeInfoBool(ValueTypes.Boolean)},

			{ValueTypes.Integer, new ValueTypeInfoInt64(ValueTypes.Integer)},
			{ValueTypes.Int32, new ValueTypeInfoInt32(ValueTypes.Int32)},
			{ValueTypes.Decimal, new ValueTypeInfoDecimal(ValueTypes.Decimal)},

			{ValueTypes.Date, new ValueTypeInfoDateTime(ValueTypes.Date)},
			{ValueTypes.DateTime, new ValueTypeInfoDateTime(ValueTypes.DateTime)},
			{ValueTypes.Time, new ValueTypeInfoTimeSpan(ValueTypes.Time)},
			{ValueTypes.TimeSpan, new ValueTypeInfoTimeSpan(ValueTypes.TimeSpan)},

			{ValueTypes.String, new ValueTypeInfoString(ValueTypes.String, null)},
			{ValueTypes.Password, new ValueTypeInfoString(ValueTypes.Password, null)},
			{ValueTypes.Email, new ValueTypeInfoString(ValueTypes.Email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$")},
			{ValueTypes.UserName, new ValueTypeInfoString(ValueTypes.UserName, null)},
			{ValueTypes.RegEx, new ValueTypeInfoString(ValueTypes.RegEx, null)},
			{ValueTypes.Script, new ValueTypeInfoString(ValueTypes.Script, null)},
			{ValueTypes.IpV4Address, new ValueTypeInfoString(ValueTypes.IpV4Address, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$")},
			{ValueTypes.FullyQualifiedDomain, new ValueTypeInfoString(ValueTypes.FullyQualifiedDomain, null)},
			{ValueTypes.Json, new ValueTypeInfoString(ValueTypes.Json, null)},
			{ValueTypes.Culture, new ValueTypeInfoString(ValueTypes.Culture, null)},
			{ValueTypes.Uri, new ValueTypeInfoUri(ValueTypes.Uri)},

			{ValueTypes.Color, new ValueTypeInfoInt32(ValueTypes.Color)},
			{ValueTypes.Enum, new ValueTypeInfoInt32(ValueTypes.Enum)},

			{ValueTypes.Domain, new ValueTypeInfoGuid(ValueTypes.Domain)},
			{ValueTypes.Task, new ValueTypeInfoGuid(ValueTypes.Task)},
			{ValueTypes.Prompt, new ValueTypeInfoGuid(ValueTypes.Prompt)},
			{ValueTypes.Guid, new ValueTypeInfoGuid(ValueTypes.Guid)},
			{ValueTypes.UserReference, new ValueTypeInfoGuid(ValueTypes.UserReference)},
			{ValueTypes.GroupReference, new ValueTypeInfoGuid(ValueTypes.GroupReference)},
			{ValueTypes.Scenario, new ValueTypeInfoGuid(ValueTypes.Scenario)},
			{ValueTypes.Incident, new ValueTypeInfoGuid(ValueTypes.Incident)},
			{ValueTypes.DataCollector, new ValueTypeInfoGuid(ValueTypes.DataCollector)},
			{ValueTypes.Report, new ValueTypeInfoGuid(ValueTypes.Report)},
			{ValueTypes.Console, new ValueTypeInfoGuid(ValueTypes.Console)},
			{ValueTypes.DeviceRegistration, new ValueTypeInfoGuid(ValueTypes.DeviceRegistration)},
			{ValueTypes.MonitorConsoleObject, new ValueTypeInfoGuid(ValueTypes.MonitorConsoleObject)},

			{ValueTypes.Binary, new ValueTypeInfoBytes(ValueTypes.Binary)},
			{ValueTypes.BinaryAudio, new ValueTypeInfoBytes(ValueTypes.BinaryAudio)},
			{ValueTypes.Image, new ValueTypeInfoBytes(ValueTypes.Image)},

			{ValueTypes.Char, new ValueTypeInfoChar(ValueTypes.Char)},

			{ValueTypes.Undefined, new ValueTypeInfoObject(ValueTypes.Undefined)},
			{ValueTypes.Parameter, new ValueTypeInfoParameter(ValueTypes.Parameter)},

			{ValueTypes.Xml, new ValueTypeInfoXml(ValueTypes.Xml)},
			{ValueTypes.MultiLingualText, new ValueTypeInfoXml(ValueTypes.MultiLingualText)},

			{ValueTypes.Dictionary, new ValueTypeInfoDictionary(ValueTypes.Dictionary)},
			{ValueTypes.Collection, new ValueTypeInfoCollection(ValueTypes.Collection)},
			{ValueTypes.CustomizedReference, new ValueTypeInfoCustomizedReference(ValueTypes.CustomizedReference)},

			{ValueTypes.Recurrence, new ValueTypeInfoRecurrence(ValueTypes.Recurrence)},
			{ValueTypes.Location, new ValueTypeInfoLocation(ValueTypes.Location)},
			{ValueTypes.MediaFormat, new ValueTypeInfoMediaFormat(ValueTypes.MediaFormat)}
		};
		
		/// <summary>
		/// An iterator that is re-run on each enumeration. Distinct makes shared storage types
		/// yield only once; for example, Date and DateTime both store DateTime, so
		/// TypedValue&lt;DateTime&gt; and Parameter&lt;DateTime&gt; each appear one time. Only the
		/// built-in table is read, so custom types are not included.
		/// </summary>
		internal static IEnumerable<Type> KnownTypes
		{
			get
			{
				var genericParameterType = typeof(Parameter<>);
				var genericValueType = typeof(TypedValue<>);

				foreach (var storageType in Infos.Values.Select(v => v.StorageType).Distinct())
				{
					yield return genericValueType.MakeGenericType(storageType);
					yield return genericParameterType.MakeGenericType(storageType);
				}

				// Named in addition to their generic wrappers so that these types can appear as
				// nested values.
				yield return typeof(Collection);
				yield return typeof(Dictionary);
				yield return typeof(CustomizedReference);
			}
		}

		/// <summary>
		/// UseSimpleDictionaryFormat writes dictionaries as plain JSON objects. AsNeeded emits
		/// "__type" hints only where the declared type cannot identify the concrete type, which is
		/// why KnownTypes must list every storage form.
		/// </summary>
		public static DataContractJsonSerializer CreateJsonSerializer()
		{
			var settings = new DataContractJsonSerializerSettings
			{
				UseSimpleDictionaryFormat = true,
				EmitTypeInformation = EmitTypeInformation.AsNeeded,
				KnownTypes = KnownTypes
			};
			return new DataContractJsonSerializer(typeof(Parameter), settings);
		}

		public static DataContractSerializer CreateXmlSerializer()
		{
			return new DataContractSerializer(typeof(Parameter), KnownTypes);
		}

		/// <summary>
		/// The checks run in this order. A value of 65536 or more goes straight to the custom
		/// collection without the IsDefined test. An undefined value below 65536 throws
		/// ArgumentOutOfRangeException. Defined values from 65500 to 65535 are rejected as
		/// reserved. A defined value with no table entry throws NotSupportedException.
		/// </summary>
		public static IValueTypeInfo For(ValueTypes type)
		{
			// all application specific and custom types are handled by the dynamic type collection
			if ((int)type >= 65536)
			{
				return CustomValueType.For(type);
			}

			if (!Enum.IsDefined(typeof(ValueTypes), type))
			{
				throw new ArgumentOutOfRangeException(nameof(type));
			}

			if ((int) type >= 65500)
			{
				throw new NotSupportedException("The specified type is a reserved entry! - " + type);
			}

			IValueTypeInfo info;
			if (!Infos.TryGetValue(type, out info))
			{
				throw new NotSupportedException("The type has no proper info defined! - " + type);
			}

			return info;
		}

		/// <summary>
		/// Matches the exact type: subclasses and Nullable&lt;T&gt; (whose type code is Object)
		/// fall through to Undefined. Enums report their underlying type code, so an enum backed by
		/// Int32 returns Enum, while one backed by Int64 returns Integer. Byte, SByte, Single and
		/// Double have no case and also end at Undefined.
		/// </summary>
		public static ValueTypes TypeFor(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					return ValueTypes.Boolean;

				case TypeCode.Char:
					return ValueTypes.Char;

				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
					// Int16 and UInt16 are widened to the Int32 entry unless the type is an enum.
					return type.IsEnum ? ValueTypes.Enum : ValueTypes.Int32;

				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return ValueTypes.Integer;

				case TypeCode.Decimal:
					return ValueTypes.Decimal;

				case TypeCode.DateTime:
					return ValueTypes.DateTime;

				case TypeCode.String:
					return ValueTypes.String;
			}

			if (type == typeof(Guid))
				return ValueTypes.Guid;

			if (type == typeof(TimeSpan))
				return ValueTypes.TimeSpan;

			if (type == typeof(byte[]))
				return ValueTypes.Binary;

			if (type == typeof(XElement))
				return ValueTypes.Xml;
			if (type == typeof(XmlElement))
				return ValueTypes.Xml;
			if (type == typeof(XmlDocument))
				return ValueTypes.Xml;

			if (type == typeof(Regex))
				return ValueTypes.RegEx;

			// Any IPAddress maps here, but StorageValueFor converts only InterNetwork addresses to
			// text.
			if (type == typeof(IPAddress))
				return ValueTypes.IpV4Address;

			if (type == typeof(JValue))
				return ValueTypes.Json;
			if (type == typeof(JRaw))
				return ValueTypes.Json;
			if (type == typeof(JObject))
				return ValueTypes.Json;
			if (type == typeof(JArray))
				return ValueTypes.Json;

			if (type == typeof(Collection))
				return ValueTypes.Collection;
			if (type == typeof(Dictionary))
				return ValueTypes.Dictionary;
			if (type == typeof(CustomizedReference))
				return ValueTypes.CustomizedReference;
			if (type == typeof(Parameter))
				return ValueTypes.Parameter;

			if (type == typeof(RecurrenceInfo))
				return ValueTypes.Recurrence;

			if (type == typeof(LocationInfo))
				return ValueTypes.Location;

			if (type == typeof(MultiLingualText))
				return ValueTypes.MultiLingualText;

			if (type == typeof(Uri))
				return ValueTypes.Uri;

			if (type == typeof(CultureInfo))
				return ValueTypes.Culture;

			if (type == typeof(MediaFormat))
				return ValueTypes.MediaFormat;

			return ValueTypes.Undefined;
		}

		public static IValueTypeInfo RegisterCustomType<TStorage>(Type declarerType, string typeName, Func<string, Maybe<TStorage>> parseFunc = null, TStorage defaultValue = default(TStorage))
		{
			return CustomValueType.Register(declarerType, typeName, parseFunc, defaultValue);
		}

		/// <summary>
		/// Null stays null, and any type not listed is returned unchanged.
		/// </summary>
		internal static object StorageValueFor(object value)
		{
			if (value == null)
			{
				return null;
			}

			// Reparsing OuterXml builds a separate XElement tree, so later edits to the source
			// document do not reach the stored value.
			if (value is XmlDocument doc)
			{
				return XElement.Parse(doc.OuterXml);
			}

			if (value is XmlElement element)
			{
				return XElement.Parse(element.OuterXml);
			}

			// Only the pattern text is kept; Regex options are not carried over.
			if (value is Regex regex)
			{
				return regex.ToString();
			}

			if (value is IPAddress ip && ip.AddressFamily == AddressFamily.InterNetwork)
			{
				return ip.ToString();
			}

			if (value is JRaw || value is JValue || value is JObject || value is JArray)
			{
				return value.ToString();
			}

			if (value is MultiLingualText mlt)
			{
				return mlt.ToXml("mlText");
			}

			// The (int) cast unboxes, so it succeeds only for enums whose underlying type is int.
			if (value.GetType().IsEnum)
			{
				return (int)value;
			}

			if (value is CultureInfo cultureInfo)
			{
				return cultureInfo.Name;
			}

			return value;
		}
	}

	#region Value Types

	#region Base

	internal abstract class ValueTypeInfoBase : IValueTypeInfo
	{
		private readonly ValueTypes _type;

		protected ValueTypeInfoBase(ValueTypes type)
		{
			_type = type;
		}

		public ValueTypes Type => _type;

		public abstract Type StorageType { get; }

		public abstract object Default { get; }

		/// <summary>
		/// Format argument {0} is the input and {1} is the type, giving for example "Cannot parse a
		/// Decimal from abc".
		/// </summary>
		public virtual object Parse(string value)
		{
			if (TryParse(value, out var parsed))
			{
				return parsed;
			}

			throw new NotSupportedException(string.Format("Cannot parse a {1} from {0}", value, Type));
		}

		public abstract bool TryParse(string value, out object result);

		/// <summary>
		/// The cast throws InvalidCastException when the parsed object is not exactly T, for
		/// example asking for int from the Decimal info.
		/// </summary>
		public T Parse<T>(string value)
		{
			return (T) Parse(value);
		}

		/// <summary>
		/// Also returns false when parsing succeeds but yields another type; TryParse&lt;int&gt; on
		/// the Decimal info returns false because a boxed decimal is not an int.
		/// </summary>
		public bool TryParse<T>(string value, out T result)
		{
			object temp;
			if (!TryParse(value, out temp) || !(temp is T))
			{
				result = default(T);
				return false;
			}
			result = (T) temp;
			return true;
		}
		
		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public virtual string ToString(object value)
		{
			return value.ToString();
		}
		
		/// <summary>
		/// Discards the parsed value, so for a subclass it is as strict as that subclass's
		/// TryParse.
		/// </summary>
		public virtual bool IsValid(string value)
		{
			object check;
			return TryParse(value, out check);
		}

		/// <summary>
		/// Scans for the first '&lt;' or '{' at any position, and that character picks the format:
		/// "abc&lt;x&gt;" goes to XML and "  {\"a\":1}" goes to JSON. Text with neither, such as
		/// "[1,2]", goes to onRaw. Any exception, including the one a null value causes at
		/// value.Length, is returned as a failed result instead of propagating.
		/// </summary>
		protected MethodResult<TRet> DispatchParse<TRet>(string value, Func<string, TRet> onXml, Func<string, TRet> onJson, Func<string, TRet> onRaw)
		{
			try
			{
				for (var i = 0; i < value.Length; i++)
				{
					switch (value[i])
					{
						case '<':
							// xml
							return onXml(value);
						case '{':
							// json
							return onJson(value);
					}
				}

				// raw?
				return onRaw(value);
			}
			catch (Exception e)
			{
				return e;
			}
		}

		/// <summary>
		/// Expects the DataContract XML form of T, the same shape CreateXmlSerializer writes.
		/// </summary>
		protected T ParseAsXml<T>(string value)
		{
			return (T)new DataContractSerializer(typeof(T))
				.ReadObject(
					XmlReader.Create(
						new StringReader(value)
					)
				);
		}
		
		/// <summary>
		/// Uses Json.NET with its default settings, not the DataContractJsonSerializer from
		/// CreateJsonSerializer.
		/// </summary>
		protected T ParseAsJSon<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value);
		}
	}

	#endregion

	internal class ValueTypeInfoBool : ValueTypeInfoBase
	{
		public ValueTypeInfoBool(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(bool);
		public override object Default => false;

		public override object Parse(string value)
		{
			if (!TryParse(value, out var parsed))
				throw new FormatException("Value could not be parsed to a Bool: " + value);

			return parsed;
		}

		/// <summary>
		/// bool.TryParse accepts "true" or "false" in any letter case, with surrounding whitespace.
		/// Otherwise only the first character after trimming counts: "1abc" gives true, "0" gives
		/// false, and "yes" fails.
		/// </summary>
		public override bool TryParse(string value, out object result)
		{
			if (!bool.TryParse(value, out var parsed))
			{
				value = value.Trim();
				if (value.Length > 0)
				{
					switch (value[0])
					{
						case '0':
							result = false;
							return true;
						case '1':
							result = true;
							return true;
					}
				}
				result = null;
				return false;
			}
			result = parsed;
			return true;
		}
	}

	internal class ValueTypeInfoBytes : ValueTypeInfoBase, IEqualityComparer, ICloneableValueType
	{
		public ValueTypeInfoBytes(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(byte[]);
		/// <summary>
		/// A new empty array on each read, so callers never share a default buffer.
		/// </summary>
		public override object Default => new byte[0];

		public override object Parse(string value)
		{
			if (!TryParse(value, out var parsed))
				throw new FormatException("Value could not be parsed to a byte array: " + value);

			return parsed;
		}

		/// <summary>
		/// Accepts standard Base64 only; null and malformed input return false instead of throwing.
		/// </summary>
		public override bool TryParse(string value, out object result)
		{
			result = null;
			try
			{
				result = Convert.FromBase64String(value);
				return true;
			}
			catch (ArgumentNullException) { return false; }
			catch (FormatException) { return false; }
		}

		/// <summary>
		/// Compares byte by byte. If either side is null or not a byte array, including both being
		/// null, the result is false.
		/// </summary>
		bool IEqualityComparer.Equals(object x, object y)
		{
			var xBuffer = x as byte[];
			var yBuffer = y as byte[];

			if (xBuffer == null || yBuffer == null)
				return false;

			if (xBuffer.Length != yBuffer.Length)
				return false;

			for (var i = 0; i < xBuffer.Length; i++)
				if (xBuffer[i] != yBuffer[i])
					return false;

			return true;
		}

		int IEqualityComparer.GetHashCode(object obj)
		{
			return obj.GetHashCode();
		}

		/// <summary>
		/// A null or non-array value is written as the encoding of an empty array, which is an
		/// empty string.
		/// </summary>
		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			var buffer = value as byte[];
			return buffer != null
				? Convert.ToBase64String(buffer)
				: Convert.ToBase64String((byte[]) Default);
		}

		/// <summary>
		/// Array.Clone copies the elements, which for bytes is a full independent copy.
		/// </summary>
		public object Clone(object source)
		{
			var buffer = source as byte[];
			return buffer == null
				? null
				: buffer.Clone();
		}
	}

	internal class ValueTypeInfoChar : ValueTypeInfoBase
	{
		public ValueTypeInfoChar(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(char);
		public override object Default => ' ';

		/// <summary>
		/// Keeps only the first character: "abc" gives 'a'. Null or empty fails instead of
		/// defaulting to the space.
		/// </summary>
		public override bool TryParse(string value, out object result)
		{
			if (string.IsNullOrEmpty(value))
			{
				result = null;
				return false;
			}
			result = value[0];
			return true;
		}
		
		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			return value.ToString();
		}
	}

	#region Dates and Durations

	internal class ValueTypeInfoDateTime : ValueTypeInfoBase, IEqualityComparer
	{
		public ValueTypeInfoDateTime(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(DateTime);
		/// <summary>
		/// Computed on each read from the current UTC time; for Date the time of day is subtracted,
		/// giving midnight UTC of today.
		/// </summary>
		public override object Default
		{
			get
			{
				var now = DateTime.UtcNow;
				switch (Type)
				{
					case ValueTypes.Date: return now.Subtract(now.TimeOfDay);
					default: return now;
				}
			}
		}

		public override object Parse(string value)
		{
			if (!TryParse(value, out var parsed))
				throw new FormatException("Value could not be parsed to a DateTime: " + value);

			return parsed;
		}

		public override bool TryParse(string value, out object result)
		{
			// Handles the "/Date(ms)/" and "/Date(ms+hhmm)/" forms. Example: "/Date(1000)/" leaves
			// body "1000", giving 1970-01-01 00:00:01 UTC.
			if (value.StartsWith("/Date("))
			{
				// JSON represented milliseconds since January 1, 1970 UTC
				var body = value.Replace("/Date(", string.Empty).Replace(")/", string.Empty);
				// The search starts at index 1 so that the minus of a negative count is not read
				// as an offset sign. For "/Date(-1000+0100)/", signIndex is 5, splitting into
				// "-1000" and "0100".
				var signIndex = body.IndexOfAny(new[] {'+', '-'}, Math.Min(1, body.Length));
				var time = signIndex > 0 ? new[] {body.Substring(0, signIndex), body.Substring(signIndex + 1)} : new[] {body};
				if (!long.TryParse(time[0], out var ticks))
				{
					result = null;
					return false;
				}
				
				var t = new DateTime(1970, 1, 1).AddMilliseconds(ticks);
				
				result = DateTime.SpecifyKind(t, DateTimeKind.Utc);
				if (time.Length > 1)
				{
					if (!int.TryParse(time[1], out var offset))
					{
						result = null;
						return false;
					}

					// The offset names the sender's zone; the milliseconds already give the UTC instant.
				}
				
				return true;
			}

			// Invariant culture is tried first, then the current culture. With
			// DateTimeStyles.None, the Kind follows what the text states.
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
				|| DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
			{
				result = parsed;
				return true;
			}

			result = null;
			return false;
		}
		
		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			switch (Type)
			{
				case ValueTypes.Date:
					if (value is DateTime)
					{
						var dt = (DateTime)value;
						return dt.Date.ToString(CultureInfo.InvariantCulture);
					}
					break;
				case ValueTypes.Time:
					if (value is DateTime)
					{
						var dt = (DateTime)value;
						return dt.TimeOfDay.ToString("c", CultureInfo.InvariantCulture);
					}
					break;
				case ValueTypes.DateTime:
					if (value is DateTime)
					{
						var dt = (DateTime)value;
						return dt.ToString(CultureInfo.InvariantCulture);
					}
					break;
			}
			return Default.ToString();
		}

		/// <summary>
		/// Compares down to the millisecond, so ticks below a millisecond and DateTimeKind are
		/// ignored: 12:00:00.0001 and 12:00:00.0002 count as equal.
		/// </summary>
		public bool Equals(object x, object y)
		{
			if (!(x is DateTime) || !(y is DateTime))
				return false;

			var dateTimeX = (DateTime)x;
			var dateTimeY = (DateTime)y;

			return dateTimeX.Date == dateTimeY.Date && dateTimeX.Hour == dateTimeY.Hour
				&& dateTimeX.Minute == dateTimeY.Minute && dateTimeX.Second == dateTimeY.Second
				&& dateTimeX.Millisecond == dateTimeY.Millisecond;
		}

		public int GetHashCode(object obj)
		{
			return obj.GetHashCode();
		}
	}

	#endregion
	
	#region Numeric types
	
	internal class ValueTypeInfoDecimal : ValueTypeInfoBase
	{
		public ValueTypeInfoDecimal(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(decimal);
		public override object Default => 0m;

		public override object Parse(string value)
		{
			if (!TryParse(value, out var parsed))
				throw new FormatException("Value could not be parsed to a Decimal: " + value);

			return parsed;
		}

		public override bool TryParse(string value, out object result)
		{
			// Invariant culture with sign, point and thousands separators only: "-1,234.5" parses
			// to -1234.5, while " 1" (leading space) and "1e3" (exponent) fail.
			if (decimal.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var parsed))
			{
				result = parsed;
				return true;
			}

			result = null;
			return false;
		}
		
		/// <summary>
		/// Converts any IConvertible value. If conversion throws, a string input that parses in the
		/// current culture is returned unchanged, and anything else becomes "0".
		/// </summary>
		[Obsolete("Only here for backwards compatibility, where possible remove usage")]
		public override string ToString(object value)
		{
			try
			{
				var decimalValue = Convert.ToDecimal(value);
				return decimalValue.ToString(CultureInfo.InvariantCulture);
			}
			catch (SystemException)
			{
				var valueAsString = value as string;
				if (valueAsString != null)
				{
					decimal result;
					if (decimal.TryParse(valueAsString, out result))
					{
						return valueAsString;
					}
				}
			}

			return Default.ToString();
		}
	}

	#endregion

	#region Collections
	
	internal class ValueTypeInfoCollection : ValueTypeInfoBase, ICloneableValueType
	{
		public ValueTypeInfoCollection(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(Collection);
		public override object Default => new Collection(ValueTypes.Undefined);

		public override object Parse(string value)
		{
			return TryParse(value).Value;
		}
		
		public override bool TryParse(string value, out object result)
		{
			var parsed = TryParse(value);
			result = parsed.IsSuccess ? parsed.Value : null;
			return parsed.IsSuccess;
		}

		/// <summary>
		/// Empty or whitespace input yields a fresh empty collection with element type Undefined
		/// instead of failing. Text containing '&lt;' or '{' is read as XML or JSON, and anything
		/// else fails.
		/// </summary>
		private MethodResult<Collection> TryParse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return (Collection) Default;
			}

			return DispatchParse(
				value, 
				ParseAsXml<Collection>, 
				ParseAsJSon<Collection>, 
				val => { throw new Exception("Cannot parse a raw value into Collection type"); }
			);
		}

		
		/// <summary>
		/// Builds a new Collection from the source through its constructor; a non-Collection source
		/// gives null.
		/// </summary>
		public object Clone(object source)
		{
			var collection = source as Collection;
			return collection == null
				? null
				: new Collection(collection);
		}
	}
	
	#endregion

	#region Customized references
	
	internal class ValueTypeInfoCustomizedReference : ValueTypeInfoBase, ICloneableValueType
	{
		public ValueTypeInfoCustomizedReference(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(CustomizedReference);
		public override object Default => new CustomizedReference(ValueTypes.Guid);

		public override object Parse(string value)
		{
			return TryParse(value).Value;
		}
		
		public override bool TryParse(string value, out object result)
		{
			var parsed = TryParse(value);
			result = parsed.IsSuccess ? parsed.Value : null;
			return parsed.IsSuccess;
		}
		
		/// <summary>
		/// Follows the same rules as the collection parser; empty input gives a reference whose
		/// type is Guid.
		/// </summary>
		private MethodResult<CustomizedReference> TryParse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return (CustomizedReference) Default;
			}

			return DispatchParse(
				value, 
				ParseAsXml<CustomizedReference>, 
				ParseAsJSon<CustomizedReference>, 
				val => { throw new Exception("Cannot parse a raw value into CustomizedReference type"); }
			);
		}

		/// <summary>
		/// Delegates copying to CustomizedReference.Clone; a source of any other type gives null.
		/// </summary>
		public object Clone(object source)
		{
			var cr = source as CustomizedReference;
			return cr == null
				? null
				: cr.Clone();
		}
	}

	#endregion

	#region Dictionaries

	internal class ValueTypeInfoDictionary : ValueTypeInfoBase, ICloneableValueType 
	{
		public ValueTypeInfoDictionary(ValueTypes type) : base(type) {}
		public override Type StorageType => typeof(Dictionary);
		public override object Default => new Dictionary(ValueTypes.Undefined);

		public override object Parse(string value)
		{
			return TryParse(value).Value;
		}
		
		public override bool TryParse(string value, out object result)
		{
			var parsed = TryParse(value);
			result = parsed.IsSuccess ? parsed.Value : null;
			return parsed.IsSuccess;
		}

		/// <summary>
		/// Follows the same rules as the collection parser; empty input gives an empty dictionary
		/// with value type Undefined.
		/// </summary>
		private MethodResult<Dictionary> TryParse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return (Dictionary) Default;
			}

			return DispatchParse(
				value, 
				ParseAsXml<Dictionary>, 
				ParseAsJSon<Dictionary>, 
				val => { throw new Exception("Cannot parse a raw value into Dictionary type"); }
			);
		}
		
		/// <summary>
		/// Builds a new Dictionary from the source through its constructor; a non-Dictionary source
		/// gives null.
		/// </summary>
		public object Clone(object source)
		{
			var dictionary = source as Dictionary;
			return dictionary == null
				? null
				: new Dictionary(dictionary);
		}
	}
	
	#endregion

	#endregion
}
