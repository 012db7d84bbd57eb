/*
 * Client side of the token service, working through an IWebApiClient. It issues tokens from a
 * grant, asks for the status of the current or a given access token, and reads the claims of a
 * token. The options built in the constructor turn authorization off by default, and the status
 * call turns it back on when it is given no token. Each call sets its body format or authorization
 * on options cloned from the stored ones, not on the field itself. The issue and claims calls
 * write their body into a memory stream, which is rewound and kept open until the response has
 * been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Token
{
    public sealed class Client : ITokenService
    {
        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;

        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            // When Clone gives null, fresh options are used that send requests without the web
            // client's authorization. Because this line never leaves the field null, no OrNew is
            // needed before the prefixes below.
            _requestOptions = requestOptions.Clone() ?? new RequestOptions { UseAuthorization = false };
            if (prependRouteAndVersionPrefix)
            {
                _requestOptions = _requestOptions.AddRoutePrefix<ITokenServiceContract>().WithVersionPrefix<ITokenServiceContract>();
            }
        }

        public Client([NotNull] IWebApiClient client, Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        public async Task<TokenResponse> IssueAsync(TokenRequest request, CancellationToken cancellation = default)
        {
            var options = _requestOptions.Clone().OrNew();
            options.RequestFormat = MediaType.FormUrlEncoded;

            using (var streamRequest = new MemoryStream())
            using (var writer = new StreamWriter(streamRequest))
            {
                writer.Write(request.ToQueryString());
                await writer.FlushAsync().ConfigureAwait(false);
                // Writing leaves the stream positioned at its end. Rewinding makes the request
                // body start at the first byte; without it the body would be empty.
                streamRequest.Seek(0, SeekOrigin.Begin);
                // The call is awaited inside the using blocks, so the writer and stream are
                // disposed only after the response has arrived, not while the request may still be
                // reading the body.
                return await _client
                    .InvokeAsync<ITokenServiceContract, TokenResponse>(_ => _.IssueAsync(streamRequest), options, cancellation)
                    .GetResponseAsync()
                    .ConfigureAwait(false);
            }
        }

        public Task<IEnumerable<Claim>> GetStatusAsync(string accessToken = null, CancellationToken cancellation = default)
        {
            var requestOptions = _requestOptions.Clone().OrNew();
            // With no token given, the web client's own authorization is turned on for this call.
            // Otherwise the given token is sent as a bearer header, so "abc" becomes "Bearer abc".
            if (accessToken == null)
            {
                requestOptions.UseAuthorization = true;
            }
            else
            {
                requestOptions.Headers["Authorization"] = new AuthenticationHeaderValue("Bearer", accessToken).ToString();
            }

            return _client
                .InvokeAsync<ITokenServiceContract, IEnumerable<Claim>>(_ => _.GetInfoAsync(), requestOptions, cancellation)
                .GetResponseAsync();
        }

        public async Task<IEnumerable<Claim>> GetClaimsAsync(string accessToken, CancellationToken cancellation = default)
        {
            var options = _requestOptions.Clone().OrNew();
            // The raw token text is the whole body, sent as binary rather than as form data as in
            // IssueAsync.
            options.RequestFormat = MediaType.Binary;

            using (var streamRequest = new MemoryStream())
            using (var writer = new StreamWriter(streamRequest))
            {
                await writer.WriteAsync(accessToken).ConfigureAwait(false);
                await writer.FlushAsync().ConfigureAwait(false);
                streamRequest.Seek(0, SeekOrigin.Begin);

                return await _client
                    .InvokeAsync<ITokenServiceContract, IEnumerable<Claim>>(_ => _.GetClaimsAsync(streamRequest), options, cancellation)
                    .GetResponseAsync()
                    .ConfigureAwait(false);
            }
        }
    }
}
