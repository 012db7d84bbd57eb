using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ServiceModel.Web;
using System.Threading;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Net.Http.Client
{
    /// <summary>
    /// Defines additional options for a service request that are honored during the request processing.
    /// </summary>
    public sealed class RequestOptions
    {
        /// <summary>
        /// Lazy so no dictionary is allocated until Headers is read; HasHeaders reports whether
        /// that has happened, not whether any header exists.
        /// </summary>
        private readonly Lazy<Dictionary<string, string>>
            _headers = new Lazy<Dictionary<string, string>>();

        /// <summary>
        /// Same lazy scheme as _headers, feeding HasAdditionalQueryArguments.
        /// </summary>
        private readonly Lazy<NameValueCollection> _additionalQueryArgs =
            new Lazy<NameValueCollection>(() => new NameValueCollection());

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestOptions" /> class.
        /// </summary>
        public RequestOptions() {
        }

        internal RequestOptions(RequestOptions src) {
            // IsValueCreated is checked first so the copy neither creates empty collections on the
            // source nor on itself, and the clone's Has* flags match the source's.
            if (src._headers.IsValueCreated) {
                // Entries are copied into the clone's own dictionary, so later header changes on
                // either instance do not affect the other.
                src.Headers.ForEach(this.Headers.Add);
            }

            if (src._additionalQueryArgs.IsValueCreated) {
                // NameValueCollection.Add(NameValueCollection) copies every key with all of its
                // values, so multi-valued query arguments survive the copy.
                this.AdditionalQueryArguments.Add(src.AdditionalQueryArguments);
            }

            this.RequestFormat = src.RequestFormat;
            this.ResponseFormat = src.ResponseFormat;
            this.BodyStyle = src.BodyStyle;
            this.MaxRetries = src.MaxRetries;
            // The prefixes have private setters; this constructor and the prefix methods are the
            // only places they are assigned.
            this.UriVersionPrefix = src.UriVersionPrefix;
            this.UriRoutePrefix = src.UriRoutePrefix;
            this.UseAuthorization = src.UseAuthorization;
            // UserData is copied by reference, so the clone and the source share the same user
            // object.
            this.UserData = src.UserData;
            this.RaiseFailedEvent = src.RaiseFailedEvent;
            this.Timeout = src.Timeout;
        }

        /// <summary>
        /// A single shared instance created on first use; anything added to its Headers, query
        /// arguments or prefixes is seen by every later user of Default, so clone it before
        /// changing it.
        /// </summary>
        internal static RequestOptions Default => _default.Value;

        private static readonly Lazy<RequestOptions> _default = new Lazy<RequestOptions>();

        /// <summary>
        /// Gets or sets the format of the request. If the method does not specify <see cref="HttpOperationAttribute" />, or if its
        /// <see cref="HttpOperationAttribute.IsRequestFormatSetExplicitly" /> is not set, this option will overwrite the default value.
        /// </summary>
        /// <value>
        /// The format of the request.
        /// </value>
        public MediaType? RequestFormat { get; set; } = null;

        /// <summary>
        /// Gets or sets the format of the response. If the method does not specify <see cref="HttpOperationAttribute" />, or if its
        /// <see cref="HttpOperationAttribute.IsResponseFormatSetExplicitly" />is not set, this option will overwrite the default value.
        /// </summary>
        /// <value>
        /// The format of the response.
        /// </value>
        public MediaType? ResponseFormat { get; set; } = null;

        /// <summary>
        /// Gets or sets the style of the body. If the method does not specify <see cref="HttpOperationAttribute" />, or if its
        /// <see cref="HttpOperationAttribute.IsBodyStyleSetExplicitly" /> is not set, this option will overwrite the default
        /// value.
        /// </summary>
        /// <value>
        /// The style of the body.
        /// </value>
        public WebMessageBodyStyle? BodyStyle { get; set; } = null;

        /// <summary>
        /// Gets the headers to send along with the request.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        public IDictionary<string, string> Headers => this._headers.Value;

        /// <summary>
        /// Gets the additional query arguments.
        /// </summary>
        /// <value>
        /// The additional query arguments.
        /// </value>
        public NameValueCollection AdditionalQueryArguments => this._additionalQueryArgs.Value;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RequestOptions" /> should use authorization if configured.
        /// </summary>
        /// <value>
        /// <c>true</c> if authorization should be used; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If not <c>null</c>, this option overwrites the <see cref="ClientOptions.UseAuthorization" /> option.
        /// </remarks>
        public bool? UseAuthorization { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [raise failed event on <see cref="IServiceClient" />].
        /// </summary>
        /// <value>
        /// <c>true</c> if failed event should be raised; otherwise, <c>false</c>.
        /// </value>
        public bool RaiseFailedEvent { get; set; } = true;

        /// <summary>
        /// Gets or sets a value for the maximum retries on this <see cref="RequestOptions" />. 
        /// </summary>
        /// <value>
        /// The maximum retries.
        /// </value>
        public int MaxRetries { get; set; } = 10;

        /// <summary>
        /// Gets the URI version prefix.
        /// </summary>
        /// <value>
        /// The URI version prefix.
        /// </value>
        public string UriVersionPrefix { get; private set; } = "";

        /// <summary>
        /// Gets the URI route prefix.
        /// </summary>
        /// <value>
        /// The URI route prefix.
        /// </value>
        public string UriRoutePrefix { get; private set; } = "";

        /// <summary>
        /// Gets or sets the timeout of the request.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// True as soon as AdditionalQueryArguments has been read once, even if the collection
        /// stays empty.
        /// </summary>
        internal bool HasAdditionalQueryArguments => this._additionalQueryArgs.IsValueCreated;

        /// <summary>
        /// True as soon as Headers has been read once, even if no header was added.
        /// </summary>
        internal bool HasHeaders => this._headers.IsValueCreated;

        /// <summary>
        /// Adds the route prefix of the specified <typeparam name="TServiceContract"> service contract </typeparam>
        /// to this <see cref="RequestOptions"/> instance.
        /// </summary>
        /// <typeparam name="TServiceContract">The type of the service contract.</typeparam>
        /// <returns>This instance.</returns>
        public RequestOptions AddRoutePrefix<TServiceContract>() {
            var prefix = RouteHintAttribute.GetValue<TServiceContract>();
            // A missing or blank hint leaves the prefix unchanged rather than adding a lone "/".
            if (string.IsNullOrWhiteSpace(prefix)) {
                return this;
            }

            // Each call appends "prefix/", so calls accumulate: "api" then "orders" yields
            // "api/orders/". The value is not trimmed, so a hint ending in "/" produces "//".
            this.UriRoutePrefix += prefix;
            this.UriRoutePrefix += "/";
            return this;
        }

        /// <summary>
        /// Adds or sets a route prefix to this <see cref="RequestOptions" />.
        /// </summary>
        /// <param name="value">The value to use as a prefix</param>
        /// <param name="prefix"> <c>true</c> if to prepend otherwise append</param>
        /// <returns>This instance.</returns>
        public RequestOptions AppendOrPrependRoutePrefix(string value, bool prefix) {
            // Null, empty or whitespace values are ignored, in either direction.
            if (string.IsNullOrWhiteSpace(value)) {
                return this;
            }

            if (prefix) {
                // Prepending "v" to "api/" yields "v/api/"; appending "x" to "api/" yields
                // "api/x/", so the prefix always ends with "/" once set.
                this.UriRoutePrefix = value + '/' + this.UriRoutePrefix;
            }
            else {
                this.UriRoutePrefix += value;
                this.UriRoutePrefix += "/";
            }

            return this;
        }

        /// <summary>
        /// Sets the version prefix of the specified <typeparam name="TServiceContract"> service contract </typeparam>
        /// on this <see cref="RequestOptions"/> instance.
        /// </summary>
        /// <typeparam name="TServiceContract">The type of the service contract.</typeparam>
        /// <returns>This instance.</returns>
        public RequestOptions WithVersionPrefix<TServiceContract>() {
            var version = VersionAttribute.GetValue<TServiceContract>();
            // Without a version attribute, any previously set UriVersionPrefix is kept.
            if (version == null) {
                return this;
            }

            // Replaces rather than appends, and uses only Major and Minor, so a version of 2.1.5
            // becomes "2.1".
            this.UriVersionPrefix = $"{version.Major}.{version.Minor}";
            return this;
        }
    }

    /// <summary>
    /// Provides extension methods for the <see cref="RequestOptions" /> class
    /// </summary>
    public static class RequestOptionsExtensions
    {
        /// <summary>
        /// Creates a copy of this <see cref="RequestOptions" /> instance
        /// </summary>
        /// <param name="this">The <see cref="RequestOptions" /> to clone</param>
        /// <returns><paramref name="this" /> cloned, or <c>null</c> if <paramref name="this" /> is <c>null</c></returns>
        [CanBeNull]
        public static RequestOptions Clone([CanBeNull] this RequestOptions @this) {
            // A null source yields null instead of throwing; use OrNew when an instance is
            // required.
            return @this == null ? null : new RequestOptions(@this);
        }

        /// <summary>
        /// Returns this instance or creates a new instance
        /// </summary>
        /// <param name="this">The <see cref="RequestOptions" /> instance</param>
        /// <returns><see cref="RequestOptions" /> to use</returns>
        [NotNull]
        public static RequestOptions OrNew([CanBeNull] this RequestOptions @this) => @this ?? new RequestOptions();
    }
}
