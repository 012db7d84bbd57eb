/*
 * Wraps a web API client so that its default headers carry the UI culture of the culture feature
 * as Accept-Language. A callback clears the header and then adds the current culture's name.
 */
using System;
using System.Net.Http.Headers;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.UI.Common.Localization;

namespace MiroNor.UI.Common.Extensions
{
    public static class WebApiClientExtensions
    {
        /// <summary>
        /// Sends the current UI culture as the Accept-Language header of every request.
        /// </summary>
        [NotNull]
        public static IWebApiClient WithAccessLanguage([NotNull] this IWebApiClient client, [NotNull] IUiCultureFeature cultureFeature)
        {
            if (cultureFeature == null)
                throw new ArgumentNullException(nameof(cultureFeature));

            return client.WithDefaultHeaders(headers =>
            {
                // Clearing first drops any language already in the headers, so only the current
                // culture is sent.
                headers.AcceptLanguage.Clear();
                var culture = cultureFeature.Current;
                // The invariant culture has an empty name, so it leaves the header empty instead
                // of sending a blank value.
                if (!string.IsNullOrEmpty(culture?.Name))
                    headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(culture.Name));
            });
        }
    }
}
