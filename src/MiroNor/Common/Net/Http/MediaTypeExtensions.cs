/*
 * Converts between media type strings, the MediaType enum and WCF's WebMessageFormat, and reads
 * media types from HttpClient messages. GetResponseContentType chooses the response format: the
 * first Accept entry that maps to a known type wins, and otherwise the request's own Content-Type
 * is used when it is JSON or XML. At the message level, unknown or missing values become null,
 * while the string converter reports them as Unspecified.
 */
using System;
using System.Net.Http;
using System.ServiceModel.Web;
using Newtonsoft.Json;

namespace MiroNor.Common.Net.Http
{
    public static class MediaTypeExtensions
    {
        public static MediaType AsMediaType(this string mediaTypeString)
        {
            switch(mediaTypeString)
            {
                case UnspecifiedMediaTypeName: return MediaType.Unspecified;
                case Application.Json: return MediaType.ApplicationJson;
                case Application.Xml:  return MediaType.ApplicationXml;
                case Application.OctetStream: return MediaType.ApplicationOctetStream;
                case Application.FormUrlencoded: return MediaType.ApplicationFormUrlEncoded;
                default: 
                    return MediaType.Unspecified;
            }
        }

        public static string AsMediaTypeString(this MediaType mediaType)
        {
            // Only the five named values are handled; any other enum value, such as one produced
            // by casting an int, throws.
            switch(mediaType)
            {
                case MediaType.Unspecified: return UnspecifiedMediaTypeName;
                case MediaType.ApplicationJson: return Application.Json;
                case MediaType.ApplicationXml:  return Application.Xml;
                case MediaType.ApplicationOctetStream: return Application.OctetStream;
                case MediaType.ApplicationFormUrlEncoded: return Application.FormUrlencoded;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mediaType), mediaType, null);
            }
        }

        public static MediaType AsMediaType(this WebMessageFormat webMsgFormat)
        {
            // Only Json and Xml have targets; any other value throws.
            switch(webMsgFormat)
            {
                case WebMessageFormat.Json: return MediaType.ApplicationJson;
                case WebMessageFormat.Xml:  return MediaType.ApplicationXml;
                default:
                    throw new ArgumentOutOfRangeException(nameof(webMsgFormat), webMsgFormat, null);
            }
        }

        /// <summary>
        /// Получает из из HTTP заголовка media type ответа. в первую очередь смотрит Accept, 
        /// если его нет, то смотрит Content-Type запроса
        /// </summary>

        public static MediaType? GetResponseContentType(this HttpRequestMessage request)
        {
            // Entries are taken in header order and quality values are ignored. For "text/html,
            // application/xml;q=0.5, application/json" the result is ApplicationXml, because
            // text/html maps to Unspecified and is skipped. MediaType excludes parameters, so the
            // q part does not affect matching.
            if(request.Headers.Accept?.Count > 0)
            {
                foreach(var entry in request.Headers.Accept)
                {
                    var media = entry.MediaType.AsMediaType();
                    if(media != MediaType.Unspecified)
                    {
                        return media;
                    }
                }
            }

            var mt = request.GetContentType();
            // Only JSON and XML bodies imply a response format. Octet-stream and form-urlencoded
            // bodies give null, meaning no preference.
            switch(mt)
            {
                case MediaType.ApplicationJson: return MediaType.ApplicationJson;
                case MediaType.ApplicationXml:  return MediaType.ApplicationXml;
                default: return null;
            }
        }


        /// <summary>
        /// Получает из из HTTP заголовка content-type запроса media type
        /// </summary>

        public static MediaType? GetContentType(this HttpRequestMessage request)
        {
         
            // Returns null when there is no content, no Content-Type or a blank one, and also when
            // the type is not one of the known names, so callers never see Unspecified from here.
            var ct = request.Content?.Headers.ContentType?.MediaType;
            if (string.IsNullOrWhiteSpace(ct))
            {
                return null;
            }
            var mediaType = ct.AsMediaType();
            if(mediaType == MediaType.Unspecified)
            {
               return null;
            }
            return mediaType;

        }

        public static MediaType? GetContentType(this HttpResponseMessage request)
        {
            // Same rules as the request overload, applied to the response body.
            var ct = request.Content?.Headers.ContentType?.MediaType;
            if(string.IsNullOrWhiteSpace(ct))
            {
                return null;
            }
            var mediaType = ct.AsMediaType();
            if(mediaType == MediaType.Unspecified)
            {
               return null;
            }
            return mediaType;
        }

        #region nested types

        /// <summary>
        /// Full media type names that the conversions above compare against and return.
        /// </summary>
        private static class Application
        {
            private const string ApplicationTypeName = "application";

            public const string Xml  = "application/xml";
            public const string Json = "application/json";
            public const string OctetStream = "application/octet-stream";
            public const string FormUrlencoded = "application/x-www-form-urlencoded";
        }

        #endregion
        private const string UnspecifiedMediaTypeName = "";

    }
}
