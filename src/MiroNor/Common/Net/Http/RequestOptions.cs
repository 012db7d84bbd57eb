/*
 * Per-request settings for an HTTP call: body formats, extra headers and query arguments,
 * authorization, retries, timeout and URI prefixes. The header and query collections are created
 * lazily on first read. The copy constructor copies them only if they exist, which keeps untouched
 * options cheap to clone. Route and version prefixes are built through the fluent methods, each of
 * which returns the same instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ServiceModel.Web;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http
{
    public sealed class RequestOptions
    {   
        public MediaType? RequestFormat  { get; set; }
        public MediaType? ResponseFormat { get; set; }
        public WebMessageBodyStyle? BodyStyle { get; set; }
        
        public IDictionary<string, string> Headers => _headers.Value;

        public NameValueCollection AdditionalQueryArguments => _additionalQueryArgs.Value;

        /// <summary>
        /// UseAuthorization is nullable and defaults to true; MaxRetries defaults to 1.
        /// </summary>
        public bool? UseAuthorization      { get; set; } = true;
        public bool RaiseFailedEvent       { get; set; } = true;
        public TimeSpan? Timeout           { get; set; }
        public int MaxRetries              { get; set; } = 1;
        public string UriVersionPrefix     { get; private set; } = "";
        public string UriRoutePrefix       { get; private set; } = "";
        public object UserData             { get; set; }

        [Obsolete("Replaced with UriPrepend")]
        public bool PrependRoutePrefix     { get; set; }
        [Obsolete("Replaced with UriPrepend")]
        public bool PrependVersionPrefix   { get; set; }

        public RequestOptions()
        { }

        /// <summary>
        /// Formats, prefixes and flags are copied as values, and headers and query arguments go
        /// into new collections. UserData is copied by reference, so the copy and its source share
        /// that object.
        /// </summary>
        internal RequestOptions(RequestOptions src)
        {
            if(src._headers.IsValueCreated)
            {
                src.Headers.ForEach(Headers.Add);
            }
            if(src._additionalQueryArgs.IsValueCreated)
            {
                // The NameValueCollection overload of Add keeps every value under a key, so keys
                // holding several values are copied whole.
                AdditionalQueryArguments.Add(src.AdditionalQueryArguments);
            }
            RequestFormat  = src.RequestFormat;
            ResponseFormat = src.ResponseFormat;
            BodyStyle      = src.BodyStyle;
            MaxRetries     = src.MaxRetries;
            UriVersionPrefix   = src.UriVersionPrefix;
            UriRoutePrefix = src.UriRoutePrefix;
            UseAuthorization = src.UseAuthorization;
            UserData = src.UserData;
            RaiseFailedEvent = src.RaiseFailedEvent;
            Timeout = src.Timeout;
        }

        /// <summary>
        /// Becomes true once AdditionalQueryArguments has been read, even if nothing was ever added
        /// to it.
        /// </summary>
        internal bool HasAdditionalQueryArguments => _additionalQueryArgs.IsValueCreated;

        [Obsolete("Replaced with WithRoutePrefix and WithVersionPrefix")]
        public RequestOptions PrependRouteAndVersionPrefix()
        {
            PrependRoutePrefix        = true;
            PrependVersionPrefix      = true;
            return this;
        }

        public RequestOptions AddRoutePrefix<TServiceContract>()
        {
            var hint = RouteHintAttribute.GetValue<TServiceContract>();
            if(string.IsNullOrWhiteSpace(hint))
            {
                return this;
            }
            // Each call appends the hint plus a slash: hints "orders" then "v2" give "orders/v2/".
            // A null or blank hint leaves the prefix as it was.
            UriRoutePrefix += hint;
            UriRoutePrefix += "/";
            return this;
        }

        public RequestOptions AppendOrPrependRoutePrefix(string value, bool prefix)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return this;
            }
            if (prefix)
            {
                // Prepending puts the new segment first: value "api" with existing prefix
                // "orders/" gives "api/orders/", while appending would give "orders/api/".
                UriRoutePrefix = value + "/" + UriRoutePrefix;
            }
            else
            {
                UriRoutePrefix += value;
                UriRoutePrefix += "/";
            }
            return this;
            }

        public RequestOptions WithVersionPrefix<TServiceContract>()
        {
            var version = VersionAttribute.GetValue<TServiceContract>();
            if(version == null)
            {
                return this;
            }
            // Replaces any earlier version prefix rather than adding to it; major 2 and minor 1
            // give "2.1".
            UriVersionPrefix = $"{version.Major}.{version.Minor}";
            return this;
        }

        private readonly Lazy<Dictionary<string, string>> _headers = new Lazy<Dictionary<string, string>>();
        private readonly Lazy<NameValueCollection> _additionalQueryArgs = new Lazy<NameValueCollection>(()=>new NameValueCollection());

        /// <summary>
        /// One shared instance per process, created on first use. It is mutable, so any change made
        /// to it is seen by every later reader of Default.
        /// </summary>
        internal static RequestOptions Default => _default.Value;
        private static readonly Lazy<RequestOptions> _default = new Lazy<RequestOptions>();
    }
}
