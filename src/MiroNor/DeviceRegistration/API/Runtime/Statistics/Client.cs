/*
 * Calls the statistics contract of the remote API for one registration: reading its samples and
 * adding one sample. The constructor settles the request options once and stores them. Each call
 * then combines those stored options with its own optional arguments and invokes the contract
 * through the shared web API client. A read returns the typed response, while a write only checks
 * the response.
 */
using System;
using MiroNor.Common;
using MiroNor.DeviceRegistration.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.DeviceRegistration.API.Common.Statistics;
using IService = MiroNor.DeviceRegistration.API.Common.Statistics.IService;

namespace MiroNor.DeviceRegistration.API.Runtime.Statistics {

    /// <summary>
    /// Used on its own or created lazily by the aggregate runtime client, which always passes true
    /// for prependRouteAndVersionPrefix.
    /// </summary>
    public sealed class Client: IService {
        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;

        public Client([NotNull]
                      IWebApiClient client,
                      [CanBeNull]
                      RequestOptions requestOptions = null,
                      bool prependRouteAndVersionPrefix = false) {
            _client = client;
            // Both fields are set only here, so every call uses the options settled at
            // construction.
            _requestOptions = requestOptions.Clone();
            if (prependRouteAndVersionPrefix) {
                // Adds both the route and the version prefix of IServiceContract. The route comes
                // first, and both are applied on top of any prefix the caller already put in the
                // options.
                _requestOptions = _requestOptions.OrNew()
                                                 .AddRoutePrefix<IServiceContract>()
                                                 .WithVersionPrefix<IServiceContract>();
            }
        }

        public
            Client([NotNull]
                   IWebApiClient client,
                   [NotNull]
                   Uri relativeOrAbsoluteUri,
                   [CanBeNull]
                   RequestOptions requestOptions = null,
                   bool prependRouteAndVersionPrefix = false) : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions,
                                                                      prependRouteAndVersionPrefix) {}

        /// <summary>
        /// The registration URI is passed as a delegate over the settings, so the value is not read
        /// in this constructor.
        /// </summary>
        public
            Client([NotNull]
                   IWebApiClient client,
                   [NotNull]
                   ISettings settings,
                   [CanBeNull]
                   RequestOptions requestOptions = null,
                   bool prependRouteAndVersionPrefix = false) : this(client.WithAddress(()
                                                                                            => settings.RegistrationUri),
                                                                      requestOptions
                                                                    , prependRouteAndVersionPrefix) {}

        #region Implementation of IService

        /// <summary>
        /// The lambda only names the contract method and its argument for InvokeAsync. Per-call
        /// optionalArguments are turned into request options on top of the stored ones, and
        /// GetResponseAsync yields the sample list.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<StatisticsSample>>
            GetSamplesAsync(Guid registrationId,
                            OptionalArguments optionalArguments = null,
                            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            => _client.InvokeAsync<IServiceContract,
                    System.Collections.Generic.IEnumerable<StatisticsSample>>(_ => _.GetSamplesAsync(registrationId), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken).GetResponseAsync();

        /// <summary>
        /// Same call path as GetSamplesAsync, but ValidateAsync is used instead of
        /// GetResponseAsync, so the returned task carries no result.
        /// </summary>
        public System.Threading.Tasks.Task
            AddSampleAsync(Guid registrationId,
                           StatisticsSample sample,
                           OptionalArguments optionalArguments = null,
                           System.Threading.CancellationToken cancellationToken =
                               default(System.Threading.CancellationToken))
            => _client.InvokeAsync<MiroNor.DeviceRegistration.API.Common.Statistics.IServiceContract>(_ => _.AddSampleAsync(registrationId, sample), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken).ValidateAsync();

        #endregion

    }

}
