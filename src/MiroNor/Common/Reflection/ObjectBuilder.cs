/*
 * Converts objects into case-insensitive, string-keyed dictionaries and parses such dictionaries
 * back into objects by reflection, specializing the per-type property builders and parsers that
 * ObjectBuilderBase requests. Every static Build, Parse and TryParse entry point goes through the
 * single private Instance: Build hands the object to WriteDictionary, while TryParse creates the
 * target with Activator.CreateInstance, fills it through TryReadDictionary and then runs
 * OnAfterParse. For each property type the overrides choose, in this order, the base handling for
 * simple types, a dictionary handler, a list handler, or a nested complex-type handler obtained
 * through GetOrAddDictionaryWriter or GetOrAddDictionaryReader. Typed collection handlers come
 * from cached open generic methods closed over the element type at runtime. A per-thread stack of
 * types being set up defers the writer or reader lookup for a type that is reached again while its
 * own handler is still being created.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable PossibleMultipleEnumeration
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace MiroNor.Common.Reflection
{
  /// <summary>
  /// The constructor is private, so Instance is the only object of this class, and the overrides
  /// below reach callers only through the static methods.
  /// </summary>
  public sealed class ObjectBuilder : ObjectBuilderBase
  {
    /// <summary>
    /// Holds the types whose complex builder or parser is being created on the current thread,
    /// innermost on top. Because of ThreadStatic, each thread sees its own stack, and the field
    /// starts out null on every thread, so ComplexTypeStack creates the stack on first use.
    /// </summary>
    [ThreadStatic]
    private static Stack<Type> _complexTypeStack;

    /// <summary>
    /// This is the single instance that every static entry point uses to reach the overrides below.
    /// </summary>
    [NotNull]
    private static readonly ObjectBuilder Instance = new ObjectBuilder();

    /// <summary>
    /// Building a delegate to the int instantiation yields the MethodInfo without a lookup by name.
    /// GetGenericMethodDefinition then reopens it, and GetDictionaryPropertyBuilder calls
    /// MakeGenericMethod on it with the value type found at runtime; the other three fields work
    /// the same way.
    /// </summary>
    [NotNull]
    private static readonly MethodInfo GetDictionaryPropertyBuilderMethodInfo = new Func<PropertyBuilder, PropertyBuilder>(GetDictionaryPropertyBuilder<int>).Method.GetGenericMethodDefinition();

    [NotNull]
    private static readonly MethodInfo GetDictionaryPropertyParserMethodInfo = new Func<Type, PropertyParser, PropertyParser>(GetDictionaryPropertyParser<int>).Method.GetGenericMethodDefinition();

    [NotNull]
    private static readonly MethodInfo GetListPropertyBuilderMethodInfo = new Func<PropertyBuilder, PropertyBuilder>(GetListPropertyBuilder<int>).Method.GetGenericMethodDefinition();

    [NotNull]
    private static readonly MethodInfo GetListPropertyParserMethodInfo = new Func<Type, PropertyParser, PropertyParser>(GetListPropertyParser<int>).Method.GetGenericMethodDefinition();

    private ObjectBuilder()
    {
    }

    /// <summary>
    /// Uses the runtime type of the object. A null argument passes a null type to the
    /// three-argument overload, which throws ArgumentNullException for propertyObject; Type
    /// implements IReflect, so that overload accepts the type.
    /// </summary>
    [NotNull]
    public static IDictionary<string, object> Build([NotNull] object propertyObject)
    {
      return Build(propertyObject, propertyObject?.GetType());
    }

    /// <summary>
    /// Passes typeof(TPropertyObject), the compile-time type, rather than the object's runtime
    /// type.
    /// </summary>
    [NotNull]
    public static Dictionary<string, object> Build<TPropertyObject>(
      [NotNull] TPropertyObject propertyObject)
    {
      return Build(propertyObject, typeof(TPropertyObject));
    }

    [NotNull]
    public static Dictionary<string, object> Build<TPropertyObject>(
      [NotNull] TPropertyObject propertyObject,
      [NotNull] IReflect type)
    {
      // Only the object is checked here; type is handed to WriteDictionary as given.
      if (propertyObject == null) throw new ArgumentNullException(nameof(propertyObject));

      // With OrdinalIgnoreCase, keys that differ only in case, such as Name and name, address the
      // same entry.
      var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

      // WriteDictionary fills the dictionary created above in place, and that same instance is
      // returned.
      Instance.WriteDictionary(propertyObject, dictionary, type);

      return dictionary;
    }

    /// <summary>
    /// Unwraps the result of TryParse through Value; what Value does on a failed result is
    /// determined by MethodResult.
    /// </summary>
    [NotNull]
    public static TObject Parse<TObject>([NotNull] IDictionary<string, object> dictionary)
      where TObject : new()
    {
      return TryParse<TObject>(dictionary).Value;
    }

    /// <summary>
    /// The unused optional parameter only affects overload resolution. A Dictionary&lt;string,
    /// object&gt; implements both IDictionary and IReadOnlyDictionary, and C# prefers the candidate
    /// that needs no default argument, so such calls bind to the IDictionary overload instead of
    /// being ambiguous.
    /// </summary>
    [NotNull]
    public static TObject Parse<TObject>(
      [NotNull] IReadOnlyDictionary<string, object> dictionary,
      [UsedImplicitly] object ignored = null)
      where TObject : new()
    {
      return TryParse<TObject>(dictionary).Value;
    }

    /// <summary>
    /// Unlike the generic overloads, this one has no new() constraint, so a type without a public
    /// parameterless constructor only fails when TryParse calls Activator.CreateInstance.
    /// </summary>
    public static object Parse(
      [NotNull] Type type,
      [NotNull] IDictionary<string, object> dictionary)
    {
      return TryParse(type, dictionary).Value;
    }

    /// <summary>
    /// Uses the same optional-parameter tie-break as the read-only Parse&lt;TObject&gt; overload.
    /// </summary>
    public static object Parse(
      [NotNull] Type type,
      [NotNull] IReadOnlyDictionary<string, object> dictionary,
      [UsedImplicitly] object ignored = null)
    {
      return TryParse(type, dictionary).Value;
    }

    /// <summary>
    /// Parses as typeof(TObject) and converts the object result with Cast. The new() constraint
    /// ensures that the Activator.CreateInstance call in the non-generic TryParse can construct the
    /// type.
    /// </summary>
    public static MethodResult<TObject> TryParse<TObject>([NotNull] IDictionary<string, object> dictionary)
      where TObject : new()
    {
      return TryParse(typeof(TObject), dictionary).Cast<TObject>();
    }

    /// <summary>
    /// The ignored parameter keeps calls with a Dictionary&lt;string, object&gt; bound to the
    /// IDictionary overload.
    /// </summary>
    public static MethodResult<TObject> TryParse<TObject>(
      [NotNull] IReadOnlyDictionary<string, object> dictionary,
      [UsedImplicitly] object ignored = null)
      where TObject : new()
    {
      return TryParse(typeof(TObject), dictionary).Cast<TObject>();
    }

    public static MethodResult<object> TryParse(
      [NotNull] Type type,
      [NotNull] IDictionary<string, object> dictionary)
    {
      // Only the dictionary is checked; a null type makes Activator.CreateInstance throw instead.
      if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

      // A value type comes back boxed. The instance is passed by ref so that the reader may
      // replace the reference it holds.
      var result = Activator.CreateInstance(type);

      // C# evaluates the chain left to right, so Select(result) reads result only after
      // TryReadDictionary has returned and sees any replaced reference. Do then calls OnAfterParse
      // when the object implements IPostParseProcessing.
      return Instance.
        TryReadDictionary(dictionary, ref result, type).
        Select(result).
        Do(result_ => (result_ as IPostParseProcessing)?.OnAfterParse());
    }

    /// <summary>
    /// This is the read-only twin of the overload above; the optional parameter again only steers
    /// overload resolution.
    /// </summary>
    public static MethodResult<object> TryParse(
      [NotNull] Type type,
      [NotNull] IReadOnlyDictionary<string, object> dictionary,
      [UsedImplicitly] object ignored = null)
    {
      if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));

      var result = Activator.CreateInstance(type);

      return Instance.
        TryReadDictionary(dictionary, ref result, type).
        Select(result).
        Do(result_ => (result_ as IPostParseProcessing)?.OnAfterParse());
    }

    #region Specialization Helpers

    /// <summary>Applies <see cref="IgnoreAttribute"/> if it's presented on property.</summary>
    protected override bool ShouldExcludeProperty([NotNull] PropertyInfo property)
    {
      return property.IsDefined(typeof(IgnoreAttribute), inherit: true);
    }

    /// <summary>Applies <see cref="KeyAttribute"/> if it's presented on property.</summary>
    [NotNull]
    protected override string GetKey([NotNull] PropertyInfo property)
    {
      // When the property has no KeyAttribute, or its Key is null, FirstOrDefault yields null and
      // the base key is used.
      return (
          from ka in property.GetCustomAttributes(inherit: true).OfType<KeyAttribute>()
          select ka.Key).
        FirstOrDefault()
        ?? base.GetKey(property);
    }

    #endregion Specialization Helpers

    /// <exception cref="ArgumentNullException"><paramref name="structType"/> is null.</exception>
    [NotNull]
    protected override PropertyBuilder GetStructPropertyBuilder([NotNull] Type structType)
    {
      // Structs that the base does not treat as simple are written as a nested dictionary, just
      // like complex classes.
      if (IsSimpleStructType(structType))
      {
        return base.GetStructPropertyBuilder(structType);
      }

      return GetComplexPropertyBuilder(structType);
    }

    /// <exception cref="ArgumentNullException"><paramref name="classType"/> is null.</exception>
    [NotNull]
    protected override PropertyBuilder GetClassPropertyBuilder([NotNull] Type classType)
    {
      if (IsSimpleClassType(classType))
      {
        return base.GetClassPropertyBuilder(classType);
      }

      // The dictionary test has to come before the list test. IEnumerable, ICollection and
      // IReadOnlyCollection of KeyValuePair satisfy both, so IEnumerable<KeyValuePair<string,
      // int>> is written as a nested dictionary rather than a list of pairs.
      if (IsDictionaryType(classType, out var keyType, out var valueType))
      {
        return GetDictionaryPropertyBuilder(classType, keyType, valueType);
      }

      if (IsListType(classType, out valueType))
      {
        return GetListPropertyBuilder(classType, valueType);
      }

      return GetComplexPropertyBuilder(classType);
    }

    /// <exception cref="ArgumentNullException"><paramref name="structType"/> is null.</exception>
    [NotNull]
    protected override PropertyParser GetStructPropertyParser([NotNull] Type structType)
    {
      if (IsSimpleStructType(structType))
      {
        return base.GetStructPropertyParser(structType);
      }

      // No constructor check is needed here, because Activator.CreateInstance can always create a
      // default value of a struct.
      return GetComplexStructPropertyParser(structType);
    }

    /// <exception cref="ArgumentNullException"><paramref name="classType"/> is null.</exception>
    [NotNull]
    protected override PropertyParser GetClassPropertyParser([NotNull] Type classType)
    {
      if (IsSimpleClassType(classType))
      {
        return base.GetClassPropertyParser(classType);
      }

      if (IsDictionaryType(classType, out var keyType, out var valueType))
      {
        return GetDictionaryPropertyParser(classType, keyType, valueType);
      }

      if (IsListType(classType, out valueType))
      {
        return GetListPropertyParser(classType, valueType);
      }

      // TryParseDictionary creates instances with Activator.CreateInstance(type), which needs a
      // public parameterless constructor. Classes without one keep the base parser instead.
      if (classType.GetConstructor(Type.EmptyTypes) == null)
      {
        return base.GetClassPropertyParser(classType);
      }

      return GetComplexClassPropertyParser(classType);
    }

    #region Dictionaries and Lists

    /// <summary>
    /// Matches by exact generic definition, so non-generic types, other dictionary classes and
    /// subclasses of Dictionary return false. For example, IReadOnlyDictionary&lt;string, int&gt;
    /// gives key string and value int.
    /// </summary>
    [ContractAnnotation("=>true, keyType:notnull;   =>false, keyType:null")]
    [ContractAnnotation("=>true, valueType:notnull; =>false, valueType:null")]
    private static bool IsDictionaryType([NotNull] Type type, out Type keyType, out Type valueType)
    {
      if (type.IsGenericType)
      {
        var genericTypeDefinition = type.GetGenericTypeDefinition();

        if (genericTypeDefinition == typeof(Dictionary<,>)
            || genericTypeDefinition == typeof(ReadOnlyDictionary<,>)
            || genericTypeDefinition == typeof(IReadOnlyDictionary<,>)
            || genericTypeDefinition == typeof(IDictionary<,>))
        {
          var args = type.GetGenericArguments();

          keyType = args[0];
          valueType = args[1];
          return true;
        }
        else if (genericTypeDefinition == typeof(IEnumerable<>)
                 || genericTypeDefinition == typeof(IReadOnlyCollection<>)
                 || genericTypeDefinition == typeof(ICollection<>))
        {
          // The three collection interfaces count as dictionaries only when their element is a
          // KeyValuePair. ICollection<KeyValuePair<string, long>> gives key string and value long,
          // while ICollection<string> falls through to false.
          var arg0 = type.GetGenericArguments()[0];
          if (arg0.IsGenericType && arg0.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
          {
            var args = arg0.GetGenericArguments();

            keyType = args[0];
            valueType = args[1];
            return true;
          }
        }
      }

      keyType = null;
      valueType = null;
      return false;
    }

    /// <exception cref="ArgumentException"><paramref name="keyType"/> is not string.</exception>
    [NotNull]
    private PropertyBuilder GetDictionaryPropertyBuilder(
      [NotNull] Type dictionaryType,
      [NotNull] Type keyType,
      [NotNull] Type valueType)
    {
      // This check runs when the builder is created, so a key type such as int fails while the
      // property's handling is being set up, before any value is written.
      if (keyType != typeof(string))
      {
        throw new ArgumentException("Only `String` is supported as Dictionary key type.");
      }

      // When values are object, the dictionary is copied with no per-value conversion.
      if (valueType == typeof(object))
      {
        return CopyDictionary;
      }

      // The value builder is resolved once here and captured by the generic closure, so it is not
      // looked up again for each value.
      var valueBuilder = GetPropertyBuilder(valueType);

      // ReSharper disable once PossibleNullReferenceException
      return (PropertyBuilder)GetDictionaryPropertyBuilderMethodInfo
        .MakeGenericMethod(valueType)
        .Invoke(null, new object[] { valueBuilder });
    }

    /// <summary>
    /// An instance whose exact type is Dictionary&lt;string, object&gt; or
    /// ReadOnlyDictionary&lt;string, object&gt; is returned as the same object, keeping whatever
    /// key comparer it already had. Any other value, including a subclass of those types, is copied
    /// into a new case-insensitive dictionary.
    /// </summary>
    private static Maybe<object> CopyDictionary(object value)
    {
      if (value == null)
      {
        return null;
      }

      var valueType = value.GetType();

      if (valueType == typeof(Dictionary<string, object>)
          || valueType == typeof(ReadOnlyDictionary<string, object>))
      {
        return value;
      }

      return ((IEnumerable<KeyValuePair<string, object>>)value).
        ToDictionary(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs every value through valueBuilder and drops values that build to nothing. Keys go
    /// through the case-insensitive indexer, so for input {"A": 1, "a": 2} the output holds one
    /// entry, holding the value built from 2.
    /// </summary>
    [NotNull]
    private static PropertyBuilder GetDictionaryPropertyBuilder<TValue>(
      [NotNull] PropertyBuilder valueBuilder)
    {
      return value =>
      {
        if (value == null)
        {
          return null;
        }

        var collection = (IEnumerable<KeyValuePair<string, TValue>>)value;
        var dictionary = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        foreach (var pair in collection)
        {
          var maybe = valueBuilder(pair.Value);

          if (maybe.HasValue)
          {
            dictionary[pair.Key] = maybe.Value;
          }
        }

        // Both an empty input and an input whose values all build to nothing end here, and the
        // whole property becomes Maybe.Nothing.
        if (dictionary.Count == 0)
        {
          return Maybe.Nothing;
        }

        return dictionary;
      };
    }

    /// <exception cref="ArgumentException"><paramref name="keyType"/> is not string.</exception>
    [NotNull]
    private PropertyParser GetDictionaryPropertyParser(
      [NotNull] Type dictionaryType,
      [NotNull] Type keyType,
      [NotNull] Type valueType)
    {
      // As with the builder, an unsupported key type fails when the parser is created, not during
      // parsing.
      if (keyType != typeof(string))
      {
        throw new ArgumentException("Only `String` is supported as Dictionary key type.");
      }

      if (valueType == typeof(object))
      {
        // Object-valued dictionaries are converted as containers only; their values are not
        // parsed.
        return CopyDictionaryParser(dictionaryType);
      }

      var valueParser = GetPropertyParser(valueType);

      // ReSharper disable once PossibleNullReferenceException
      return (PropertyParser)GetDictionaryPropertyParserMethodInfo
        .MakeGenericMethod(valueType)
        .Invoke(null, new object[] { dictionaryType, valueParser });
    }

    /// <summary>
    /// Chooses one conversion closure by exact comparison with the declared property type, so this
    /// test runs once rather than per value. In every closure GetValueOrDefault treats a missing
    /// key and a stored null alike, and both give a new empty container; acceptable instances are
    /// returned as they are, other key/value sequences are copied, and anything else goes to
    /// ConvertException.
    /// </summary>
    [NotNull]
    private static PropertyParser CopyDictionaryParser([NotNull] Type dictionaryType)
    {
      if (dictionaryType == typeof(IEnumerable<KeyValuePair<string, object>>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
          }

          if (input is IEnumerable<KeyValuePair<string, object>> result)
          {
            // Any sequence of KeyValuePair<string, object>, such as a List of pairs, is kept
            // without copying.
            return (object)result;
          }

          return ConvertException(input, dictionaryType);
        };
      }

      if (dictionaryType == typeof(ReadOnlyDictionary<string, object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            // This empty dictionary is created without a comparer, so unlike the other empty
            // results its lookups are case-sensitive.
            return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>());
          }

          // This test has to come before the IDictionary test, because ReadOnlyDictionary also
          // implements IDictionary and would otherwise be wrapped a second time.
          if (input is ReadOnlyDictionary<string, object>)
          {
            return input;
          }

          // ReadOnlyDictionary wraps the given IDictionary without copying it, so later changes to
          // the input show through the parsed property.
          if (input is IDictionary<string, object> result)
          {
            return new ReadOnlyDictionary<string, object>(result);
          }

          if (input is IEnumerable<KeyValuePair<string, object>> result_)
          {
            return new ReadOnlyDictionary<string, object>(
              result_.ToDictionary(StringComparer.OrdinalIgnoreCase));
          }

          return ConvertException(input, dictionaryType);
        };
      }

      if (dictionaryType == typeof(Dictionary<string, object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
          }

          if (input is Dictionary<string, object>)
          {
            return input;
          }

          if (input is IEnumerable<KeyValuePair<string, object>> result)
          {
            return result.ToDictionary(StringComparer.OrdinalIgnoreCase);
          }

          return ConvertException(input, dictionaryType);
        };
      }

      if (dictionaryType == typeof(IReadOnlyDictionary<string, object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>());
          }

          // A Dictionary<string, object> also satisfies this test and is returned unwrapped.
          if (input is IReadOnlyDictionary<string, object>)
          {
            return input;
          }

          if (input is IDictionary<string, object> result)
          {
            return new ReadOnlyDictionary<string, object>(result);
          }

          if (input is IEnumerable<KeyValuePair<string, object>> result_)
          {
            return new ReadOnlyDictionary<string, object>(
              result_.ToDictionary(StringComparer.OrdinalIgnoreCase));
          }

          return ConvertException(input, dictionaryType);
        };
      }

      if (dictionaryType == typeof(IDictionary<string, object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
          }

          // A ReadOnlyDictionary<string, object> satisfies this test too and is returned as it is.
          if (input is IDictionary<string, object>)
          {
            return input;
          }

          if (input is IEnumerable<KeyValuePair<string, object>> result)
          {
            return result.ToDictionary(StringComparer.OrdinalIgnoreCase);
          }

          return ConvertException(input, dictionaryType);
        };
      }

      // Handles the remaining declared types, such as ICollection<KeyValuePair<string, object>>.
      // The copy is a Dictionary<string, object>, which implements every collection interface that
      // IsDictionaryType accepts.
      return maybe =>
      {
        var input = maybe.GetValueOrDefault();
        if (input == null)
        {
          return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        if (dictionaryType.IsInstanceOfType(input))
        {
          return input;
        }

        if (input is IEnumerable<KeyValuePair<string, object>> result)
        {
          return result.ToDictionary(StringComparer.OrdinalIgnoreCase);
        }

        return ConvertException(input, dictionaryType);
      };
    }

    /// <summary>
    /// Unlike CopyDictionaryParser, here a missing key and a stored null differ. A missing key
    /// yields an empty dictionary, wrapped when the declared type is exactly
    /// ReadOnlyDictionary&lt;string, TValue&gt;, while a stored null is returned as null.
    /// </summary>
    [NotNull]
    private static PropertyParser GetDictionaryPropertyParser<TValue>(
      [NotNull] Type dictionaryType,
      [NotNull] PropertyParser valueParser)
    {
      return maybe =>
      {
        if (!maybe.HasValue)
        {
          var empty = new Dictionary<string, TValue>(StringComparer.OrdinalIgnoreCase);
          return dictionaryType == typeof(ReadOnlyDictionary<string, TValue>) ? (object)new ReadOnlyDictionary<string, TValue>(empty) : empty;
        }

        var input = maybe.GetValueOrDefault();
        // An input that already has the declared type is returned without re-parsing its values.
        if (input == null || dictionaryType.IsInstanceOfType(input))
        {
          return input;
        }

        // KeyValuePair is a struct and has no variance. A Dictionary<string, int> offered for an
        // IDictionary<string, long> property is therefore neither an instance of the declared type
        // nor a sequence of this type, and goes to ConvertException.
        var typedInput = input as IEnumerable<KeyValuePair<string, object>>;
        if (typedInput == null)
        {
          return ConvertException(input, dictionaryType);
        }

        var dictionary = new Dictionary<string, TValue>(StringComparer.OrdinalIgnoreCase);

        foreach (var pair in typedInput)
        {
          // The first value that fails stops the loop. Its failed result becomes the result for
          // the whole property, and the partly filled dictionary is dropped.
          var parsedResult = valueParser(pair.Value);

          if (!parsedResult.IsSuccess)
          {
            return parsedResult;
          }

          // Keys that differ only in case collapse into one entry, and the later value wins.
          dictionary[pair.Key] = (TValue)parsedResult.Value;
        }

        return dictionaryType == typeof(ReadOnlyDictionary<string, TValue>) ? (object)new ReadOnlyDictionary<string, TValue>(dictionary) : dictionary;
      };
    }

    /// <summary>
    /// Arrays are not generic types, so T[] returns false. IEnumerable&lt;&gt;,
    /// IReadOnlyCollection&lt;&gt; and ICollection&lt;&gt; also appear in IsDictionaryType, which
    /// is why callers test for dictionaries first.
    /// </summary>
    [ContractAnnotation("=>true, valueType:notnull; =>false, valueType:null")]
    private static bool IsListType([NotNull] Type type, out Type valueType)
    {
      if (type.IsGenericType)
      {
        var genericTypeDefinition = type.GetGenericTypeDefinition();

        if (genericTypeDefinition == typeof(List<>)
            || genericTypeDefinition == typeof(ReadOnlyCollection<>)
            || genericTypeDefinition == typeof(IReadOnlyList<>)
            || genericTypeDefinition == typeof(IReadOnlyCollection<>)
            || genericTypeDefinition == typeof(IEnumerable<>)
            || genericTypeDefinition == typeof(IList<>)
            || genericTypeDefinition == typeof(ICollection<>))
        {
          var args = type.GetGenericArguments();

          valueType = args[0];
          return true;
        }
      }

      valueType = null;
      return false;
    }

    [NotNull]
    private PropertyBuilder GetListPropertyBuilder([NotNull] Type listType, [NotNull] Type valueType)
    {
      // Object-element lists are copied as containers, without per-element building.
      if (valueType == typeof(object))
      {
        return CopyList;
      }

      var valueBuilder = GetPropertyBuilder(valueType);

      // ReSharper disable once PossibleNullReferenceException
      return (PropertyBuilder)GetListPropertyBuilderMethodInfo
        .MakeGenericMethod(valueType)
        .Invoke(null, new object[] { valueBuilder });
    }

    /// <summary>
    /// An instance whose exact type is List&lt;object&gt; or ReadOnlyCollection&lt;object&gt; is
    /// returned as the same object, and anything else is copied into a new List&lt;object&gt;. The
    /// cast holds for values of object-element properties through covariance; for example, a
    /// string[] stored in an IEnumerable&lt;object&gt; property becomes a List&lt;object&gt; of
    /// those strings.
    /// </summary>
    private static Maybe<object> CopyList(object value)
    {
      if (value == null)
      {
        return null;
      }

      var valueType = value.GetType();

      if (valueType == typeof(List<object>)
          || valueType == typeof(ReadOnlyCollection<object>))
      {
        return value;
      }

      // ReSharper disable once PossibleMultipleEnumeration
      return ((IEnumerable<object>)value).ToList();
    }

    /// <summary>
    /// Elements that build to nothing are dropped, so positions shift: for [a, b, c] where b yields
    /// nothing, the output is [a', c'] with two items.
    /// </summary>
    [NotNull]
    private static PropertyBuilder GetListPropertyBuilder<TValue>(
      [NotNull] PropertyBuilder valueBuilder)
    {
      return value =>
      {
        if (value == null)
        {
          return null;
        }

        var collection = (IEnumerable<TValue>)value;
        var list = new List<object>();

        foreach (var elem in collection)
        {
          var maybe = valueBuilder(elem);

          if (maybe.HasValue)
          {
            list.Add(maybe.Value);
          }
        }

        // An empty input, or one whose elements all build to nothing, makes the whole property
        // Maybe.Nothing.
        if (list.Count == 0)
        {
          return Maybe.Nothing;
        }

        return list;
      };
    }

    [NotNull]
    private PropertyParser GetListPropertyParser([NotNull] Type listType, [NotNull] Type valueType)
    {
      if (valueType == typeof(object))
      {
        return CopyListParser(listType);
      }

      // The element parser is resolved once and captured by the generic closure.
      var valueParser = GetPropertyParser(valueType);

      // ReSharper disable once PossibleNullReferenceException
      return (PropertyParser)GetListPropertyParserMethodInfo
        .MakeGenericMethod(valueType)
        .Invoke(null, new object[] { listType, valueParser });
    }

    /// <summary>
    /// Like CopyDictionaryParser, this chooses a closure once per declared type. A missing key and
    /// a null both become an empty list, and elements are not parsed.
    /// </summary>
    [NotNull]
    private static PropertyParser CopyListParser([NotNull] Type listType)
    {
      if (listType == typeof(IEnumerable<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new List<object>();
          }

          // Any IEnumerable<object> is kept without copying, including an object[] or, through
          // covariance, a List<string>.
          if (input is IEnumerable<object> result)
          {
            return (object)result;
          }

          return ConvertException(input, listType);
        };
      }

      if (listType == typeof(ReadOnlyCollection<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new ReadOnlyCollection<object>(new List<object>(0));
          }

          // This test has to come before the IList test, because ReadOnlyCollection also
          // implements IList<T> and would otherwise be wrapped again.
          if (input is ReadOnlyCollection<object>)
          {
            return input;
          }

          // ReadOnlyCollection wraps the list without copying it, so later changes to the input
          // show through.
          if (input is IList<object> result)
          {
            return new ReadOnlyCollection<object>(result);
          }

          if (input is IEnumerable<object> result_)
          {
            return new ReadOnlyCollection<object>(result_.ToList());
          }

          return ConvertException(input, listType);
        };
      }

      if (listType == typeof(List<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new List<object>();
          }

          if (input is List<object>)
          {
            return input;
          }

          if (input is IEnumerable<object> result)
          {
            return result.ToList();
          }

          return ConvertException(input, listType);
        };
      }

      if (listType == typeof(IReadOnlyList<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new ReadOnlyCollection<object>(new List<object>(0));
          }

          // A List<object> also satisfies this test and is returned as it is.
          if (input is IReadOnlyList<object>)
          {
            return input;
          }

          if (input is IList<object> result)
          {
            return new ReadOnlyCollection<object>(result);
          }

          if (input is IEnumerable<object> result_)
          {
            return new ReadOnlyCollection<object>(result_.ToList());
          }

          return ConvertException(input, listType);
        };
      }

      if (listType == typeof(IReadOnlyCollection<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new ReadOnlyCollection<object>(new List<object>(0));
          }

          // Any IReadOnlyCollection<object>, including a List<object> or an object[], is returned
          // as it is.
          if (input is IReadOnlyCollection<object>)
          {
            return input;
          }

          if (input is IList<object> result)
          {
            return new ReadOnlyCollection<object>(result);
          }

          if (input is IEnumerable<object> result_)
          {
            return new ReadOnlyCollection<object>(result_.ToList());
          }

          return ConvertException(input, listType);
        };
      }

      if (listType == typeof(IList<object>))
      {
        return maybe =>
        {
          var input = maybe.GetValueOrDefault();
          if (input == null)
          {
            return new List<object>(0);
          }

          // An object[] also implements IList<object> and is kept as it is.
          if (input is IList<object>)
          {
            return input;
          }

          if (input is IEnumerable<object> result)
          {
            return result.ToList();
          }

          return ConvertException(input, listType);
        };
      }

      // Handles the remaining declared types, such as ICollection<object>. The copy is a
      // List<object>.
      return maybe =>
      {
        var input = maybe.GetValueOrDefault();
        if (input == null)
        {
          return new List<object>(0);
        }

        if (listType.IsInstanceOfType(input))
        {
          return input;
        }

        if (input is IEnumerable<object> result)
        {
          return result.ToList();
        }

        return ConvertException(input, listType);
      };
    }

    /// <summary>
    /// Has the same missing-versus-null rules as the typed dictionary parser. For a
    /// List&lt;long&gt; property, an object[] {1, 2} is parsed element by element into a
    /// List&lt;long&gt;, while an int[] is neither a List&lt;long&gt; nor an
    /// IEnumerable&lt;object&gt; and goes to ConvertException.
    /// </summary>
    [NotNull]
    private static PropertyParser GetListPropertyParser<TValue>(
      [NotNull] Type listType,
      [NotNull] PropertyParser valueParser)
    {
      return maybe =>
      {
        if (!maybe.HasValue)
        {
          var empty = new List<TValue>(0);
          return listType == typeof(ReadOnlyCollection<TValue>) ? (object)new ReadOnlyCollection<TValue>(empty) : empty;
        }

        var input = maybe.GetValueOrDefault();
        if (input == null || listType.IsInstanceOfType(input))
        {
          return input;
        }

        var typedInput = input as IEnumerable<object>;
        if (typedInput == null)
        {
          return ConvertException(input, listType);
        }

        var list = new List<TValue>();

        foreach (var elem in typedInput)
        {
          var parsedResult = valueParser(elem);

          if (!parsedResult.IsSuccess)
          {
            // The first element that fails ends parsing, and its failed result is returned for the
            // whole list.
            return parsedResult;
          }

          list.Add((TValue)parsedResult.Value);
        }

        // For declared types other than ReadOnlyCollection<TValue>, a List<TValue> is returned,
        // which implements every list interface that IsListType accepts.
        return listType == typeof(ReadOnlyCollection<TValue>) ? (object)new ReadOnlyCollection<TValue>(list) : list;
      };
    }

    #endregion Dictionaries and Lists

    #region Complex Types

    /// <summary>
    /// Creates the stack lazily, because a ThreadStatic field is null on every thread until it is
    /// first assigned there.
    /// </summary>
    [NotNull]
    private static Stack<Type> ComplexTypeStack => _complexTypeStack ?? (_complexTypeStack = new Stack<Type>());

    /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
    [NotNull]
    private PropertyBuilder GetComplexPropertyBuilder([NotNull] Type type)
    {
      // If the type is already on this thread's stack, its writer is still being created further
      // up, as for a class whose property has that same class as its type. Asking for the writer
      // again now could recurse without end, so the lookup is deferred.
      var inCycle = ComplexTypeStack.Contains(type);
      ComplexTypeStack.Push(type);

      try
      {
        // For a type in a cycle, dictionaryWriter starts as null and is fetched on the first
        // non-null value.
        var dictionaryWriter = inCycle ? null : GetOrAddDictionaryWriter(type);

        return value =>
        {
          if (value == null)
          {
            return null;
          }

          // The writer fetched here is stored in the captured variable, so later calls reuse it.
          if (dictionaryWriter == null)
          {
            dictionaryWriter = GetOrAddDictionaryWriter(type);
          }

          // Each call writes into a fresh case-insensitive dictionary, so nested objects never
          // share output.
          var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
          dictionaryWriter.Write(value, result);
          return result;
        };
      }
      finally
      {
        // Popping in finally keeps the stack balanced even when GetOrAddDictionaryWriter throws.
        ComplexTypeStack.Pop();
      }
    }

    /// <exception cref="ArgumentNullException"><paramref name="structType"/> is null.</exception>
    [NotNull]
    private PropertyParser GetComplexStructPropertyParser([NotNull] Type structType)
    {
      // Uses the same cycle detection as GetComplexPropertyBuilder, deferring the reader lookup
      // for a type already being set up on this thread.
      var inCycle = ComplexTypeStack.Contains(structType);
      ComplexTypeStack.Push(structType);

      try
      {
        var dictionaryReader = inCycle ? null : GetOrAddDictionaryReader(structType);

        return maybe =>
        {
          // A missing key is answered with a KeyNotFoundException as the result.
          if (!maybe.HasValue)
          {
            return new KeyNotFoundException();
          }

          var dictionary = maybe.Value;
          // A struct cannot hold null, so a null value is a conversion error rather than an
          // accepted value.
          if (dictionary == null)
          {
            return ConvertException(dictionary, structType);
          }

          // A boxed value of exactly the struct type has already been parsed and is returned as it
          // is.
          if (dictionary.GetType() == structType)
          {
            return dictionary;
          }

          if (dictionaryReader == null)
          {
            dictionaryReader = GetOrAddDictionaryReader(structType);
          }

          return TryParseDictionary(structType, dictionary, dictionaryReader);
        };
      }
      finally
      {
        ComplexTypeStack.Pop();
      }
    }

    /// <exception cref="ArgumentNullException"><paramref name="classType"/> is null.</exception>
    [NotNull]
    private PropertyParser GetComplexClassPropertyParser([NotNull] Type classType)
    {
      // Uses the same cycle detection and deferred reader lookup as the struct parser.
      var inCycle = ComplexTypeStack.Contains(classType);
      ComplexTypeStack.Push(classType);

      try
      {
        var dictionaryReader = inCycle ? null : GetOrAddDictionaryReader(classType);

        return maybe =>
        {
          if (!maybe.HasValue)
          {
            return new KeyNotFoundException();
          }

          var value = maybe.Value;
          // A class property accepts null. An existing instance, including one of a subclass, is
          // kept without parsing.
          if (value == null || classType.IsInstanceOfType(value))
          {
            return value;
          }

          if (dictionaryReader == null)
          {
            dictionaryReader = GetOrAddDictionaryReader(classType);
          }

          return TryParseDictionary(classType, value, dictionaryReader);
        };
      }
      finally
      {
        ComplexTypeStack.Pop();
      }
    }

    /// <exception cref="ArgumentNullException">Some required parameters are null.</exception>
    private static MethodResult<object> TryParseDictionary(
      [NotNull] Type type,
      [CanBeNull] object value,
      [NotNull] DictionaryReader dictionaryReader)
    {
      // A Dictionary<string, object> satisfies both casts, and the IDictionary path is taken
      // whenever that cast succeeds.
      var dictionary = value as IDictionary<string, object>;
      var readonlyDictionary = value as IReadOnlyDictionary<string, object>;

      if (dictionary == null && readonlyDictionary == null)
      {
        return ConvertException(value, type);
      }

      // A fresh instance is created for each parse. For classes, GetClassPropertyParser routes
      // only types with a parameterless constructor here, and value types can always be created.
      var ret = Activator.CreateInstance(type);

      var methodResult = dictionary != null
        ? dictionaryReader.Read(ref ret, dictionary)
        : dictionaryReader.Read(ref ret, readonlyDictionary);

      // Select returns the instance as it stands after Read, which may have replaced it through
      // ref. Do then calls OnAfterParse on the nested object, as TryParse does for the top-level
      // one.
      return methodResult.
        Select(ret).
        Do(ret_ => (ret_ as IPostParseProcessing)?.OnAfterParse());
    }

    #endregion Complex Types

    #region Sub Types

    /// <summary>
    /// ShouldExcludeProperty reports any property carrying this attribute as excluded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class IgnoreAttribute : Attribute
      { }

    /// <summary>
    /// GetKey uses Key in place of the base key. AllowMultiple = false permits only one per
    /// property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class KeyAttribute : Attribute
    {
      public KeyAttribute([NotNull] string key)
      {
        Key = key;
      }

      [NotNull]
      public string Key { get; }
    }

    public interface IPostBuildProcessing
    {
      void OnAfterBuild(IDictionary<string, object> output);
    }

    /// <summary>
    /// TryParse and TryParseDictionary call OnAfterParse on the objects they create.
    /// </summary>
    public interface IPostParseProcessing
    {
      void OnAfterParse();
    }

    public interface IPreBuildProcessing
    {
      void OnBeforeBuild(IDictionary<string, object> output);
    }

    #endregion Sub Types
  }
}
