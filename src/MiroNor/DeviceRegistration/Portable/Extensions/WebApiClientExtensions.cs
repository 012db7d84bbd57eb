/*
 * Adds device-identity headers and registration-token handling to a web API client. The device id
 * header is fixed when it can be read immediately. The registration id header is computed on each
 * request. The token behavior attaches the token to requests and, on a 417 response, asks the
 * registrar to refresh the token and retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using MiroNor.Common.Device;
using MiroNor.Common.Log;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.DeviceRegistration.Common;
using MiroNor.DeviceRegistration.Common.Extensions;

namespace MiroNor.DeviceRegistration.Portable.Extensions
{
	public static class WebApiClientExtensions
	{
		public static IWebApiClient WithDeviceIdHeader(this IWebApiClient client, IDeviceManager deviceManager)
		{
			// Any exception from GetId is swallowed and turned into null, meaning no header.
			Func<IDictionary<string, object>> getDefaultHeaders = () =>
			{
				try
				{
					var deviceId = deviceManager.GetId();

					return new Dictionary<string, object>
					{
						{ "X-NbDeviceId", deviceId },
					};
				}
				catch
				{
					return null;
				}
			};

			var defaultHeaders = getDefaultHeaders();

			// If the id is readable now, a fixed dictionary is used. Otherwise the factory itself
			// is handed over in place of a fixed dictionary.
			if (defaultHeaders != null)
				return client.WithDefaultHeaders(defaultHeaders);
			else
				return client.WithDefaultHeaders(getDefaultHeaders);
		}

		public static IWebApiClient WithDeviceRegistrationIdHeader(this IWebApiClient client, ISettings settings)
		{
			return client.WithDefaultHeaders(() =>
			{
				var registrationId = settings.RegistrationId;

				// An empty Guid means the device is not registered yet, so no header is sent.
				if (registrationId == global::System.Guid.Empty)
					return null;

				return new Dictionary<string, object>
				{
					{ "X-NbDeviceRegistrationId", registrationId },
				};
			});
		}

		public static IWebApiClient WithDeviceRegistrationToken(this IWebApiClient client, IDeviceRegistrar registrar)
		{
			// One instance serves both as the request behavior and as the handler for
			// ExpectationFailed responses.
			var behavior = new DeviceRegistrationBehavior(registrar);

			client.AddRequestBehavior(behavior);
			client.AddResponseBehavior(HttpStatusCode.ExpectationFailed, behavior);
			return client;
		}

		class DeviceRegistrationBehavior : IWebApiRequestBehavior, IWebApiResponseBehavior
		{
			readonly IDeviceRegistrar _registrator;

			public DeviceRegistrationBehavior(IDeviceRegistrar registrator)
			{
				_registrator = registrator;
			}

			Task IWebApiRequestBehavior.Apply(WebApiRequestContext context)
			{
				// Without a token, the request goes out without registration data.
				if (_registrator.TryGetToken(out var registrationToken))
					context.Client.AddDeviceRegistration(registrationToken);

				return global::System.Threading.Tasks.Task.CompletedTask;
			}

			async Task<IWebApiBehaviorResponse> IWebApiResponseBehavior.Apply<T>(WebApiRequest request, global::System.Net.Http.HttpResponseMessage response)
			{
				// The token actually sent with the failed request is passed, and a successful
				// update triggers a retry of the request.
				if (await _registrator.TryUpdateTokenAsync(response.RequestMessage.Headers.GetRegistrationToken()))
					return WebApiBehaviorResponse.Retry;

				return WebApiBehaviorResponse.Continue;
			}
		}
	}
}
