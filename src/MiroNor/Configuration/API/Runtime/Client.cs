/*
 * Gives one entry point for company and settings requests by forwarding each call to one of two
 * sub-clients that share the same web API client. The request options are prepared once in the
 * constructor. Each sub-client is built lazily on first use and receives its own `Clone` of those
 * options. The URI constructor points the web client at an address or path and then delegates to
 * the main constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Configuration.API.Common;
using MiroNor.Configuration.API.Common.Company;
using MiroNor.Configuration.API.Common.Settings;

namespace MiroNor.Configuration.API.Runtime
{
	public sealed class Client : IService, ICompanyService, ISettingsService
	{
		private readonly Lazy<Company.Client> _companyClient;
		private readonly Lazy<Settings.Client> _settingsClient;

		public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null,
			bool prependRouteAndVersionPrefix = false)
		{
			// The route prefix for `IService` is added here, once, to the shared options. Each
			// sub-client still gets `true` for its own prefix flag.
			if(prependRouteAndVersionPrefix)
				requestOptions = requestOptions.OrNew().AddRoutePrefix<IService>();

			// `Lazy` defers building a sub-client until the first call that goes through
			// `CompanyClient` or `SettingsClient`.
			_companyClient = new Lazy<Company.Client>(
				() => new Company.Client(client, RequestOptionsExtensions.Clone(requestOptions), true));
			_settingsClient = new Lazy<Settings.Client>(
				() => new Settings.Client(client, RequestOptionsExtensions.Clone(requestOptions), true));
		}

		public Client([NotNull] IWebApiClient client, Uri uri, [CanBeNull] RequestOptions requestOptions = null,
			bool prependRouteAndVersionPrefix = false)
			: this(uri.IsAbsoluteUri ? client.WithAddress(uri.AbsoluteUri) : client.WithPath(uri.ToString()),
				requestOptions, prependRouteAndVersionPrefix)
		{
		}

		public ICompanyService CompanyClient => _companyClient.Value;

		public ISettingsService SettingsClient => _settingsClient.Value;

		/// <summary>
		/// The interface members below only forward to the lazily created sub-clients.
		/// </summary>
		public Task<IEnumerable<CompanyInfoContract>> GetCompaniesAsync(OptionalArguments optionalArguments = null,
			CancellationToken cancellationToken = default)
			=> CompanyClient.GetCompaniesAsync(optionalArguments, cancellationToken);

		public Task<CompanyInfoDetailsContract> GetCompanyAsync(string cidOrAlias,
			OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
			=> CompanyClient.GetCompanyAsync(cidOrAlias, optionalArguments, cancellationToken);

		public Task<CompanyApplicationContract> GetCompanyApplicationAsync(string cidOrAlias, string appKey,
			Version version, OptionalArguments optionalArguments = null,
			CancellationToken cancellationToken = default)
			=> CompanyClient.GetCompanyApplicationAsync(cidOrAlias, appKey, version, optionalArguments,
				cancellationToken);

		public Task<SettingsResult> GetSettingsAsync(string cid, string appKey, string version,
			OperatingSystems platform, CancellationToken cancellationToken = default)
			=> SettingsClient.GetSettingsAsync(cid, appKey, version, platform, cancellationToken);
	}
}
