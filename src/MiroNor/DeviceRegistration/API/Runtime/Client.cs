/*
 * Exposes one object that serves device registration, registrations management and statistics by
 * handing each call to one of three sub-clients. The sub-clients share one web API client and one
 * set of request options, and each is built only on first use. The constructor finalizes the
 * options first: it clones them and optionally adds this service's route prefix. Each sub-client
 * is then created with its third argument set to true. For the statistics sub-client, that adds
 * its own contract's route and version prefix after the prefix added here.
 */
using System;
using MiroNor.Common;
using MiroNor.DeviceRegistration.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Common.Registrations;
using MiroNor.DeviceRegistration.API.Common.Statistics;

namespace MiroNor.DeviceRegistration.API.Runtime {

    /// <summary>
    /// The implemented interfaces have members with the same names, such as the two GetLogsAsync
    /// methods. Explicit implementations keep them apart. As a result, a variable typed as Client
    /// reaches the operations only through the three properties, while an interface reference
    /// reaches them directly.
    /// </summary>
    public sealed class
        Client: Common.IService, IRegistrationService, IRegistrationsService, Common.Statistics.IService {

        #region Fields

        /// <summary>
        /// Each Lazy below is built with a plain factory, so the default ExecutionAndPublication
        /// mode applies: concurrent first reads create the sub-client once and all callers share
        /// that instance.
        /// </summary>
        private readonly Lazy<Device.Client> _registrationClient;
        /// <summary>
        /// Serves every IRegistrationsService member of this class through RegistrationsService.
        /// </summary>
        private readonly Lazy<Registrations.Client> _registrationsClient;
        /// <summary>
        /// Serves the Common.Statistics.IService members, which are separate from
        /// IRegistrationsService.GetStatisticsSamplesAsync.
        /// </summary>
        private readonly Lazy<Statistics.Client> _registrationsStatisticsClient;

        #endregion

        #region Constructors

        /// <summary>
        /// Main constructor; the other two only change the address of the web API client and then
        /// call this one. No network work happens here; the factories stored below run only when a
        /// property is first read.
        /// </summary>
        public
            Client([NotNull]
                   IWebApiClient client,
                   [CanBeNull]
                   RequestOptions requestOptions = null,
                   bool prependRouteAndVersionPrefix = false) {
            // The parameter is reassigned here and possibly again on the next lines. The factory
            // lambdas capture this same variable, so every sub-client receives the final value,
            // including any prefix added below.
            requestOptions = requestOptions.Clone();
            // Adds the route prefix of Common.IService only, with no version prefix. The version
            // prefix comes from the sub-client when it handles its own contract. For statistics
            // calls with this flag set, the order is this route prefix, then the statistics
            // contract route, then its version.
            if (prependRouteAndVersionPrefix)
                requestOptions = requestOptions.OrNew().AddRoutePrefix<Common.IService>();
            // The positional true tells each sub-client to apply its own prefixes. This happens
            // whatever value prependRouteAndVersionPrefix has at this level.
            _registrationClient = new Lazy<Device.Client>(() => new
                                                              Device.Client(client,
                                                                            requestOptions:
                                                                            requestOptions,
                                                                            true));
            _registrationsClient =
                new Lazy<Registrations.Client>(() => new
                                                       Registrations.Client(client,
                                                                            requestOptions:
                                                                            requestOptions,
                                                                            true));
            _registrationsStatisticsClient =
                new Lazy<Statistics.Client>(() => new
                                                      Statistics.Client(client,
                                                                        requestOptions:
                                                                        requestOptions,
                                                                        true));
        }

        /// <summary>
        /// Binds the web API client to the given URI, relative or absolute, before the main
        /// constructor stores it. The main constructor then hands it to all three sub-clients.
        /// </summary>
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
        /// Passes a delegate over settings.RegistrationUri instead of a value read now. When the
        /// URI is evaluated is decided by WithAddress.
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
        #endregion

        #region Implementation of IService

        /// <summary>
        /// The first read of any of these properties runs that sub-client's factory. Each explicit
        /// member below goes through these properties, so it triggers the same lazy creation.
        /// </summary>
        public IRegistrationService RegistrationService => _registrationClient.Value;

        public IRegistrationsService RegistrationsService => _registrationsClient.Value;

        /// <summary>
        /// Named StatisticsService but typed as Common.Statistics.IService, matching the interface
        /// this class implements under the same alias.
        /// </summary>
        public Common.Statistics.IService StatisticsService => _registrationsStatisticsClient.Value;

        /// <summary>
        /// Device-side operations that take no registration id; the registration the call applies
        /// to is not chosen here.
        /// </summary>
        System.Threading.Tasks.Task<RegistrationResponse>
            IRegistrationService.RegisterAsync(RegistrationData model,
                                               System.Threading.CancellationToken cancellationToken)
            => RegistrationService.RegisterAsync(model, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationService.MarkAsUnregisteredAsync(System.Threading.CancellationToken cancellationToken)
            => RegistrationService.MarkAsUnregisteredAsync(cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationService.SendSettingsAsync(System.Collections.Generic.IDictionary<string,
                                                       System.Collections.Generic.IDictionary<string, object>> settings,
                                                   System.Threading.CancellationToken cancellationToken)
            => RegistrationService.SendSettingsAsync(settings, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationService.UploadLogAsync(string logFileName,
                                                System.IO.Stream logFile,
                                                System.Threading.CancellationToken cancellationToken)
            => RegistrationService.UploadLogAsync(logFileName, logFile, cancellationToken);

        /// <summary>
        /// The device-side log listing. It is distinct from IRegistrationsService.GetLogsAsync
        /// further down, which takes an explicit registration id.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>
            IRegistrationService.GetLogsAsync(OptionalArguments optionalArguments,
                                              System.Threading.CancellationToken cancellationToken)
            => RegistrationService.GetLogsAsync(optionalArguments, cancellationToken);

        /// <summary>
        /// Management operations keyed by deviceRegistrationId; every one forwards arguments
        /// unchanged to the registrations sub-client.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<MiroNor.DeviceRegistration.API.Common.Registration>>
            IRegistrationsService.GetAsync(OptionalArguments optionalArguments,
                                           System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetAsync(optionalArguments, cancellationToken);

        System.Threading.Tasks.Task<MiroNor.DeviceRegistration.API.Common.Registration>
            IRegistrationsService.GetByIdAsync(System.Guid deviceRegistrationId,
                                               System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetByIdAsync(deviceRegistrationId, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.UpdateNameAsync(System.Guid deviceRegistrationId,
                                                  string name,
                                                  System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.UpdateNameAsync(deviceRegistrationId, name, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.UpdateStatusAsync(System.Guid deviceRegistrationId,
                                                    MiroNor.DeviceRegistration.Common.Model.RegistrationStatus status,
                                                    System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.UpdateStatusAsync(deviceRegistrationId, status,
                                                      cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.DeleteAsync(System.Guid deviceRegistrationId,
                                              System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.DeleteAsync(deviceRegistrationId, cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string,
                                         System.Collections.Generic.IDictionary<string, object>>>
            IRegistrationsService.GetSettingsAsync(System.Guid deviceRegistrationId,
                                                   System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetSettingsAsync(deviceRegistrationId, cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<RegistrationParameter2>>
            IRegistrationsService.GetParametersAsync(Guid deviceRegistrationId,
                                                     OptionalArguments optionalArguments,
                                                     System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetParametersAsync(deviceRegistrationId,
                                                       optionalArguments,
                                                       cancellationToken);

        /// <summary>
        /// Lists the logs of the given registration. Only the explicit interface prefix separates
        /// it from the device-side GetLogsAsync above.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>>
            IRegistrationsService.GetLogsAsync(System.Guid deviceRegistrationId,
                                               OptionalArguments optionalArguments,
                                               System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetLogsAsync(deviceRegistrationId, optionalArguments, cancellationToken);

        System.Threading.Tasks.Task<BinaryFile>
            IRegistrationsService.GetLogFileAsync(System.Guid deviceRegistrationId,
                                                  string logFileName,
                                                  System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetLogFileAsync(deviceRegistrationId, logFileName, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.DeleteLogAsync(System.Guid deviceRegistrationId,
                                                 string logFileName,
                                                 System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.DeleteLogAsync(deviceRegistrationId, logFileName, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.AddOrUpdateParametersAsync(System.Guid deviceRegistrationId,
                                                             System.Collections.Generic.IEnumerable
                                                                 <RegistrationParameter>
                                                                 parameters,
                                                             System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.AddOrUpdateParametersAsync(deviceRegistrationId,
                                                               parameters,
                                                               cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.LifeSignAsync(System.Guid deviceRegistrationId,
                                                System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.LifeSignAsync(deviceRegistrationId, cancellationToken);

        /// <summary>
        /// Goes to the registrations sub-client, not the statistics one, and returns
        /// Common.Registrations.StatisticsSample, a different type from the statistics service
        /// samples below.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Common.Registrations.StatisticsSample>>
            IRegistrationsService.GetStatisticsSamplesAsync(System.Guid deviceRegistrationId,
                                                            MiroNor.DeviceRegistration.Common.Model.StatisticsSampleType sampleType,
                                                            OptionalArguments optionalArguments,
                                                            System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.GetStatisticsSamplesAsync(deviceRegistrationId, sampleType,
                                                              optionalArguments, cancellationToken);

        System.Threading.Tasks.Task
            IRegistrationsService.UpdateOwnerAsync(System.Guid deviceRegistrationId,
                                                   System.Guid userId,
                                                   System.Threading.CancellationToken cancellationToken)
            => RegistrationsService.UpdateOwnerAsync(deviceRegistrationId, userId, cancellationToken);

        /// <summary>
        /// Statistics service members; here the id parameter is named registrationId and forwards
        /// to the lazily created statistics sub-client.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Common.Statistics.StatisticsSample>>
            Common.Statistics.IService.GetSamplesAsync(System.Guid registrationId, OptionalArguments optionalArguments, System.Threading.CancellationToken cancellationToken)
            => StatisticsService.GetSamplesAsync(registrationId, optionalArguments, cancellationToken);

        /// <summary>
        /// Completes when the sub-client's task completes; no result is returned.
        /// </summary>
        System.Threading.Tasks.Task 
            Common.Statistics.IService.AddSampleAsync(Guid registrationId, Common.Statistics.StatisticsSample sample, OptionalArguments optionalArguments,
                           System.Threading.CancellationToken cancellationToken) =>
            StatisticsService.AddSampleAsync(registrationId, sample, optionalArguments, cancellationToken);

        #endregion

    }

}
