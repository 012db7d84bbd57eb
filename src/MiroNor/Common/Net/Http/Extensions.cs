/*
 * Turns objects into HttpContent bodies and query strings. ToHttpContent and ToStringContent
 * choose, by media type or message format, among the JSON, XML, form-urlencoded and stream
 * builders, and the form builder reuses ToQueryString. Strings and streams pass through as raw
 * text, while other objects are flattened through a JSON round trip. The individual builders
 * reject null with ArgumentNullException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;
using System.Runtime.Serialization;
using System.ServiceModel.Web;
using System.Text;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;


namespace MiroNor.Common.Net.Http
{
    public static class Extensions
    {             
        /// <summary>
        /// Joins with exactly one slash, so "/a/" and "/b" give "/a/b". An empty side returns the
        /// other side unchanged, which means two empty inputs return relativeUri as it is.
        /// </summary>
        public static string UriCombine(this string baseUri, string relativeUri)
        {
            if (string.IsNullOrEmpty(baseUri))
            {
                return relativeUri;
            }

            if (string.IsNullOrEmpty(relativeUri))
            {
                return baseUri;
            }
 
            return baseUri.TrimEnd('/') + '/' + relativeUri.TrimStart('/');
        }

        public static string ToQueryString<T>([NotNull] this T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (obj is string str)
            {
                return str;
            }

            // A stream is rewound when it is seekable and then read whole as text. Disposing the
            // reader also disposes the caller's stream.
            if (obj is Stream inputStream)
            {
                if (inputStream.CanSeek)
                {
                    inputStream.Seek(0, SeekOrigin.Begin);
                }

                using (var sr = new StreamReader(inputStream))
                {
                    return sr.ReadToEnd();
                }
            }

            // Serializes to JSON and reads the result back as a string-to-string map, so each
            // property becomes one key=value pair with its value URL-encoded. For example, {A=1,
            // B="x y"} gives "A=1&B=x+y".
            var kvs = JsonConvert.DeserializeObject<IDictionary<string,string>>(JsonConvert.SerializeObject(obj)).Select(arg => arg.Key + "=" + HttpUtility.UrlEncode(arg.Value));

            return string.Join("&", kvs);
        }

        public static StringContent ToFormUrlEncodedStringContent<T>([NotNull] this T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The body text comes from ToQueryString, so strings and streams are sent exactly as
            // given.
            return new StringContent(obj.ToQueryString(), Encoding.UTF8, MediaType.ApplicationFormUrlEncoded.AsMediaTypeString());
        }

        public static StringContent ToJsonStringContent<T>(this T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, MediaType.ApplicationJson.AsMediaTypeString());
        }

        public static StringContent ToXmlStringContent<T>(this T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }            

            using (var ms = new MemoryStream())
            using (var msr = new StreamReader(ms))
            {
                // Uses the runtime type rather than T, so a derived instance is written with its
                // own data contract.
                new DataContractSerializer(obj.GetType())
                    .WriteObject(ms, obj);

                // WriteObject leaves the position at the end, and the reader was created before
                // the write. Rewinding here makes the reader start at the beginning; without it
                // the content would be empty.
                ms.Position = 0;

                return new StringContent(msr.ReadToEnd(), Encoding.UTF8, MediaType.ApplicationXml.AsMediaTypeString());
            }
        }

        /// <summary>
        /// Handles only the Json and Xml members; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static StringContent ToStringContent(this object obj, WebMessageFormat format)
        {
            switch (format)
            {
                case WebMessageFormat.Json:
                    return obj.ToJsonStringContent();

                case WebMessageFormat.Xml:
                    return obj.ToXmlStringContent();

                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, $"WebMessageFormat '{format}' is not supported");
            }
        }

        public static StreamContent ToStreamContent(this Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            return new StreamContent(stream);
        }

        /// <summary>
        /// Octet-stream needs an actual Stream instance. Unspecified picks a builder from the
        /// runtime type through ResolveContent, and any media type not listed throws.
        /// </summary>
        public static HttpContent ToHttpContent(this object obj, MediaType mediaType)
        {
          switch (mediaType)
          {
            case MediaType.ApplicationJson:
              return obj.ToJsonStringContent();
            case MediaType.ApplicationXml:            
              return obj.ToXmlStringContent();
            case MediaType.ApplicationFormUrlEncoded:
              return obj.ToFormUrlEncodedStringContent();
            
            case MediaType.ApplicationOctetStream: 
              if (!(obj is Stream stream))
              {
                throw new ArgumentException($"The supplied object should be of type {nameof(Stream)} or its derived types (Supplied: {obj?.GetType()}, {obj})", nameof(obj));
              }

              return stream.ToStreamContent();
            case MediaType.Unspecified:
              return obj.ResolveContent();
            default:
              throw new ArgumentOutOfRangeException(nameof(mediaType), mediaType, $"WebMessageFormat '{mediaType}' is not supported");
          }
        }

        /// <summary>
        /// Null throws. Streams become StreamContent, and everything else, strings included, is
        /// serialized as JSON.
        /// </summary>
        private static HttpContent ResolveContent(this object obj)
        {
          switch (obj)
          {
            case null:
              throw new ArgumentNullException(nameof(obj));

            case Stream stream:
              return stream.ToStreamContent();

            default:
              return obj.ToJsonStringContent();
          }
        }
    }
}
