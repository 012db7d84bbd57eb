/*
 * Fetches settings for a company, application, version and platform from a remote contract through
 * an injected web API client. The constructors work the same way as in the company client: cloned
 * options, optional route and version prefixes, and an optional address. The single query turns
 * the response into a SettingsResult, which is empty when the server reports that nothing changed.
 */
namespace MiroNor.Configuration.API.Runtime.Settings
{
    using MiroNor.Common.Annotations;
    using MiroNor.Common.Net.Http;
    using Common.Settings;
    using System;
    using System.Linq.Expressions;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class Client : ISettingsService
    {
        readonly IWebApiClient _client;
        readonly RequestOptions _requestOptions;

        public Client(
            [NotNull]
            IWebApiClient client,
            [CanBeNull]
            RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            if (prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew()
                    .AddRoutePrefix<ISettingsServiceContract>()
                    .WithVersionPrefix<ISettingsServiceContract>();
        }

        public Client(
            [NotNull]
            IWebApiClient client,
            [NotNull]
            Uri relativeOrAbsoluteUri,
            [CanBeNull]
            RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        public async Task<SettingsResult> GetSettingsAsync(string cid, string appKey, string version, MiroNor.Common.Device.OperatingSystems platform, CancellationToken cancellationToken = default)
        {
            Expression<Func<ISettingsServiceContract, Task<SettingsData>>> method =
                _ => _.GetSettingsAsync(cid, appKey, version, platform);

            // Unlike the company queries, no per-call arguments are merged here, and the stored
            // options are sent as they are.
            var response = await _client
                .InvokeAsync(method, _requestOptions, cancellationToken)
                .ConfigureAwait(false);
            // This check comes before the status code, so a failed call surfaces as its exception
            // instead of as a result.
            if (response.Exception != null)
                throw response.Exception;

            // A 304 Not Modified yields an empty result. Any other status keeps the content plus
            // the ETag value, which is null when no ETag header came back.
            return response.StatusCode == HttpStatusCode.NotModified
                ? new SettingsResult()
                : new SettingsResult(response.Content, response.ResponseHeaders.ETag?.Tag);
        }
    }
}
