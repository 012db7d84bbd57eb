/*
 * Calls the registration service on behalf of a device. Each method turns one call on
 * IRegistrationServiceContract into a request through the wrapped IWebApiClient, using options
 * fixed at construction. Calls that return data unwrap it with GetResponseAsync, and calls without
 * a result check the outcome with ValidateAsync. The constructors differ only in how the client's
 * address is set before they delegate to the first one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.Common;

namespace MiroNor.DeviceRegistration.API.Runtime.Device
{
	public sealed class Client : IRegistrationService
	{
		private readonly IWebApiClient _client;
		private readonly RequestOptions _requestOptions;

		/// <summary>
		/// Stores the result of Clone on the given options. When prependRouteAndVersionPrefix is
		/// true, the route and version prefixes declared for the contract are added, with OrNew
		/// supplying options if none were given.
		/// </summary>
		public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
		{
			_client = client;
			_requestOptions = requestOptions.Clone();
			if (prependRouteAndVersionPrefix)
			{
				_requestOptions = _requestOptions
					.OrNew()
					.AddRoutePrefix<IRegistrationServiceContract>()
					.WithVersionPrefix<IRegistrationServiceContract>();
			}
		}

		public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
			: this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix) { }

		/// <summary>
		/// Passes a delegate instead of the current RegistrationUri, so reading the setting is left
		/// to the wrapped client.
		/// </summary>
		public Client([NotNull] IWebApiClient client, [NotNull] ISettings settings, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
			: this(client.WithAddress(() => settings.RegistrationUri), requestOptions, prependRouteAndVersionPrefix) { }

		public Task<RegistrationResponse> RegisterAsync(RegistrationData model, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationServiceContract @_) => @_.RegisterAsync(model), _requestOptions, cancellationToken)
				.GetResponseAsync();
		}

		public Task MarkAsUnregisteredAsync(CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationServiceContract @_) => @_.MarkAsUnregisteredAsync(), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task SendSettingsAsync(
			System.Collections.Generic.IDictionary<string, System.Collections.Generic.IDictionary<string, object>> settings,
			CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationServiceContract @_) => @_.SendSettingsAsync(settings), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task UploadLogAsync(string logFileName, System.IO.Stream logFile, CancellationToken cancellationToken = default)
		{
			// Sets the binary request format on the object from Clone().OrNew() rather than on
			// _requestOptions, so only this stream upload is configured for binary content.
			var requestOptions = _requestOptions.Clone().OrNew();
			requestOptions.RequestFormat = MediaType.Binary;
			return _client
				.InvokeAsync((IRegistrationServiceContract @_) => @_.UploadLogAsync(logFileName, logFile), requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task<System.Collections.Generic.IEnumerable<string>> GetLogsAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken = default)
		{
			var newReqOp = _requestOptions.Clone().OrNew();
			// Optional arguments are folded into an options object built by Clone().OrNew() from
			// the shared ones.
			return _client
				.InvokeAsync((IRegistrationServiceContract @_) => @_.GetLogsAsync(), optionalArguments.ToRequestOptions(newReqOp), cancellationToken)
				.GetResponseAsync();
		}
	}
}
