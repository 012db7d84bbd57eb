/*
 * Carries optional request arguments as typed objects and turns them into query-style name/value
 * pairs and back. Each argument object is stored once per type; RegisterMappings links it either
 * as a provider that handles keys itself, or through its public read/write Maybe<> properties,
 * indexed by property name. Write and Build read those mappings and providers into a
 * NameValueCollection, and Parse pushes incoming values through TryParseValue into the same
 * objects. An object reaches Write and Parse only if it was added through a constructor or Set,
 * since that is where its mappings are registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net
{
  public sealed class OptionalArguments
  {
    /// <summary>
    /// One argument object per type; the mappings and providers below keep references to these same
    /// instances.
    /// </summary>
    private readonly TypeDictionary<object> _items = new TypeDictionary<object>();
    private readonly HashSet<IOptArgsProvider> _providers = new HashSet<IOptArgsProvider>();
    /// <summary>
    /// Property name to every mapped property with that name, compared case-insensitively, so two
    /// argument types that both expose a Maybe&lt;&gt; property such as "Skip" share one key and
    /// are both read and written.
    /// </summary>
    private readonly Dictionary<string, List<MappingInfo>> _fieldMappings = new Dictionary<string, List<MappingInfo>>(StringComparer.InvariantCultureIgnoreCase);

    public OptionalArguments()
    {
    }

    /// <summary>
    /// Creates each attribute's Type with its parameterless constructor and registers mappings only
    /// when _items.Add reports true, so a repeated type adds no second set of mappings.
    /// </summary>
    public OptionalArguments(IEnumerable<OptArgsAttribute> attributes)
    {
      foreach (var attribute in attributes)
      {
        var value = Activator.CreateInstance(attribute.Type);
        if (_items.Add(attribute.Type, value))
          RegisterMappings(attribute.Type, value);
      }
    }

    public bool Set<TArgType>([NotNull] TArgType value)
    {
      // When _items.Add reports false, nothing is registered and the call returns false.
      if (!_items.Add(value)) return false;
      RegisterMappings(typeof(TArgType), value);
      return true;
    }

    public void Set<TArgType>([NotNull] Action<TArgType> update)
    {
      // The factory runs only when no instance of TArgType is stored yet, so mappings are
      // registered once and later calls just apply update to the stored object.
      var value = _items.GetOrAdd(() =>
      {
        var instance = Activator.CreateInstance<TArgType>();
        RegisterMappings(typeof(TArgType), instance);
        return instance;
      });
      update(value);
    }

    public TArgType Get<TArgType>()
    {
      return _items.Get<TArgType>();
    }

    public bool TryGet<TArgType>(out TArgType value)
    {
      return _items.TryGet(out value);
    }

    [NotNull]
    public NameValueCollection Build()
    {
      var values = new NameValueCollection();
      Write(values);
      return values;
    }

    public void Write([NotNull] NameValueCollection data)
    {
      // NameValueCollection.Set replaces earlier values, so when several mappings share a key the
      // last one written wins, and provider values written afterwards replace field values with
      // the same key.
      foreach (var mappings in _fieldMappings)
        foreach (var mapping in mappings.Value)
          foreach (var value in mapping.GetValues())
            data.Set(mappings.Key, value);

      foreach (var provider in _providers)
        foreach (var value in provider.GetValues())
          data.Set(value.Key, value.Value);
    }

    public void Parse([NotNull] NameValueCollection data)
    {
      foreach (var key in data.AllKeys)
      {
        List<MappingInfo> mappings;
        // A key with no mapping is skipped only when there are also no providers, because any
        // provider may claim an arbitrary key by its prefix.
        if (!_fieldMappings.TryGetValue(key, out mappings) && _providers.Count == 0)
          continue;

        // Blank and whitespace values are dropped; an all-blank key yields an empty array, which
        // TryParseValue rejects, so the target keeps its old value.
        var values = data.GetValues(key)?.Where(v => !string.IsNullOrWhiteSpace(v)).ToArray();

        if (mappings != null)
          foreach (var mapping in mappings)
            mapping.SetValues(values);

        foreach (var provider in _providers)
          provider.SetValues(key, values);
      }
    }

    internal static bool TryParseValue<T>(string[] values, out T value)
    {
      object parsedValue;
      // Boxes through the Type-based overload and unboxes to T; on failure value is default(T).
      if (TryParseValue(values, typeof (T), out parsedValue))
      {
        value = (T) parsedValue;
        return true;
      }

      value = default (T);
      return false;
    }

    /// <summary>
    /// Only values[0] is used. Null or empty input returns false before the type check, so an
    /// unsupported type throws NotSupportedException only when there is a value to parse. Every
    /// listed type except string can fail to parse; TimeSpan is parsed with the invariant culture
    /// and the others with the current culture. Example: values {"25", "30"} with int yields 25.
    /// </summary>
    internal static bool TryParseValue(string[] values, Type targetType, out object value)
    {
      value = null;
      if (values == null || values.Length == 0)
        return false;

      if (targetType == typeof (Guid) || targetType == typeof (Guid?))
      {
        Guid parsedValue;
        if (Guid.TryParse(values[0], out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else if (targetType == typeof (int) || targetType == typeof (int?))
      {
        int parsedValue;
        if (int.TryParse(values[0], out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else if (targetType == typeof (long) || targetType == typeof (long?))
      {
        long parsedValue;
        if (long.TryParse(values[0], out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else if (targetType == typeof (string))
      {
        value = values[0];
        return true;
      }
      else if (targetType == typeof (bool))
      {
        bool parsedValue;
        if (bool.TryParse(values[0], out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else if (targetType == typeof (DateTime) || targetType == typeof (DateTime?))
      {
        DateTime parsedValue;
        if (DateTime.TryParse(values[0], out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else if (targetType == typeof (TimeSpan) || targetType == typeof (TimeSpan?))
      {
        TimeSpan parsedValue;
        if (TimeSpan.TryParse(values[0], CultureInfo.InvariantCulture, out parsedValue))
        {
          value = parsedValue;
          return true;
        }
      }
      else
        throw new NotSupportedException(string.Format("The type {0} is not yet supported in optional arguments", targetType));

      return false;
    }

    private void RegisterMappings(Type type, object instance)
    {
      // A provider handles its own keys, so none of its properties are mapped.
      var provider = instance as IOptArgsProvider;
      if (provider != null)
      {
        _providers.Add(provider);
        return;
      }

      // Only public instance properties that can be both read and written and are declared as
      // Maybe<X> are mapped, with X as the parse target; for example Paging.Take maps key "Take"
      // to int.
      var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
      foreach (var propertyInfo in properties)
      {
        if (!propertyInfo.CanWrite || !propertyInfo.CanRead)
          continue;

        if (!propertyInfo.PropertyType.IsGenericType)
          continue;

        if (propertyInfo.PropertyType.GetGenericTypeDefinition() != typeof (Maybe<>))
          continue;

        _fieldMappings
          .GetOrAdd(propertyInfo.Name, _ => new List<MappingInfo>())
          .Add(new MappingInfo(propertyInfo, instance, propertyInfo.PropertyType.GenericTypeArguments[0]));
      }
    }

    /// <summary>
    /// Binds one Maybe&lt;&gt; property of one argument instance to its query key.
    /// </summary>
    private class MappingInfo
    {
      private readonly PropertyInfo _property;
      private readonly object _instance;
      private readonly Type _targetType;

      public MappingInfo(PropertyInfo property, object instance, Type targetType)
      {
        _property = property;
        _instance = instance;
        _targetType = targetType;
      }

      public void SetValues(string[] values)
      {
        object value;
        if (TryParseValue(values, _targetType, out value))
        {
          // Builds the Maybe<> value through its constructor that takes the parsed value; a failed
          // parse leaves the property unchanged.
          var setValue = Activator.CreateInstance(_property.PropertyType, value);
          _property.SetValue(_instance, setValue);
        }
      }

      public IEnumerable<string> GetValues()
      {
        // Yields at most one string and yields nothing when the property holds no value.
        var property = _property.GetValue(_instance) as IUntypedMaybe;
        if (property?.HasValue != true)
          yield break;

        yield return property.Value?.ToString();
      }
    }

    /// <summary>
    /// Provider for a single field whose name is carried in the key after the prefix and a dot.
    /// With prefix "Sort", key "Sort.Date" sets FieldName to "Date", and Write emits that key
    /// again. The prefix test here uses string.StartsWith with no comparison argument.
    /// </summary>
    public abstract class DynamicNamedField<T> : IOptArgsProvider
    {
      private readonly string _prefix;

      protected DynamicNamedField([NotNull] string prefix)
      {
        _prefix = prefix + ".";
      }

      public string FieldName { get; set; }
      public Maybe<T> Value { get; set; }

      public void SetValues(string key, string[] values)
      {
        if (!key.StartsWith(_prefix))
          return;

        // FieldName is taken even if the value then fails to parse; when several keys match, the
        // last one seen sets it.
        FieldName = key.Substring(_prefix.Length);
        T value;
        if (TryParseValue(values, out value))
          Value = value;
      }

      public IEnumerable<KeyValuePair<string, string>> GetValues()
      {
        if (!Value.HasValue)
          yield break;

        yield return new KeyValuePair<string, string>(_prefix + FieldName, Value.Value.ToString());
      }
    }

    /// <summary>
    /// Provider that keeps every "prefix.name" key as a dictionary entry; both the prefix test and
    /// the entry names ignore case. With prefix "User", key "user.Id" is stored under "Id".
    /// </summary>
    public abstract class DynamicNamedFields<T> : Dictionary<string, T>, IOptArgsProvider
    {
      private readonly string _prefix;

      protected DynamicNamedFields([NotNull] string prefix) : base(StringComparer.InvariantCultureIgnoreCase)
      {
        _prefix = prefix + ".";
      }

      public void SetValues(string key, string[] values)
      {
        if (!key.StartsWith(_prefix, StringComparison.InvariantCultureIgnoreCase))
          return;

        var fieldName = key.Substring(_prefix.Length);
        SetFieldValue(fieldName, values);
      }

      /// <summary>
      /// Overridable per-field hook; values that fail to parse add no entry and leave an existing
      /// entry as it was.
      /// </summary>
      protected virtual void SetFieldValue([NotNull] string field, string[] values)
      {
        T value;
        if (TryParseValue(values, out value))
          this[field] = value;
      }

      public virtual IEnumerable<KeyValuePair<string, string>> GetValues()
      {
        foreach (var kvp in this)
          yield return new KeyValuePair<string, string>(_prefix + kvp.Key, kvp.Value.ToString());
      }
    }

    public interface IOptArgsProvider
    {
      void SetValues(string key, string[] values);
      IEnumerable<KeyValuePair<string, string>> GetValues();
    }

    /// <summary>
    /// Skip falls back to 0 and Take to int.MaxValue, so an unset Take places no limit.
    /// </summary>
    public sealed class Paging
    {
      public Maybe<int> Skip { get; set; }
      public Maybe<int> Take { get; set; }

      internal bool IsSet => Skip.HasValue || Take.HasValue;
      internal int SkipValue => Skip.OrElse(0);
      internal int TakeValue => Take.OrElse(int.MaxValue);
    }

    public sealed class Period
    {
      public Maybe<DateTime> From { get; set; }
      public Maybe<DateTime> To { get; set; }

      /// <summary>
      /// Either bound alone counts as set; a missing To falls back to DateTime.MaxValue, leaving
      /// the period open-ended.
      /// </summary>
      public bool IsSet => From.HasValue || To.HasValue;
      public DateTime FromValue => From.GetValueOrDefault();
      public DateTime ToValue => To.OrElse(DateTime.MaxValue);

      public MiroNor.Common.Period ToPeriod()
      {
        return new MiroNor.Common.Period(FromValue, ToValue);
      }
    }

    public sealed class Sorting
    {
      public Maybe<string> OrderBy { get; set; }
      public Maybe<bool> OrderDescending { get; set; }

      internal bool IsSet => OrderBy.HasValue || OrderDescending.HasValue;
      internal string OrderByValue => OrderBy.OrElse("");
      internal bool OrderDescendingValue => OrderDescending.OrElse(false);
    }

    public sealed class Filtering
    {
      public Maybe<string> FilterField { get; set; }
      public Maybe<string> FilterPattern { get; set; }

      /// <summary>
      /// Needs both the field and the pattern, unlike the other argument types, which count as set
      /// when any member has a value.
      /// </summary>
      internal bool IsSet => FilterField.HasValue && FilterPattern.HasValue;
      internal string FilterFieldValue => FilterField.OrElse("");
      internal string FilterPatternValue => FilterPattern.OrElse("");
    }

    /// <summary>
    /// Keeps user fields as strings under the "User." prefix; Id and UserName are typed views over
    /// the "Id" and "UserName" entries.
    /// </summary>
    public sealed class UserInfo : DynamicNamedFields<string>
    {
      public UserInfo() : base("User")
      {
      }

      public Maybe<Guid> Id
      {
        get
        {
          string value;
          // A stored value that is missing or is not a valid Guid both read as Nothing.
          if (!TryGetValue(nameof(Id), out value))
            return Maybe<Guid>.Nothing;

          Guid parsedValue;
          if (Guid.TryParse(value, out parsedValue))
            return parsedValue;
          
          return Maybe<Guid>.Nothing;
        }
        set
        {
          // Assigning Nothing removes the entry, so Write no longer emits "User.Id".
          if (value.HasValue)
            this[nameof(Id)] = value.Value.ToString();
          else
            Remove(nameof(Id));
        }
      }

      public Maybe<string> UserName
      {
        get
        {
          string value;
          if (!TryGetValue(nameof(UserName), out value))
            return Maybe<string>.Nothing;

          return value;
        }
        set
        {
          // Nothing, or a value holding null, removes the entry instead of storing it.
          if (value.HasValue && value.Value != null)
            this[nameof(UserName)] = value.Value.ToString();
          else
            Remove(nameof(UserName));
        }
      }
    }
  }
}
