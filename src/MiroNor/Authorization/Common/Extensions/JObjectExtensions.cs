/*
 * Reads a value of type T at a JSON path, returning default(T) for a blank path or when no token
 * matches; the false flag makes SelectToken return null instead of throwing on no match.
 */
using Newtonsoft.Json.Linq;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class JObjectExtensions
    {
        public static T GetValueByPath<T>(this JObject @this, string jPath)
        {
            if(string.IsNullOrWhiteSpace(jPath))
                return default(T);

            var token = @this.SelectToken(jPath, false);
            if(token != null)
                return token.Value<T>();

            return default(T);
        }
    }
}
