/*
 * Reads headers from a response, searching its response headers first and its content headers
 * second.
 */
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// A null response, or a null header collection, makes that lookup fail instead of
        /// throwing, so the method returns false.
        /// </summary>
        public static bool TryGetHeaderValues([CanBeNull] this HttpResponse response, [NotNull] string name,
            [CanBeNull] out IEnumerable<string> values)
        {
            values = null;

            if (response?.ResponseHeaders?.TryGetValues(name, out values) == true)
            {
                return true;
            }

            if (response?.ContentHeaders?.TryGetValues(name, out values) == true)
            {
                return true;
            }

            return false;
        }

        [CanBeNull]
        public static string GetContentType([CanBeNull] this HttpResponse response)
        {
            // Content-Type is normally found by the second lookup, in the content headers. A
            // missing header or a null response gives null.
            if (response.TryGetHeaderValues(HttpHeaderNames.Content.Type, out var values) == false)
            {
                return null;
            }

            return values.FirstOrDefault();
        }
    }
}
