/*
 * Replaces headers, and reads typed header values, in either HttpHeaders or a NameValueCollection.
 * Both GetHeader overloads use only the first value and pass it to ParseHeader, which returns
 * Nothing for a missing, blank or unparsable value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Collections.Specialized;

namespace MiroNor.Common.Net.Http
{
    public static class HeaderExtensions
    {
        /// <summary>
        /// Removes first so the call replaces earlier values instead of appending to them. A null
        /// or whitespace value therefore just deletes the header.
        /// </summary>
        public static void SetHeader(this HttpHeaders @this, string name, string value)
        {
            @this.Remove(name);

            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            @this.Add(name, value);
        }

        public static void SetHeader(this NameValueCollection @this, string name, string value)
        {
            @this.Remove(name);

            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            @this.Set(name, value);
        }

        public static Maybe<TRet> GetHeader<TRet>(this HttpHeaders @this, string name)
        {
            if (!@this.TryGetValues(name, out var headerValues))
            {
                return Maybe.Nothing;
            }

            var headerVal = headerValues.First();

            return ParseHeader<TRet>(headerVal);
        }

        public static Maybe<TRet> GetHeader<TRet>(this NameValueCollection @this, string name)
        {
            // GetValues returns null when the name is absent, and that case maps to Nothing.
            var headerValues = @this.GetValues(name);

            if (headerValues == null)
            {
                return Maybe.Nothing;
            }

            var headerVal = headerValues[0];

            return ParseHeader<TRet>(headerVal);
        }

        /// <summary>
        /// string, Guid and int are handled directly. Any other type, including Nullable forms such
        /// as bool?, goes through Convert.ChangeType on its underlying type.
        /// </summary>
        private static Maybe<TRet> ParseHeader<TRet>(string headerVal)
        {
            if (string.IsNullOrWhiteSpace(headerVal))
            {
                return Maybe<TRet>.Nothing;
            }

            if (typeof(TRet) == typeof(string))
            {
                return (TRet) (object) headerVal;
            }

            if (typeof(TRet) == typeof(Guid))
            {
                if (!Guid.TryParse(headerVal, out var result))
                {
                    return Maybe<TRet>.Nothing;
                }

                return new Maybe<TRet>((TRet) (object) result);
            }

            if (typeof(TRet) == typeof(int))
            {
                if (!int.TryParse(headerVal, out var result))
                {
                    return Maybe<TRet>.Nothing;
                }

                return new Maybe<TRet>((TRet) (object) result);
            }

            var targetType = Nullable.GetUnderlyingType(typeof(TRet)) ?? typeof(TRet);

            try
            {
                // For example, TRet = long? with "42" converts to long 42 and unboxes to long?.
                // Format, cast and overflow failures become Nothing; any other exception
                // propagates.
                return (TRet)Convert.ChangeType(headerVal, targetType);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return Maybe<TRet>.Nothing;
            }
        }
    }
}
