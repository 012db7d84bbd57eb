/*
 * Adds an OptionalArguments instance to HTTP request options by writing its pairs into the
 * options' additional query arguments. With no arguments, the given options come back as they are.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;

namespace MiroNor.Common.Net
{
  public static class OptionalArgumentsRequestOptionsExtensions
  {
    [CanBeNull]
    public static RequestOptions ToRequestOptions([CanBeNull] this OptionalArguments @this, [CanBeNull] RequestOptions current = null)
    {
      if (@this == null)
        return current;

      var options = current.Clone() ?? new RequestOptions(); // a copy: current is often a client's long-lived options
      // Write uses Set, so an argument replaces any existing query value under the same key.
      @this.Write(options.AdditionalQueryArguments);
      return options;
    }
  }
}
