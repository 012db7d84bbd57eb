using System;
using System.Net;
using System.Net.Http;
using MiroNor.Common.Config;

namespace MiroNor.Common.Net.Http.Client
{
    /// <summary>
    /// Defines <see cref="HttpRequestMessage"/>.Properties.
    /// </summary>
    public static class RuntimeProperties
    {
        /// <summary>
        /// Determines whether the redirect should be done automatically
        /// </summary>
        public static ParameterDefinition<bool> AllowAutoRedirect { get; } =
            new ParameterDefinition<bool>("AllowAutoRedirect");

        /// <summary>
        /// Type of the decompression method used by the handler for automatic decompression of the HTTP content response.
        /// </summary>
        public static ParameterDefinition<DecompressionMethods> AutomaticDecompression { get; } =
            new ParameterDefinition<DecompressionMethods>("AutomaticDecompression");

        /// <summary>
        /// The client certificate option for accessing a secure service.
        /// </summary>
        public static ParameterDefinition<ClientCertificateOption> ClientCertificateOptions { get; } =
            new ParameterDefinition<ClientCertificateOption>("ClientCertificateOptions");

        /// <summary>
        /// The cookie container used to store server cookies by the handler.
        /// </summary>
        public static ParameterDefinition<CookieContainer> CookieContainer { get; } =
            new ParameterDefinition<CookieContainer>("CookieContainer");

        /// <summary>
        /// The authentication information of the request
        /// </summary>
        public static ParameterDefinition<ICredentials> Credentials { get; } =
            new ParameterDefinition<ICredentials>("Credentials");

        /// <summary>
        /// The maximum number of redirects that the handler follows.
        /// </summary>
        public static ParameterDefinition<int> MaxAutomaticRedirections { get; } =
            new ParameterDefinition<int>("MaxAutomaticRedirections");

        /// <summary>
        /// The size of the largest message content buffer, in bytes
        /// </summary>
        public static ParameterDefinition<long> MaxRequestContentBufferSize { get; } =
            new ParameterDefinition<long>("MaxRequestContentBufferSize");

        /// <summary>
        /// The handler preauthenticates requests.
        /// </summary>
        public static ParameterDefinition<bool> PreAuthenticate { get; } =
            new ParameterDefinition<bool>("PreAuthenticate");

        /// <summary>
        /// The proxy information used by the handler.
        /// </summary>
        public static ParameterDefinition<IWebProxy> Proxy { get; } = new ParameterDefinition<IWebProxy>("Proxy");

        /// <summary>
        /// Determines whether the handler uses the CookieContainer proerty to store server cookies and uses these cookies when sending requests.
        /// </summary>
        public static ParameterDefinition<bool> UseCookies { get; } =
            new ParameterDefinition<bool>("UseCookies");

        /// <summary>
        /// Determines whether the handler uses the Proxy property for all requests.
        /// </summary>
        public static ParameterDefinition<bool> UseProxy { get; } = new ParameterDefinition<bool>("UseProxy");

        /// <summary>
        /// Determines whether the handler sends an Authorization header with the request.
        /// </summary>
        public static ParameterDefinition<bool> UseDefaultCredentials { get; } =
            new ParameterDefinition<bool>("UseDefaultCredentials");

        /// <summary>
        /// Specifies a timespan value that sets the connect timeout duration.
        /// </summary>
        public static ParameterDefinition<TimeSpan> ConnectTimeout { get; } =
            new ParameterDefinition<TimeSpan>("ConnectTimeout");
        /// <summary>
        /// Specifies additional user data for the request.
        /// </summary>
        public static ParameterDefinition<object> UserData { get; } = new ParameterDefinition<object>("UserData");

        /// <summary>
        /// Gets a property value that matches the provided type and name.
        /// </summary>
        /// <typeparam name="TValue">The expected type of the property</typeparam>
        /// <param name="this">The instance to obtain the property from</param>
        /// <param name="property"> The property definition</param>
        /// <returns>The property value, or nothing if it is not set.</returns>
        public static Maybe<TValue> GetProperty<TValue>(this HttpRequestMessage @this, ParameterDefinition<TValue> property) {
            object value;
            // The lookup is by property.Name only, so definitions sharing a name share one slot. A
            // stored value of another type makes the cast throw InvalidCastException, and a stored
            // null throws when TValue is a value type. A missing key yields Nothing rather than
            // default(TValue).
            return @this.Properties.TryGetValue(property.Name, out value) ? (Maybe<TValue>) (TValue) value : (Maybe<TValue>) Maybe.Nothing;
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <typeparam name="TValue">The type of the property.</typeparam>
        /// <param name="this">The <see cref="HttpRequestMessage"/> instance.</param>
        /// <param name="property">The property definition.</param>
        /// <param name="value">The value.</param>
        public static void SetProperty<TValue>(this HttpRequestMessage @this, ParameterDefinition<TValue> property, TValue value) {
            // Values are stored in the request's own Properties dictionary, so they travel with
            // that message. HttpResponse reads UserData back this way through the response's
            // RequestMessage.
            ParameterDefinition.Set(@this.Properties, property, value);
        }
    }
}
