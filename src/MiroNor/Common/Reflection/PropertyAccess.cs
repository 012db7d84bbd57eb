/*
 * Turns a PropertyInfo into untyped get and set delegates, so a property can be read and written
 * through object arguments. The generic helpers GetUntypedGet and GetUntypedSet are closed over
 * the declaring and property types, and they wrap strongly typed delegates created from the
 * accessor methods. When the declaring type is a value type, by-ref delegates are used, and Set
 * takes its target by ref so the changed boxed copy is written back.
 */
using System;
using System.Reflection;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Reflection
{
  public sealed class PropertyAccess
  {
    #region Type-specific methods

    /// <summary>
    /// Instance methods of structs receive this by reference, so delegates bound to them need a ref
    /// first parameter.
    /// </summary>
    private delegate TResult RefFunc<TArg, out TResult>(ref TArg arg);

    [NotNull]
    private static readonly MethodInfo GetUntypedGetMethodInfo = new Func<MethodInfo, Func<object, object>> (GetUntypedGet<int, int>).Method.GetGenericMethodDefinition ();

    [Pure, NotNull]
    private static Func<object, object> GetUntypedGet<TArg, TResult>([NotNull] MethodInfo getMethod)
    {
      if (typeof (TArg).IsValueType)
      {
        var get = getMethod.Create<RefFunc<TArg, TResult>>();
        return propertyObject =>
        {
          // Unboxing copies the struct into a local, and the getter reads that copy.
          var typedPropertyObject = (TArg) propertyObject;
          return get (ref typedPropertyObject)!;
        };
      }
      else
      {
        var get = getMethod.Create<Func<TArg, TResult>>();
        return propertyObject => get ((TArg) propertyObject)!;
      }
    }

    private delegate void RefAction<TArg1, in TArg2>(ref TArg1 arg1, TArg2 arg2);

    [NotNull]
    private static readonly MethodInfo GetUntypedSetMethodInfo = new Func<MethodInfo, RefAction<object, object>> (GetUntypedSet<int, int>).Method.GetGenericMethodDefinition ();

    [Pure, NotNull]
    private static RefAction<object, object> GetUntypedSet<TArg1, TArg2>([NotNull] MethodInfo setMethod)
    {
      if (typeof (TArg1).IsValueType)
      {
        var set = setMethod.Create<RefAction<TArg1, TArg2>>();
        return (ref object arg1, object arg2) =>
        {
          var typedArg1 = (TArg1) arg1;
          set (ref typedArg1, (TArg2) arg2);
          // The setter changed only the local copy, so it is boxed again into arg1; without this,
          // setting a property on a struct would be lost.
          arg1 = typedArg1!;
        };
      }
      else
      {
        var set = setMethod.Create<Action<TArg1, TArg2>>();
        // Reference-type targets are changed in place, so arg1 is left as it is.
        return (ref object arg1, object arg2) => set ((TArg1) arg1, (TArg2) arg2);
      }
    }

    #endregion

    [NotNull]
    private readonly Func<object, object> _get;
    [NotNull]
    private readonly RefAction<object, object> _set;

    // ReSharper disable once NotNullMemberIsNotInitialized // Specialized helper class that takes care of initializing members
    private PropertyAccess ([NotNull] PropertyInfo property, bool withGetter = true, bool withSetter = true)
    {
      // A disabled accessor leaves its field null; Get then returns null and Set does nothing,
      // through the null-conditional calls.
      if (withGetter)
      {
        _get = GetGetFunc (property);
      }

      if (withSetter)
      {
        _set = GetSetAction (property);
      }
    }

    [Pure, NotNull]
    public static PropertyAccess New ([NotNull] PropertyInfo property)
    {
      if (property == null)
      {
        throw new ArgumentNullException (nameof (property));
      }

      return new PropertyAccess (property);
    }

    [Pure, NotNull]
    public static PropertyAccess GetOnly (PropertyInfo property)
    {
      if (property == null)
      {
        throw new ArgumentNullException (nameof (property));
      }

      return new PropertyAccess (property, true, false);
    }

    [Pure, NotNull]
    public static PropertyAccess SetOnly (PropertyInfo property)
    {
      if (property == null)
      {
        throw new ArgumentNullException (nameof (property));
      }

      // withSetter keeps its default of true, so only the setter is built.
      return new PropertyAccess (property, false);
    }

    [Pure]
    public object Get ([NotNull] object source)
    {
      return _get?.Invoke (source);
    }

    public void Set ([NotNull] ref object target, object value)
    {
      _set?.Invoke (ref target, value);
    }

    [Pure, NotNull]
    private static Func<object, object> GetGetFunc ([NotNull] PropertyInfo property)
    {
      var getUntyped = GetUntypedGetMethodInfo.MakeGenericMethod (property.DeclaringType, property.PropertyType);

      var getMethod = property.GetGetMethod();
      // GetGetMethod without arguments returns only a public getter, so a non-public or missing
      // getter throws here.
      if (getMethod == null)
      {
        throw new ArgumentException ("The property `" + property.Name + "` does not have a accessible getter. Either create a public getter, or decorate the property with [PropertyBuilder.Ignore].");
      }

      // The helper is static, so it is invoked with a null target.
      return (Func<object, object>) getUntyped.Invoke (null, new object[] { getMethod });
    }

    [Pure, NotNull]
    private static RefAction<object, object> GetSetAction ([NotNull] PropertyInfo property)
    {
      var setUntyped = GetUntypedSetMethodInfo.MakeGenericMethod (property.DeclaringType, property.PropertyType);

      var setMethod = property.GetSetMethod();
      if (setMethod == null)
      {
        throw new ArgumentException ("The property `" + property.Name + "` does not have a accessible setter. Either create a public setter, or decorate the property with [PropertyBuilder.Ignore].");
      }

      return (RefAction<object, object>) setUntyped.Invoke (null, new object[] { setMethod });
    }
  }
}
