/*
 * Calls the registrations management service for any registration by id. It lists and reads
 * registrations, changes their name, status and owner, deletes them, reads settings, parameters,
 * statistics and logs, and adds or updates parameters. As in the device client, each method maps a
 * call on IRegistrationsServiceContract onto the wrapped IWebApiClient with options fixed at
 * construction. Results are unwrapped with GetResponseAsync, and calls without a result are
 * checked with ValidateAsync. GetLogFileAsync is the one method that reads the raw response
 * itself, to take the file name from the headers.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.DeviceRegistration.API.Common.Registrations;
using MiroNor.DeviceRegistration.Common;

namespace MiroNor.DeviceRegistration.API.Runtime.Registrations
{
	public sealed class Client : IRegistrationsService
	{
		private readonly IWebApiClient _client;
		private readonly RequestOptions _requestOptions;

		/// <summary>
		/// Stores the result of Clone on the given options and, when requested, adds the route and
		/// version prefixes declared for IRegistrationsServiceContract.
		/// </summary>
		public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
		{
			_client = client;
			_requestOptions = requestOptions.Clone();
			if (prependRouteAndVersionPrefix)
			{
				_requestOptions = _requestOptions
					.OrNew()
					.AddRoutePrefix<IRegistrationsServiceContract>()
					.WithVersionPrefix<IRegistrationsServiceContract>();
			}
		}

		public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
			: this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix) { }

		/// <summary>
		/// The address is read through a delegate over settings.RegistrationUri, the same setting
		/// the device client uses.
		/// </summary>
		public Client([NotNull] IWebApiClient client, [NotNull] ISettings settings, [CanBeNull] RequestOptions requestOptions = default, bool prependRouteAndVersionPrefix = default)
			: this(client.WithAddress(() => settings.RegistrationUri), requestOptions, prependRouteAndVersionPrefix) { }

		/// <summary>
		/// Optional arguments become this call's request options through ToRequestOptions, starting
		/// from _requestOptions. Here _requestOptions is passed directly, whereas the device client
		/// clones it first.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<Common.Registration>> GetAsync(OptionalArguments optionalArguments = default, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
				.GetResponseAsync();
		}

		public Task<Common.Registration> GetByIdAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetByIdAsync(deviceRegistrationId), _requestOptions, cancellationToken)
				.GetResponseAsync();
		}

		public Task UpdateNameAsync(Guid deviceRegistrationId, string name, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.UpdateNameAsync(deviceRegistrationId, name), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task UpdateStatusAsync(Guid deviceRegistrationId, DeviceRegistration.Common.Model.RegistrationStatus status, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.UpdateStatusAsync(deviceRegistrationId, status), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task DeleteAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.DeleteAsync(deviceRegistrationId), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.IDictionary<string, object>>> GetSettingsAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetSettingsAsync(deviceRegistrationId), _requestOptions, cancellationToken)
				.GetResponseAsync();
		}

		/// <summary>
		/// Returns the RegistrationParameter2 type, while AddOrUpdateParametersAsync takes
		/// RegistrationParameter.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<Common.RegistrationParameter2>> GetParametersAsync(Guid deviceRegistrationId, OptionalArguments optionalArguments = default, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetParametersAsync(deviceRegistrationId), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
				.GetResponseAsync();
		}

		public Task<System.Collections.Generic.IEnumerable<string>> GetLogsAsync(Guid deviceRegistrationId, OptionalArguments optionalArguments, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetLogsAsync(deviceRegistrationId), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
				.GetResponseAsync();
		}

		public async Task<BinaryFile> GetLogFileAsync(Guid deviceRegistrationId, string logFileName, CancellationToken cancellationToken = default)
		{
			// Awaited directly rather than through GetResponseAsync or ValidateAsync, because the
			// headers are needed alongside the content.
			var response = await _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetLogFileAsync(deviceRegistrationId, logFileName), _requestOptions, cancellationToken)
				.ConfigureAwait(false);

			string filename;
			// The server's Content-Disposition file name wins. For example, a header of
			// attachment; filename=app.log gives app.log, and without the header the requested
			// logFileName is kept.
			if (response.TryGetHeaderValues("Content-Disposition", out var headerValues))
			{
				filename = ContentDispositionHeaderValue.Parse(headerValues.FirstOrDefault()).FileName;
			}
			else
			{
				filename = logFileName;
			}

			// The file name is resolved before the success check, so a Content-Disposition header
			// on a failed response is still parsed. On failure, the exception carried by the
			// response is thrown.
			if (!response.IsSucceed)
			{
				throw response.Exception;
			}
			// Wraps the response content together with the resolved file name.
			return new BinaryFile(response.Content, filename);
		}

		public Task DeleteLogAsync(Guid deviceRegistrationId, string logFileName, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.DeleteLogAsync(deviceRegistrationId, logFileName), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		public Task AddOrUpdateParametersAsync(Guid deviceRegistrationId, System.Collections.Generic.IEnumerable<Common.RegistrationParameter> parameters, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.AddOrUpdateParametersAsync(deviceRegistrationId, parameters), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		/// <summary>
		/// Reports a life sign for the registration, sending nothing beyond its id.
		/// </summary>
		public Task LifeSignAsync(Guid deviceRegistrationId, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.LifeSignAsync(deviceRegistrationId), _requestOptions, cancellationToken)
				.ValidateAsync();
		}

		/// <summary>
		/// The sample type is part of the contract call, while the optional arguments again shape
		/// the request options.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<Common.Registrations.StatisticsSample>> GetStatisticsSamplesAsync(Guid deviceRegistrationId, DeviceRegistration.Common.Model.StatisticsSampleType sampleType, OptionalArguments optionalArguments = default, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.GetStatisticsSamplesAsync(deviceRegistrationId, sampleType), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
				.GetResponseAsync();
		}

		public Task UpdateOwnerAsync(Guid deviceRegistrationId, Guid userId, CancellationToken cancellationToken = default)
		{
			return _client
				.InvokeAsync((IRegistrationsServiceContract @_) => @_.UpdateOwnerAsync(deviceRegistrationId, userId), _requestOptions, cancellationToken)
				.ValidateAsync();
		}
	}
}
