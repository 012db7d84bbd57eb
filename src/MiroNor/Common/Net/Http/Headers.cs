/*
 * Typed access to two custom headers, X-MessageFormat and X-SessionId. Each has read and write
 * helpers for both System.Net.Http header collections and NameValueCollection, so the same name
 * and parsing apply to either collection type. Reads return Maybe, so an absent or unreadable
 * header gives Nothing instead of throwing from here.
 */
using System.Net.Http.Headers;

namespace MiroNor.Common.Net.Http
{
    using System;
    using System.Collections.Specialized;
    using System.ServiceModel.Web;

    public static class Headers
    {
        public static class MessageFormat
        {
            public const string Name = "X-MessageFormat";

            public static Maybe<WebMessageFormat> TryGet(System.Net.Http.Headers.HttpHeaders @this) =>
                TryParse(@this.GetHeader<string>(Name));

            public static Maybe<WebMessageFormat> TryGet(NameValueCollection @this) =>
                TryParse(@this.GetHeader<string>(Name));

            public static void Set(System.Net.Http.Headers.HttpHeaders @this, WebMessageFormat value) =>
                @this.SetHeader(Name, value.ToString());

            public static void Set(NameValueCollection @this, WebMessageFormat value) =>
                @this.SetHeader(Name, value.ToString());

            /// <summary>
            /// Parsing tries an exact enum name first, ignoring case, then falls back to substring
            /// checks. For example, "Xml" parses directly, while "application/json" is matched
            /// through the "json" check below.
            /// </summary>
            private static Maybe<WebMessageFormat> TryParse(Maybe<string> value)
            {
                if (!value.HasValue)
                {
                    return Maybe<WebMessageFormat>.Nothing;
                }

                if (Enum.TryParse(value.Value, ignoreCase:true, out WebMessageFormat format))
                {
                    return format;
                }

                // "json" is checked before "xml", so a value containing both resolves to Json.
                if (value.Value.IndexOf("json", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return WebMessageFormat.Json;
                }

                if (value.Value.IndexOf("xml", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return WebMessageFormat.Xml;
                }

                // Text matching neither an enum name nor either substring, such as "text/plain",
                // yields Nothing.
                return Maybe<WebMessageFormat>.Nothing;
            }
        }

        public static class SessionId
        {
            public const string Name = "X-SessionId";

            /// <summary>
            /// The Guid conversion is left to GetHeader; Set writes Guid.ToString(), its hyphenated
            /// default form.
            /// </summary>
            public static Maybe<Guid> TryGet(System.Net.Http.Headers.HttpHeaders @this) =>
                @this.GetHeader<Guid>(Name);

            public static Maybe<Guid> TryGet(NameValueCollection @this) =>
                @this.GetHeader<Guid>(Name);

            public static void Set(System.Net.Http.Headers.HttpHeaders @this, Guid value) =>
                @this.SetHeader(Name, value.ToString());

            public static void Set(NameValueCollection @this, Guid value) =>
                @this.SetHeader(Name, value.ToString());
        }
    }
}
