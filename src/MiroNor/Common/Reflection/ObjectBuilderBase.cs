/*
 * Maps the public instance properties of objects to and from string-keyed dictionaries by
 * reflection. For each reflected type it builds a DictionaryWriter of Getters or a
 * DictionaryReader of Setters on first use and caches it. A Getter pairs a PropertyAccess with a
 * PropertyBuilder that turns the property value into the dictionary entry. A Setter pairs one with
 * a PropertyParser that turns an entry into the property value. Builders and parsers are picked by
 * property type, unwrapping Maybe, Nullable and typed-value wrappers recursively, while virtual
 * hooks let subclasses steer keys, exclusions and conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;
using MiroNor.Common.Text;

namespace MiroNor.Common.Reflection
{
  /// <summary>
  /// The only instance state is the two per-type caches, so one builder can serve many types. The
  /// virtual hooks are consulted only when a type is first cached, so an override must give stable
  /// answers for a given property.
  /// </summary>
  public abstract class ObjectBuilderBase
  {
    /// <summary>
    /// Per-instance cache of writers keyed by reflected type, filled lazily through
    /// GetOrAddDictionaryWriter.
    /// </summary>
    [NotNull] private readonly LockedDictionary<IReflect, DictionaryWriter> _dictionaryBuilders = new LockedDictionary<IReflect, DictionaryWriter>();
    /// <summary>
    /// Per-instance cache of readers keyed by reflected type, filled lazily through
    /// GetOrAddDictionaryReader.
    /// </summary>
    [NotNull] private readonly LockedDictionary<IReflect, DictionaryReader> _dictionaryParsers = new LockedDictionary<IReflect, DictionaryReader>();

    /// <summary>
    /// Turns a property value into the entry to store. An empty Maybe means no entry is written for
    /// that property.
    /// </summary>
    protected internal delegate Maybe<object> PropertyBuilder([CanBeNull] object value);

    /// <summary>
    /// Turns a dictionary lookup into a property value. An empty Maybe means the key was absent,
    /// and a failed result aborts the whole read.
    /// </summary>
    protected internal delegate MethodResult<object> PropertyParser(Maybe<object> value);

    /// <summary>
    /// Matches the shape of the framework's static TryParse(string, out T) methods, so their method
    /// groups can be passed to ParseSimple.
    /// </summary>
    private delegate bool TryParseHandler<T>(string text, out T result);

    /// <summary>
    /// Writes one object's properties into a dictionary, using the getters built for its type in
    /// property order.
    /// </summary>
    protected sealed class DictionaryWriter
    {
      [NotNull] private readonly List<Getter> _getters;

      internal DictionaryWriter([NotNull] IEnumerable<Getter> getters) { _getters = getters.ToList(); }

      /// <summary>
      /// The pre-build hook runs before any entry is written and the post-build hook after all of
      /// them, so either hook sees or adjusts the dictionary around the generated entries.
      /// </summary>
      public void Write([NotNull] object propertyObject, [NotNull] IDictionary<string, object> dictionary)
      {
        (propertyObject as ObjectBuilder.IPreBuildProcessing)?.OnBeforeBuild(dictionary);

        foreach (var getter in _getters)
        {
          // Existing entries with the same key are overwritten, while keys not produced by any
          // getter are left as they were.
          var value = getter.Get(propertyObject);
          if (value.HasValue)
            dictionary[getter.Key] = value.Value;
        }

        (propertyObject as ObjectBuilder.IPostBuildProcessing)?.OnAfterBuild(dictionary);
      }
    }

    /// <summary>
    /// Fills an object from a dictionary, using the setters built for its type.
    /// </summary>
    protected sealed class DictionaryReader
    {
      [NotNull] private readonly List<Setter> _setters;

      internal DictionaryReader([NotNull] IEnumerable<Setter> setters) { _setters = setters.ToList(); }

      /// <summary>
      /// Stops at the first setter that fails and wraps its error with the offending key. Setters
      /// that ran before it have already changed the object, so a failed read can leave it partly
      /// filled.
      /// </summary>
      public MethodResult Read([NotNull] ref object propertyObject, [NotNull] IDictionary<string, object> dictionary)
      {
        foreach (var setter in _setters)
        {
          // A missing key becomes an empty Maybe instead of an exception, and each parser decides
          // whether absence is an error.
          var value  = Maybe<object>.Try<string>(dictionary.TryGetValue, setter.Key);
          // The object travels by ref through every setter, so whatever PropertyAccess.Set leaves
          // in it is what the next setter and the caller see.
          var result = setter.TrySet(ref propertyObject, value);
          if (!result.IsSuccess) return (MethodResult)new InvalidCastException("Can't convert dictionary[" + setter.Key + "].", result.Error);
        }

        return MethodResult.Void;
      }

      /// <summary>
      /// Same loop as the IDictionary overload; both exist because IDictionary&lt;TKey,TValue&gt;
      /// does not implement IReadOnlyDictionary&lt;TKey,TValue&gt;.
      /// </summary>
      public MethodResult Read([NotNull] ref object propertyObject, [NotNull] IReadOnlyDictionary<string, object> dictionary)
      {
        foreach (var setter in _setters)
        {
          var value  = Maybe<object>.Try<string>(dictionary.TryGetValue, setter.Key);
          var result = setter.TrySet(ref propertyObject, value);
          if (!result.IsSuccess) return (MethodResult)new InvalidCastException("Can't convert dictionary[" + setter.Key + "].", result.Error);
        }

        return MethodResult.Void;
      }
    }

    /// <summary>
    /// Reads one property and converts its value for the dictionary entry stored under Key.
    /// </summary>
    internal sealed class Getter
    {
      [NotNull]
      public readonly string Key;

      [NotNull] private readonly PropertyBuilder _builder;

      [NotNull] private readonly PropertyAccess _property;

      public Getter([NotNull] PropertyAccess property, [NotNull] string key, [NotNull] PropertyBuilder builder)
      {
        Key       = key ?? throw new ArgumentNullException(nameof(key));
        _builder  = builder ?? throw new ArgumentNullException(nameof(builder));
        _property = property ?? throw new ArgumentNullException(nameof(property));
      }

      /// <summary>
      /// The raw property value goes through the builder unchanged in type, and the builder alone
      /// decides whether an entry results.
      /// </summary>
      public Maybe<object> Get([NotNull] object source)
      {
        var value = _property.Get(source);
        return _builder.Invoke(value);
      }
    }

    /// <summary>
    /// Parses one dictionary entry and assigns it to one property.
    /// </summary>
    internal sealed class Setter
    {
      [NotNull]
      public readonly string Key;

      [NotNull] private readonly PropertyParser  _parser;
      [NotNull] private readonly PropertyAccess _property;

      public Setter([NotNull] PropertyAccess property, [NotNull] string key, [NotNull] PropertyParser parser)
      {
        Key       = key ?? throw new ArgumentNullException(nameof(key));
        _property = property ?? throw new ArgumentNullException(nameof(property));
        _parser   = parser ?? throw new ArgumentNullException(nameof(parser));
      }

      /// <summary>
      /// The property is assigned only after a successful parse. On failure the object is
      /// untouched, and the parser's error is passed back as a non-generic MethodResult.
      /// </summary>
      public MethodResult TrySet([NotNull] ref object propertyObject, Maybe<object> value)
      {
        var result = _parser.Invoke(value);
        if (result.IsSuccess) _property.Set(ref propertyObject, result.Value);
        return (MethodResult)result;
      }
    }

    /// <summary>
    /// These four builders are created on first request and then shared by every instance and every
    /// property type that asks for them, since none depends on the type.
    /// </summary>
    private static PropertyBuilder _enumStrBag;
    private static PropertyBuilder _structSimpleBag;
    private static PropertyBuilder _classTypedValueBag;
    private static PropertyBuilder _classSimpleBag;

    /// <summary>
    /// Generic method definitions taken from a closed int instantiation. They are closed again over
    /// each property's real type when a delegate is needed.
    /// </summary>
    [NotNull] private static readonly MethodInfo CastMaybeFromMethodInfo = new Func<object, Maybe<object>>(CastMaybeFrom<int>).Method.GetGenericMethodDefinition();
    [NotNull] private static readonly MethodInfo CastMaybeToMethodInfo   = new Func<Maybe<object>, object>(CastMaybeTo<int>).Method.GetGenericMethodDefinition();
    [NotNull] private static readonly MethodInfo ParseEnumMethodInfo     = new Func<Maybe<object>, MethodResult<object>>(ParseEnum<int>).Method.GetGenericMethodDefinition();

    /// <summary>
    /// Each numeric parser accepts a value already of the target type, parses strings with that
    /// type's TryParse, and otherwise falls back to Convert. For example, a long 5 becomes the int
    /// 5, while a double 1e10 makes Convert.ToInt32 throw and the parser returns a conversion
    /// error.
    /// </summary>
    private static readonly PropertyParser BytePropertyParser       = value => ParseSimple<byte>(value, byte.TryParse, Convert.ToByte);
    private static readonly PropertyParser SBytePropertyParser      = value => ParseSimple<sbyte>(value, sbyte.TryParse, Convert.ToSByte);
    private static readonly PropertyParser Int16PropertyParser      = value => ParseSimple<short>(value, short.TryParse, Convert.ToInt16);
    private static readonly PropertyParser UInt16PropertyParser     = value => ParseSimple<ushort>(value, ushort.TryParse, Convert.ToUInt16);
    private static readonly PropertyParser Int32PropertyParser      = value => ParseSimple<int>(value, int.TryParse, Convert.ToInt32);
    private static readonly PropertyParser UInt32PropertyParser     = value => ParseSimple<uint>(value, uint.TryParse, Convert.ToUInt32);
    private static readonly PropertyParser Int64PropertyParser      = value => ParseSimple<long>(value, long.TryParse, Convert.ToInt64);
    private static readonly PropertyParser UInt64PropertyParser     = value => ParseSimple<ulong>(value, ulong.TryParse, Convert.ToUInt64);
    private static readonly PropertyParser SinglePropertyParser     = value => ParseSimple<float>(value, float.TryParse, Convert.ToSingle);
    private static readonly PropertyParser DoublePropertyParser     = value => ParseSimple<double>(value, double.TryParse, Convert.ToDouble);
    private static readonly PropertyParser DecimalPropertyParser    = value => ParseSimple<decimal>(value, decimal.TryParse, Convert.ToDecimal);
    private static readonly PropertyParser BooleanPropertyParser    = value => ParseSimple<bool>(value, bool.TryParse, Convert.ToBoolean);
    private static readonly PropertyParser CharPropertyParser       = value => ParseSimple<char>(value, char.TryParse, Convert.ToChar);
    /// <summary>
    /// These three types pass no converter, so only an exact-typed value or a parsable string
    /// succeeds. Any other object, such as a long for a DateTime property, fails.
    /// </summary>
    private static readonly PropertyParser DateTimePropertyParser   = value => ParseSimple<DateTime>(value, DateTime.TryParse, null);
    private static readonly PropertyParser TimeSpanPropertyParser   = value => ParseSimple<TimeSpan>(value, TimeSpan.TryParse, null);
    private static readonly PropertyParser GuidPropertyParser       = value => ParseSimple<Guid>(value, Guid.TryParse, null);

    /// <summary>
    /// Numbers and other convertibles are formatted with the invariant culture, so a double 1.5
    /// becomes "1.5" whatever the current culture is. Null and strings pass through, and any other
    /// object fails.
    /// </summary>
    private static readonly PropertyParser StringPropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is string) return raw;
      if (raw is IConvertible convertible) return convertible.ToString(CultureInfo.InvariantCulture);
      if (raw is IFormattable formattable) return formattable.ToString(null, CultureInfo.InvariantCulture);
      return (MethodResult<object>)ConvertException(raw, typeof(string));
    };

    /// <summary>
    /// The string constructor of Uri accepts only absolute URIs, so a relative string such as "a/b"
    /// throws and is reported as a conversion error with the cause attached.
    /// </summary>
    private static readonly PropertyParser UriPropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is Uri) return raw;
      if (raw is string s)
      {
        try { return new Uri(s); }
        catch (Exception e) { return (MethodResult<object>)ConvertException(raw, typeof(Uri), e); }
      }

      return (MethodResult<object>)ConvertException(raw, typeof(Uri));
    };

    /// <summary>
    /// Accepts key/value string pairs, XML or a parsable string, in that order. A string that
    /// MultiLingualText.TryParse rejects falls through to the conversion error.
    /// </summary>
    private static readonly PropertyParser MlTextPropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is MultiLingualText) return raw;
      if (raw is IEnumerable<KeyValuePair<string, string>> sq) return new MultiLingualText(sq.ToDictionary());
      if (raw is System.Xml.Linq.XContainer x) return MultiLingualText.FromXml(x);
      if (raw is string s && MultiLingualText.TryParse(s, out var r)) return r;
      return (MethodResult<object>)ConvertException(raw, typeof(MultiLingualText));
    };

    /// <summary>
    /// Strings that are not well-formed XML are not rejected. They are wrapped as a multilingual
    /// text and serialized to an "mlText" element, as a MultiLingualText value would be.
    /// </summary>
    private static readonly PropertyParser XElementPropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null) return (MethodResult<object>)(Exception)null;
      if (raw is MultiLingualText t) return t.ToXml("mlText");
      if (raw is System.Xml.Linq.XElement e) return e;
      if (raw is string s)
      {
        try { return System.Xml.Linq.XElement.Parse(s); }
        catch { return new MultiLingualText(s).ToXml("mlText"); }
      }

      return (MethodResult<object>)ConvertException(raw, typeof(System.Xml.Linq.XElement));
    };

    /// <summary>
    /// Any value that is not already a typed value is wrapped by TypedValue.ForValue, so this
    /// parser never reports a conversion error for a present key.
    /// </summary>
    private static readonly PropertyParser ITypedValuePropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is Parameters.ITypedValue) return raw;
      return Parameters.TypedValue.ForValue(raw);
    };

    /// <summary>
    /// Uses the same wrapping as the interface parser, but only an existing TypedValue instance,
    /// not just any ITypedValue, passes through unchanged.
    /// </summary>
    private static readonly PropertyParser TypedValuePropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is Parameters.TypedValue) return raw;
      return Parameters.TypedValue.ForValue(raw);
    };

    /// <summary>
    /// A bare Guid is accepted and becomes a reference whose typed value has the Guid value type.
    /// </summary>
    private static readonly PropertyParser CustomizedReferencePropertyParser = value =>
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      if (raw == null || raw is Parameters.CustomizedReference) return raw;
      if (raw is Guid g) return new Parameters.CustomizedReference(Parameters.TypedValue.New(Parameters.ValueTypes.Guid, g));
      return (MethodResult<object>)ConvertException(raw, typeof(Parameters.CustomizedReference));
    };

    /// <summary>
    /// Template for CastTypedValueTo, closed over each typed value's inner type by
    /// GetCastTypedValueTo.
    /// </summary>
    [NotNull] private static readonly MethodInfo CastTypedValueToMethodInfo = new Func<object, Parameters.IValueTypeInfo, object>(CastTypedValueTo<int>).Method.GetGenericMethodDefinition();

    protected ObjectBuilderBase() { }

    /// <summary>
    /// Shared core of the simple parsers. Strings use tryParse, whose string-only overloads read
    /// with the current culture, and everything else goes through convert. Example for int: "42"
    /// parses to 42, "4x" fails without trying convert, and a null value fails at once.
    /// </summary>
    private static MethodResult<object> ParseSimple<T>(Maybe<object> value, TryParseHandler<T> tryParse, Func<object, T> convert)
    {
      if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var raw = value.Value;
      // A value already of type T is returned as is, so it never goes through string parsing or
      // conversion.
      if (raw is T) return raw;
      if (raw is string s)
      {
        if (tryParse(s, out var parsed)) return parsed;
        return (MethodResult<object>)ConvertException(raw, typeof(T));
      }

      // Null is rejected here because neither branch below can produce a T from it. A missing
      // converter means only exact types and strings are supported.
      if (raw == null || convert == null) return (MethodResult<object>)ConvertException(raw, typeof(T));

      try { return convert(raw); }
      catch (Exception e) { return (MethodResult<object>)ConvertException(raw, typeof(T), e); }
    }

    /// <summary>
    /// Throws on null arguments before touching the cache. Any error in building the writer
    /// surfaces here on the first call for a type.
    /// </summary>
    protected void WriteDictionary([NotNull] object @object, [NotNull] IDictionary<string, object> dict, [NotNull] IReflect type)
    {
      if (@object == null) throw new ArgumentNullException(nameof(@object));
      if (dict == null) throw new ArgumentNullException(nameof(dict));
      if (type == null) throw new ArgumentNullException(nameof(type));
      GetOrAddDictionaryWriter(type).Write(@object, dict);
    }

    /// <summary>
    /// Argument checks throw, but conversion problems come back as a failed MethodResult. The
    /// object may be replaced through ref.
    /// </summary>
    protected MethodResult TryReadDictionary([NotNull] IDictionary<string, object> dictionary, [NotNull] ref object @object, [NotNull] IReflect type)
    {
      if (@object == null) throw new ArgumentNullException(nameof(@object));
      if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
      if (type == null) throw new ArgumentNullException(nameof(type));
      return GetOrAddDictionaryReader(type).Read(ref @object, dictionary);
    }

    protected MethodResult TryReadDictionary([NotNull] IReadOnlyDictionary<string, object> dictionary, [NotNull] ref object @object, [NotNull] IReflect type)
    {
      if (@object == null) throw new ArgumentNullException(nameof(@object));
      if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
      if (type == null) throw new ArgumentNullException(nameof(type));
      return GetOrAddDictionaryReader(type).Read(ref @object, dictionary);
    }

    [NotNull]
    protected DictionaryWriter GetOrAddDictionaryWriter([NotNull] IReflect type) { return _dictionaryBuilders.GetOrAdd(type, CreateDictionaryWriter); }

    [NotNull]
    private DictionaryWriter CreateDictionaryWriter([NotNull] IReflect type) { return new DictionaryWriter(GetProperties(type).WhereNot(ShouldIgnoreGet).Select(CreateGetter)); }

    /// <summary>
    /// Any failure while building accessor, key or builder is rethrown as an ArgumentException that
    /// names the property, so one unsupported property type prevents the whole writer from being
    /// built.
    /// </summary>
    private Getter CreateGetter(PropertyInfo prop)
    {
      try
      {
        // A property ignored for setting only needs read access, so no setter is requested for it.
        var property = ShouldIgnoreSet(prop) ? PropertyAccess.GetOnly(prop) : PropertyAccess.New(prop);
        var key      = GetKey(prop);
        var builder  = GetPropertyBuilder(prop.PropertyType);
        return new Getter(property, key, builder);
      }
      catch (Exception e) { throw new ArgumentException("Property " + prop.Name + " is not supported.", e); }
    }

    [NotNull]
    protected DictionaryReader GetOrAddDictionaryReader([NotNull] IReflect type) { return _dictionaryParsers.GetOrAdd(type, CreateDictionaryReader); }

    [NotNull]
    private DictionaryReader CreateDictionaryReader([NotNull] IReflect type) { return new DictionaryReader(GetProperties(type).WhereNot(ShouldIgnoreSet).Select(CreateSetter)); }

    private Setter CreateSetter(PropertyInfo prop)
    {
      try
      {
        // A property ignored for reading is opened write-only.
        var property = ShouldIgnoreGet(prop) ? PropertyAccess.SetOnly(prop) : PropertyAccess.New(prop);
        var key      = GetKey(prop);
        var parser   = GetPropertyParser(prop.PropertyType);
        // Post-parse steps, such as copying typed values, are added after the type-based parser is
        // chosen, so they see only successfully parsed values.
        TryAddPostParse(ref parser, prop);
        return new Setter(property, key, parser);
      }
      catch (Exception e) { throw new ArgumentException("Property " + prop.Name + " is not supported.", e); }
    }

    [NotNull]
    private IEnumerable<PropertyInfo> GetProperties([NotNull] IReflect type)
    {
      // Only public instance properties are used, and indexers are dropped because they cannot be
      // read or written without index arguments.
      return type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                 .Where(IsNotIndexer)
                 .WhereNot(ShouldExcludeProperty);
    }

    private static bool IsNotIndexer([NotNull] PropertyInfo p) { return p.GetIndexParameters().Length == 0; }

    /// <summary>
    /// Hook to drop a property from both reading and writing. By default every public, non-indexed
    /// property takes part.
    /// </summary>
    protected virtual bool ShouldExcludeProperty([NotNull] PropertyInfo property) { return false; }

    /// <summary>
    /// Hook to leave a property out of writing; the reader then opens it set-only.
    /// </summary>
    protected virtual bool ShouldIgnoreGet(PropertyInfo property) { return false; }

    /// <summary>
    /// Hook to leave a property out of reading; the writer then opens it get-only.
    /// </summary>
    protected virtual bool ShouldIgnoreSet(PropertyInfo property) { return false; }

    [NotNull]
    protected virtual string GetKey([NotNull] PropertyInfo property) { return property.Name; }

    [NotNull]
    protected PropertyParser GetPropertyParser([NotNull] Type type)
    {
      if (IsMaybeType(type)) return GetMaybePropertyParser(type.GetGenericArguments()[0]);
      if (IsNullableType(type)) return GetNullablePropertyParser(type.GetGenericArguments()[0]);
      if (type.IsEnum) return GetEnumPropertyParser(type);
      if (type.IsValueType) return GetStructPropertyParser(type);
      if (IsTypedValueType(type)) return GetTypedValuePropertyParser(type.GetGenericArguments()[0]);
      return GetClassPropertyParser(type);
    }

    [NotNull]
    protected PropertyBuilder GetPropertyBuilder([NotNull] Type type)
    {
      if (IsMaybeType(type)) return GetMaybePropertyBuilder(type.GetGenericArguments()[0]);
      if (IsNullableType(type)) return GetNullablePropertyBuilder(type.GetGenericArguments()[0]);
      if (type.IsEnum) return GetEnumPropertyBuilder(type);
      if (type.IsValueType) return GetStructPropertyBuilder(type);
      if (IsTypedValueType(type)) return GetTypedValuePropertyBuilder(type.GetGenericArguments()[0]);
      return GetClassPropertyBuilder(type);
    }

    private static bool IsMaybeType([NotNull] Type type) { return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Maybe<>); }

    [NotNull]
    protected virtual PropertyBuilder GetMaybePropertyBuilder([NotNull] Type valueType)
    {
      var valueBuilder = GetPropertyBuilder(valueType);
      var castMaybe    = GetCastMaybeFrom(valueType);

      Maybe<object> PropBuilder(object value)
      {
        var maybe = castMaybe(value);
        return maybe.HasValue ? valueBuilder.Invoke(maybe.Value) : maybe;
      }

      return PropBuilder;
    }

    [NotNull]
    protected virtual PropertyParser GetMaybePropertyParser([NotNull] Type valueType)
    {
      var propertyParser = GetPropertyParser(valueType);
      var castMaybe      = GetCastMaybeTo(valueType);

      MethodResult<object> PropPars(Maybe<object> maybe)
      {
        if (maybe.HasValue)
        {
          var result = propertyParser(maybe);
          if (!result.IsSuccess) return result;
          maybe = result.Value;
        }

        // Rebuilds a Maybe<T> boxed as object, which is what the property setter needs for a
        // Maybe<T> property.
        return castMaybe(maybe);
      }

      return PropPars;
    }

    [NotNull]
    private static Func<object, Maybe<object>> GetCastMaybeFrom([NotNull] Type valueType) { return CastMaybeFromMethodInfo.Create<Func<object, Maybe<object>>>(new[] { valueType }); }

    private static Maybe<object> CastMaybeFrom<T>([NotNull] object maybe) { return ((Maybe<T>)maybe).Cast<object>(); }

    [NotNull]
    private static Func<Maybe<object>, object> GetCastMaybeTo([NotNull] Type valueType) { return CastMaybeToMethodInfo.Create<Func<Maybe<object>, object>>(new[] { valueType }); }

    [NotNull]
    private static object CastMaybeTo<T>(Maybe<object> maybe) { return maybe.Cast<T>(); }

    private static bool IsNullableType([NotNull] Type type) { return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>); }

    [NotNull]
    protected virtual PropertyBuilder GetNullablePropertyBuilder([NotNull] Type valueType)
    {
      var valueBuilder = GetPropertyBuilder(valueType);

      Maybe<object> PropBuilder(object value)
      {
        if (value == null) return (object)null;
        return valueBuilder(value);
      }

      return PropBuilder;
    }

    [NotNull]
    protected virtual PropertyParser GetNullablePropertyParser([NotNull] Type valueType)
    {
      var valueParser = GetPropertyParser(valueType);

      MethodResult<object> PropPars(Maybe<object> maybe)
      {
        if (!maybe.HasValue) return (MethodResult<object>)new KeyNotFoundException();
        var value = maybe.Value;
        if (value == null) return (MethodResult<object>)(Exception)null;
        return valueParser(value);
      }

      return PropPars;
    }

    [NotNull]
    protected virtual PropertyBuilder GetEnumPropertyBuilder([NotNull] Type enumType) { return _enumStrBag ?? (_enumStrBag = item => item.ToString()); }

    [NotNull]
    protected virtual PropertyParser GetEnumPropertyParser([NotNull] Type enumType) { return ParseEnumMethodInfo.Create<PropertyParser>(new[] { enumType }); }

    /// <summary>
    /// Strings are matched by name, ignoring case. Non-string values are converted to the enum's
    /// underlying type and accepted only if defined: a long 2 for an int-based enum with a member 2
    /// yields that member, while 99 with no such member fails.
    /// </summary>
    private static MethodResult<object> ParseEnum<TEnum>(Maybe<object> maybe) where TEnum : struct
    {
      if (!maybe.HasValue) return (MethodResult<object>)new KeyNotFoundException();
      var value = maybe.Value;
      if (value is string s && Enum.TryParse<TEnum>(s, true, out var r1)) return r1;
      if (value != null && !(value is string))
      {
        try
        {
          // Conversion to the underlying type lets a value of another numeric width, or a boxed
          // enum, be checked against the defined members.
          var number = Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(TEnum)), CultureInfo.InvariantCulture);
          if (Enum.IsDefined(typeof(TEnum), number)) return Enum.ToObject(typeof(TEnum), number);
        }
        catch (Exception e) { return (MethodResult<object>)ConvertException(value, typeof(TEnum), e); }
      }
      // Reached for null, for a string that names no member, and for a number that no member
      // defines.
      return (MethodResult<object>)ConvertException(value, typeof(TEnum));
    }

    /// <summary>
    /// True when the value-type table assigns the struct a known value type.
    /// </summary>
    protected static bool IsSimpleStructType([NotNull] Type structType) { return Parameters.ValueTypeInfo.TypeFor(structType) != Parameters.ValueTypes.Undefined; }

    [NotNull]
    protected virtual PropertyBuilder GetStructPropertyBuilder([NotNull] Type structType) { return _structSimpleBag ?? (_structSimpleBag = item => item); }

    [NotNull]
    protected virtual PropertyParser GetStructPropertyParser([NotNull] Type structType)
    {
      switch (Type.GetTypeCode(structType))
      {
        case TypeCode.Byte: return BytePropertyParser;
        case TypeCode.SByte: return SBytePropertyParser;
        case TypeCode.Int16: return Int16PropertyParser;
        case TypeCode.UInt16: return UInt16PropertyParser;
        case TypeCode.Int32: return Int32PropertyParser;
        case TypeCode.UInt32: return UInt32PropertyParser;
        case TypeCode.Int64: return Int64PropertyParser;
        case TypeCode.UInt64: return UInt64PropertyParser;
        case TypeCode.Single: return SinglePropertyParser;
        case TypeCode.Double: return DoublePropertyParser;
        case TypeCode.Decimal: return DecimalPropertyParser;
        case TypeCode.Boolean: return BooleanPropertyParser;
        case TypeCode.Char: return CharPropertyParser;
        case TypeCode.DateTime: return DateTimePropertyParser;
      }

      if (structType == typeof(TimeSpan)) return TimeSpanPropertyParser;
      if (structType == typeof(Guid)) return GuidPropertyParser;
      // Any other struct must arrive boxed as exactly that type. Null, strings and related types
      // all fail.
      return value =>
             {
               if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
               if (value.Value != null && value.Value.GetType() == structType) return value.Value;
               return (MethodResult<object>)ConvertException(value.Value, structType);
             };
    }

    /// <summary>
    /// True for the two typed-value classes, or when the value-type table knows the class.
    /// </summary>
    protected static bool IsSimpleClassType([NotNull] Type classType) { return classType == typeof(Parameters.ITypedValue) || classType == typeof(Parameters.TypedValue) || Parameters.ValueTypeInfo.TypeFor(classType) != Parameters.ValueTypes.Undefined; }

    [NotNull]
    protected virtual PropertyBuilder GetClassPropertyBuilder([NotNull] Type classType)
    {
      // Typed values are written as their raw inner value, or null, rather than as the wrapper
      // object. Every other class is stored as the reference itself.
      if (classType == typeof(Parameters.ITypedValue) || classType == typeof(Parameters.TypedValue)) return _classTypedValueBag ?? (_classTypedValueBag = item => ((Parameters.ITypedValue)item)?.Value);
      return _classSimpleBag ?? (_classSimpleBag = item => item);
    }

    [NotNull]
    protected virtual PropertyParser GetClassPropertyParser([NotNull] Type classType)
    {
      if (classType == typeof(string)) return StringPropertyParser;
      if (classType == typeof(Uri)) return UriPropertyParser;
      if (classType == typeof(MultiLingualText)) return MlTextPropertyParser;
      if (classType == typeof(System.Xml.Linq.XElement)) return XElementPropertyParser;
      if (classType == typeof(Parameters.ITypedValue)) return ITypedValuePropertyParser;
      if (classType == typeof(Parameters.TypedValue)) return TypedValuePropertyParser;
      if (classType == typeof(Parameters.CustomizedReference)) return CustomizedReferencePropertyParser;

      return value =>
             {
               if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
               if (value.Value == null || classType.IsInstanceOfType(value.Value)) return value.Value;
               return (MethodResult<object>)ConvertException(value.Value, classType);
             };
    }

    /// <summary>
    /// Matches both the generic interface and the generic class, so either property shape gets the
    /// inner-type handling.
    /// </summary>
    private static bool IsTypedValueType([NotNull] Type type) { return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Parameters.ITypedValue<>) || type.GetGenericTypeDefinition() == typeof(Parameters.TypedValue<>)); }

    [NotNull]
    protected virtual PropertyBuilder GetTypedValuePropertyBuilder([NotNull] Type valueType)
    {
      var valueBuilder = GetPropertyBuilder(valueType);
      return value =>
             {
               var tvVal = (Parameters.ITypedValue)value;
               return valueBuilder(tvVal?.Value);
             };
    }

    [NotNull]
    protected virtual PropertyParser GetTypedValuePropertyParser([NotNull] Type valueType)
    {
      var propertyParser  = GetPropertyParser(valueType);
      // Resolved once per property when the parser is built, not on every parse.
      var valueTypeInfo   = Parameters.ValueTypeInfo.For(Parameters.ValueTypeInfo.TypeFor(valueType));
      var castTypedValue = GetCastTypedValueTo(valueType);
      return value =>
             {
               if (!value.HasValue) return (MethodResult<object>)new KeyNotFoundException();
               var result = propertyParser(value);
               if (result.IsSuccess) return castTypedValue(result.Value, valueTypeInfo);
               return result;
             };
    }

    [NotNull]
    private static Func<object, Parameters.IValueTypeInfo, object> GetCastTypedValueTo([NotNull] Type valueType) { return CastTypedValueToMethodInfo.Create<Func<object, Parameters.IValueTypeInfo, object>>(new[] { valueType }); }

    /// <summary>
    /// Builds a fresh TypedValue&lt;T&gt; for the value type and assigns the parsed value, cast to
    /// T.
    /// </summary>
    [NotNull]
    private static object CastTypedValueTo<T>(object value, Parameters.IValueTypeInfo vti) => new Parameters.TypedValue<T>(vti) { Value = (T)value };

    /// <summary>
    /// Chains the post-parse step after the existing parser. A failure from the inner parser is
    /// returned before the post-parse step runs.
    /// </summary>
    protected virtual void TryAddPostParse([NotNull] ref PropertyParser parser, [NotNull] PropertyInfo property)
    {
      var postParse = TryGetPostParse(property);
      if (postParse == null) return;
      var innerPars = parser;
      parser = value =>
               {
                 var result = innerPars(value);
                 if (!result.IsSuccess) return result;
                 return postParse(result.Value);
               };
    }

    /// <summary>
    /// Only generic typed-value properties and CustomizedReference properties, bare or in Maybe,
    /// get a post-parse step; all others keep the parser as it is.
    /// </summary>
    protected virtual Func<object, object> TryGetPostParse(PropertyInfo property)
    {
      if (IsTypedValueType(property.PropertyType)) return TryGetTypedValuePostParse(property);
      if (property.PropertyType == typeof(Parameters.CustomizedReference) || property.PropertyType == typeof(Maybe<Parameters.CustomizedReference>)) return TryGetCustomizedReferencePostParse(property);
      return null;
    }

    /// <summary>
    /// Returns an ICloneable value's Clone result, or otherwise copies into a new typed value. The
    /// property's value-type attribute, when present, overrides the incoming value's own type in
    /// that copy.
    /// </summary>
    protected virtual Func<object, object> TryGetTypedValuePostParse(PropertyInfo property)
    {
      if (!IsTypedValueType(property.PropertyType)) return null;
      var valueAttr = property.GetCustomAttribute<Parameters.NbValueTypeAttribute>();
      return val =>
             {
               if (val == null) return null;
               var typedValue = (Parameters.ITypedValue)val;
               if (typedValue is ICloneable i) return i.Clone();
               var retVal = Parameters.TypedValue.New(valueAttr?.Type ?? typedValue.Type);
               retVal.Value = typedValue.Value;
               return retVal;
             };
    }

    /// <summary>
    /// When the property's value-type attribute names a different type than the incoming reference,
    /// a new reference is built with that type and the same value, and every entry is copied.
    /// Otherwise the reference is cloned.
    /// </summary>
    protected virtual Func<object, object> TryGetCustomizedReferencePostParse(PropertyInfo property)
    {
      if (property.PropertyType != typeof(Parameters.CustomizedReference) && property.PropertyType != typeof(Maybe<Parameters.CustomizedReference>)) return null;
      var valueAttr = property.GetCustomAttribute<Parameters.NbValueTypeAttribute>();
      return val =>
             {
               if (val == null) return null;
               // For Maybe properties the parsed value is a boxed Maybe of the reference, so the
               // same rule is applied inside it through Select, which keeps the Maybe shape.
               if (val is IMaybe<Parameters.CustomizedReference> maybeCr) return maybeCr.Select(crVal =>
                                                                                                {
                                                                                                  if (crVal == null) return null;
                                                                                                  if (valueAttr != null && valueAttr.Type != crVal.Reference.Type)
                                                                                                  {
                                                                                                    var retVal = new Parameters.CustomizedReference(Parameters.TypedValue.New(valueAttr.Type, crVal.Reference.Value));
                                                                                                    foreach (var kvp in crVal) retVal.Add(kvp.Key, kvp.Value);
                                                                                                    return retVal;
                                                                                                  }
                                                                                                  else
                                                                                                  {
                                                                                                    return (Parameters.CustomizedReference)crVal.Clone();
                                                                                                  }
                                                                                                });
               if (val is Parameters.CustomizedReference cr)
               {
                 if (valueAttr != null && valueAttr.Type != cr.Reference.Type)
                 {
                   var retVal = new Parameters.CustomizedReference(Parameters.TypedValue.New(valueAttr.Type, cr.Reference.Value));
                   foreach (var kvp in cr) retVal.Add(kvp.Key, kvp.Value);
                   return retVal;
                 }
                 else
                 {
                   return cr.Clone();
                 }
               }

               // Values of any other shape are passed through unchanged.
               return val;
             };
    }

    [NotNull]
    protected static Exception ConvertException([CanBeNull] object actualValue, [NotNull] Type expectedType) { return new InvalidCastException(string.Format("Can't convert from `{0}` to '{1}'.", actualValue, expectedType)); }

    [NotNull]
    protected static Exception ConvertException([CanBeNull] object actualValue, [NotNull] Type expectedType, [NotNull] Exception exception) { return new InvalidCastException(string.Format("Can't convert from `{0}` to '{1}'. reason: ", actualValue, expectedType) + (exception?.ToString())); }
  }
}
