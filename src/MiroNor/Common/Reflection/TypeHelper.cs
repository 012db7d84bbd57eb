/*
 * Resolves a type from a name that may lack an assembly qualifier, and can create an instance of
 * it. GetVariants yields the name itself and then, for a dotted name without a comma, the name
 * qualified by each namespace prefix used as an assembly name, longest first. TryGetType takes the
 * first variant that Type.GetType resolves, ignoring case. TryCreate checks assignability to T
 * before calling the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Extensions;
using MiroNor.Common.Annotations;
using System.Diagnostics;

namespace MiroNor.Common.Reflection
{
  public static class TypeHelper
  {
    [Pure, NotNull]
    public static IEnumerable<string> GetVariants ([NotNull] string typeName)
    {
      if (typeName == null) throw new ArgumentNullException (nameof (typeName));

      yield return typeName;

      // A comma means the name is already assembly-qualified, and a name without dots has no
      // prefix to try.
      if (typeName.Contains (',') || !typeName.Contains ('.'))
      {
        yield break;
      }

      // Example: A.B.C yields A.B.C, then "A.B.C, A.B" and "A.B.C, A". Starting at Length makes
      // the first search begin at the last character.
      for (var dotIndex = typeName.Length; (dotIndex = typeName.LastIndexOf ('.', dotIndex - 1)) != -1;)
      {
        yield return typeName + ", " + typeName.Substring (0, dotIndex);
      }
    }

    [Pure, CanBeNull]
    public static Type TryGetType ([NotNull] string typeName)
    {
      return TryGetType (typeName, null);
    }

    [Pure, CanBeNull]
    public static Type TryGetType ([NotNull] string typeName, [CanBeNull] Action<string> log)
    {
      if (typeName == null) throw new ArgumentNullException (nameof (typeName));

      // Select is lazy, so variants after the first resolved one are never tried or logged.
      var result = GetVariants (typeName)
          .Select (name =>
          {
            try
            {
              log?.Invoke ("Trying " + name);
              // false returns null instead of throwing when a type is not found, and true ignores
              // case. Exceptions Type.GetType still throws are logged, and that variant is
              // skipped.
              return Type.GetType (name, false, true);
            }
            catch (Exception ex)
            {
              log?.Invoke ("Type " + name + " failed, reason: " + ex.GetDescriptiveMessage ());
              return null; // Ignored
            }
          })
          .FirstOrDefault (t => t != null);

      if (result == null)
      {
        log?.Invoke ("No valid type found for " + typeName);
        return null;
      }

      log?.Invoke ($"Returning type {result} for {typeName}");
      return result;
    }

    [Pure]
    public static T TryCreate<T>(string typeName) => TryCreate<T>(typeName, null, msg => Trace.TraceWarning(msg));

    [Pure, CanBeNull]
    public static T TryCreate<T> ([NotNull] string typeName, [CanBeNull] Action<string> logDetails, [CanBeNull] Action<string> logWarning)
    {
      if (typeName == null) throw new ArgumentNullException (nameof (typeName));

      var type = TryGetType (typeName, logDetails);
      if (type == null)
      {
        logWarning?.Invoke ("Loading failed for " + typeName + ", tried: " + string.Join (",", GetVariants (typeName)));
        return default (T);
      }
      if (!typeof (T).IsAssignableFrom (type))
      {
        logWarning?.Invoke ($"Loading failed for {typeName}, type does not derive from: {typeof (T)}");
        return default (T);
      }
      try
      {
        // Requires a public parameterless constructor; this and any other instantiation failure is
        // logged and yields default(T).
        return (T) Activator.CreateInstance (type);
      }
      catch (Exception ex)
      {
        logWarning?.Invoke ("Loading failed for " + typeName + ", instantiation failed!\nDetails:\n" + ex.GetDescriptiveMessage() + ")");
        return default (T);
      }
    }
  }
}
