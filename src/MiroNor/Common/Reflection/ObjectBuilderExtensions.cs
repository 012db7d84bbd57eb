using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Reflection
{
  /// <summary>
  /// Helpers for using reflection on objects.
  /// </summary>
  public static class ObjectBuilderExtensions
  {
    /// <summary>Create a new instance of <typeparamref name="T"/> with it's properties set to their values as listed in the <paramref name="dictionary"/>. </summary>
    /// <typeparam name="T">The type of instance to be created.</typeparam>
    /// <param name="dictionary">Dictionary providing the initial values.</param>
    /// <returns>A filled instance of <typeparamref name="T"/>.</returns>
    [Pure, NotNull]
    public static T Parse<T> ([NotNull] this IDictionary<string, object> dictionary)
      where T : new()
    {
      // Both overloads hand the work to ObjectBuilder; this one passes only the dictionary.
      return ObjectBuilder.Parse<T> (dictionary);
    }

    /// <summary>Create a new instance of <typeparamref name="T"/> with it's properties set to their values as listed in the <paramref name="dictionary"/>. </summary>
    /// <typeparam name="T">The type of instance to be created.</typeparam>
    /// <param name="dictionary">Dictionary providing the initial values.</param>
    /// <param name="ignored">A left-over Format parameter provider... Still available as a parameter for backwards compatibility - Will be removed at some point!</param>
    /// <returns>A filled instance of <typeparamref name="T"/>.</returns>
    [Pure, NotNull]
    public static T Parse<T> ([NotNull] this IReadOnlyDictionary<string, object> dictionary, [UsedImplicitly] object ignored = null)
      where T : new()
    {
      // The second argument is never read; ObjectBuilder.Parse always receives null here, whatever
      // the caller passes.
      return ObjectBuilder.Parse<T> (dictionary, null);
    }
  }
}
