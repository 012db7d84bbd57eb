// Stands in for Xamarin.Essentials.WebAuthenticator (the package is not served for .NET): instead of showing the
// sign-in page in a browser, it requests the page over HTTP with redirects turned off and follows the http(s)
// redirects itself (keeping cookies, as a browser would) until one points at the callback scheme; the values in
// that redirect's query and fragment are the result. A page that answers without such a redirect (one that would
// wait for the user) fails the call, as a user's cancel does on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Signs in through a web page that redirects to the application's callback URI when done.</summary>
    public static class WebAuthenticator
    {
        private const int MaxRedirects = 20;

        /// <summary>Opens <paramref name="url"/> and waits for the redirect to <paramref name="callbackUrl"/>.</summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));
            if (callbackUrl == null)
                throw new ArgumentNullException(nameof(callbackUrl));

            string callbackPrefix = callbackUrl.Scheme + ":";
            using (var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            using (var client = new HttpClient(handler))
            {
                Uri current = url;
                for (int hop = 0; hop <= MaxRedirects; hop++)
                {
                    using (var response = await client.GetAsync(current).ConfigureAwait(false))
                    {
                        int status = (int)response.StatusCode;
                        string location = response.Headers.NonValidated.TryGetValues("Location", out var values)
                            ? values.FirstOrDefault()
                            : null;
                        if (status < 300 || status >= 400 || string.IsNullOrEmpty(location))
                            throw new TaskCanceledException(
                                $"The sign-in page {current} answered {status} {response.ReasonPhrase} without redirecting to {callbackUrl}.");

                        if (location.StartsWith(callbackPrefix, StringComparison.OrdinalIgnoreCase))
                            return new WebAuthenticatorResult(location);

                        current = new Uri(current, location);
                        if (current.Scheme != Uri.UriSchemeHttp && current.Scheme != Uri.UriSchemeHttps)
                            throw new TaskCanceledException($"The sign-in page redirected to {current}, not to {callbackUrl}.");
                    }
                }

                throw new TaskCanceledException($"The sign-in page redirected more than {MaxRedirects} times.");
            }
        }
    }

    /// <summary>The values the sign-in page handed back in its redirect to the callback URI.</summary>
    public class WebAuthenticatorResult
    {
        /// <summary>Creates an empty result.</summary>
        public WebAuthenticatorResult()
        {
        }

        /// <summary>Creates a result from the values of the query and the fragment of <paramref name="callbackUri"/>.</summary>
        public WebAuthenticatorResult(Uri callbackUri)
            : this(callbackUri?.OriginalString)
        {
        }

        internal WebAuthenticatorResult(string callbackUri)
        {
            if (string.IsNullOrEmpty(callbackUri))
                return;

            int query = callbackUri.IndexOf('?');
            int fragment = callbackUri.IndexOf('#');
            if (query >= 0)
                Parse(fragment > query ? callbackUri.Substring(query + 1, fragment - query - 1) : callbackUri.Substring(query + 1));
            if (fragment >= 0)
                Parse(callbackUri.Substring(fragment + 1));
        }

        /// <summary>Gets the time the result was received.</summary>
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>Gets all values, by name.</summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>Gets the value of "access_token".</summary>
        public string AccessToken => Get("access_token");

        /// <summary>Gets the value of "refresh_token".</summary>
        public string RefreshToken => Get("refresh_token");

        /// <summary>Sets a value.</summary>
        public void Put(string key, string value) => Properties[key] = value;

        /// <summary>Gets a value, or null when the redirect did not carry it.</summary>
        public string Get(string key) => Properties.TryGetValue(key, out string value) ? value : null;

        private void Parse(string pairs)
        {
            foreach (string pair in pairs.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Decode(equals < 0 ? pair : pair.Substring(0, equals));
                Put(key, equals < 0 ? string.Empty : Decode(pair.Substring(equals + 1)));
            }
        }

        private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
