using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Cryptography;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Reflection;

namespace MiroNor.Common.Net.Http
{
	/// <summary>
	/// Various extensions to simplify common usage of the WebApi-client
	/// </summary>
	public static class WebApiClientExtensions
	{
		#region - Client Extensions -

		/// <summary>
		/// A client with a predefined address
		/// </summary>
		/// <param name="client">client to enhance with base-address</param>
		/// <param name="baseAddress">base-address of requests</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithAddress([NotNull] this IWebApiClient client, [NotNull] string baseAddress)
		{
			if (client     == null) throw new ArgumentNullException(nameof(client));
			if (baseAddress == null) throw new ArgumentNullException(nameof(baseAddress));
			// The slash is appended once, here. This keeps the last path segment when relative
			// paths are resolved against the address with Uri.
			baseAddress = baseAddress.AppendSlashIfNeeded();

			return new WebApiClientWithAddress(client, () => baseAddress);
		}

		/// <summary>
		/// A client with a predefined address based on a function
		/// </summary>
		/// <param name="client">client to enhance with base-address</param>
		/// <param name="getBaseAddress">function to retrieve the base-address</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithAddress([NotNull] this IWebApiClient client, [NotNull] Func<string> getBaseAddress)
		{
			if (client         == null) throw new ArgumentNullException(nameof(client));
			if (getBaseAddress == null) throw new ArgumentNullException(nameof(getBaseAddress));

			// The function runs on every BaseAddress read, once per request, so the address may
			// change between requests.
			return new WebApiClientWithAddress(client, () => getBaseAddress().AppendSlashIfNeeded());
		}

		/// <summary>
		/// A client with default client-certificate added
		/// </summary>
		/// <param name="client">client to enhance with a default client-certificate</param>
		/// <param name="config">certificate configuration.</param>
		/// <returns>Client with added certificate</returns>
		public static IWebApiClient ApplyClientCertificateConfig([NotNull] this IWebApiClient client, [NotNull] Maybe<CertificateConfig> config) =>
				config.Select(cfg => client.AddClientCertificate(X509Utils.FindCertificate(cfg)))
						.OrElse(client);

		/// <summary>
		/// A client with an default client-certificate to present for their requests
		/// </summary>
		/// <param name="client">client to enhance with an X509 client-certificate</param>
		/// <param name="certificate">Certificate to present</param>
		/// <returns>Client with added certificate</returns>
		public static IWebApiClient AddClientCertificate([NotNull] this IWebApiClient client, [NotNull] System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			if (client      == null) throw new ArgumentNullException(nameof(client));
			if (certificate == null) throw new ArgumentNullException(nameof(certificate));

			// The certificate goes onto the handler of the innermost WebApiClient. It is therefore
			// shared by every wrapper built on that client, and the same client instance is
			// returned, not a new wrapper. The handler is null when no WebApiClient is in the
			// chain or it exposes no handler.
			var handler = client.GetWrapped<WebApiClient>()?.MessageHandler;
			if (handler == null) throw new InvalidOperationException("Client certificates cannot be added on a custom http client handler!");

			handler.ClientCertificates.Add(certificate);
			return client;
		}

		/// <summary>
		/// A client with a default client-certificate removed
		/// </summary>
		/// <param name="client">client to enhance with an X509 client-certificate</param>
		/// <param name="certificate">Certificate to remove</param>
		/// <returns>Client with removed certificate</returns>
		public static IWebApiClient RemoveClientCertificate([NotNull] this IWebApiClient client, [NotNull] System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			if (client      == null) throw new ArgumentNullException(nameof(client));
			if (certificate == null) throw new ArgumentNullException(nameof(certificate));

			var handler = client.GetWrapped<WebApiClient>()?.MessageHandler;
			// Unlike adding a certificate, removing one without a handler does nothing and does
			// not throw.
			if (handler == null) return client;

			handler.ClientCertificates.Remove(certificate);
			return client;
		}

		/// <summary>
		/// Get/Set address for client
		/// </summary>
		/// <param name="client">client to enhance with either relative or absolute URI</param>
		/// <param name="relativeOrAbsoluteUri">relative or absolute URI</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithAddress([NotNull] this IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri)
		{
			if (client == null) throw new ArgumentNullException(nameof(client));
			if (relativeOrAbsoluteUri == null) throw new ArgumentNullException(nameof(relativeOrAbsoluteUri));

			// An absolute URI adds a new outermost address, which masks any earlier one. A
			// relative URI is appended to the existing address and needs one to be present.
			return relativeOrAbsoluteUri.IsAbsoluteUri ?
				client.WithAddress(relativeOrAbsoluteUri.AbsoluteUri.AppendSlashIfNeeded()) :
				client.WithPath(relativeOrAbsoluteUri.ToString());
		}

		/// <summary>
		/// Get/Set path for client
		/// </summary>
		/// <param name="client">Client to enhance with a path</param>
		/// <param name="path">relative part of uri</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithPath([NotNull] this IWebApiClient client, [NotNull] string path)
		{
			if (client == null) throw new ArgumentNullException(nameof(client));
			// Empty and whitespace-only paths are rejected as well as null.
			if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

			var baseClient = client.GetWrapped<WebApiClientWithAddress>();
			// A path can only be appended to an address that is already in the wrapper chain.
			if (baseClient == null) throw new ArgumentException("The supplied client should already have a base-address!", nameof(client));

			return new WebApiClientWithAddress(client, () => new Uri(new Uri(baseClient.BaseAddress), path.AppendSlashIfNeeded()).ToString());
		}

		/// <summary>
		/// Apply <see cref="RouteHintAttribute"/> from the type of serviceType
		/// </summary>
		/// <param name="client">Client to enhance with a route prefix</param>
		/// <param name="serviceType">Service type to look for attribute</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithRoutePrefix(this IWebApiClient client, Type serviceType)
		{
			// Only the first RouteHintAttribute is used. Without one, the client comes back
			// unchanged. With one, the client must already have a base address, because WithPath
			// throws otherwise.
			var routeHint = serviceType.GetCustomAttributes<RouteHintAttribute>()
									   .FirstOrDefault();

			return routeHint == null ? client : client.WithPath(routeHint.Route);
		}

		/// <summary>
		/// Get Address part of client
		/// </summary>
		/// <param name="client">client to get base address of</param>
		/// <returns>Address</returns>
		[CanBeNull]
		public static string GetAddress([NotNull] this IWebApiClient client)
		{
			if (client == null) throw new ArgumentNullException(nameof(client));

			return client.GetWrapped<WebApiClientWithAddress>()?.BaseAddress;
		}

		/// <summary>
		/// A client that includes user-data in its requests
		/// </summary>
		/// <param name="client">client to enhance with user-data</param>
		/// <param name="userData">user-data</param>
		/// <returns>Enhanced client</returns>
		public static IWebApiClient WithUserData([NotNull] this IWebApiClient client, [NotNull] object userData)
		{
			if (client == null) throw new ArgumentNullException(nameof(client));
			if (userData == null) throw new ArgumentNullException(nameof(userData));

			return new WebApiClientWithUserData(client, userData);
		}

		#endregion

		#region - Request Invocations -

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.DoSomething(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <returns>Task to acquire return-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse> Invoke(this IWebApiClient client, Expression<Action> callExpression, RequestOptions options = null) =>
			client.Invoke(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.DoSomethingAsync(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <returns>Task to acquire return-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse> Invoke(this IWebApiClient client, Expression<Func<Task>> callExpression, RequestOptions options = null) =>
			client.Invoke(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.Something());
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <returns>Task to acquire request-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse<T>> Invoke<T>(this IWebApiClient client, Expression<Func<T>> callExpression, RequestOptions options = null) =>
			client.Invoke<T>(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.SomethingAsync());
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <returns>Task to acquire request-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse<T>> Invoke<T>(this IWebApiClient client, Expression<Func<Task<T>>> callExpression, RequestOptions options = null) =>
			client.Invoke<T>(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.DoSomething(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <typeparam name="TService">Service interface</typeparam>
		/// <returns>Task to acquire return-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse> Invoke<TService>(this IWebApiClient client, Expression<Action<TService>> callExpression, RequestOptions options = null) =>
			client.Invoke(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.DoSomethingAsync(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <typeparam name="TService">Service interface</typeparam>
		/// <returns>Task to acquire return-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse> Invoke<TService>(this IWebApiClient client, Expression<Func<TService, Task>> callExpression, RequestOptions options = null) =>
			client.Invoke(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.Something());
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <typeparam name="TService">Service interface</typeparam>
		/// <returns>Task to acquire request-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse<TRet>> Invoke<TService, TRet>(this IWebApiClient client, Expression<Func<TService, TRet>> callExpression, RequestOptions options = null) =>
			client.Invoke<TRet>(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Perform a <b>synchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.Invoke&lt;ISomeService&gt;(x => x.SomethingAsync());
		/// </code>
		/// </summary>
		/// <param name="client"></param>
		/// <param name="callExpression">An expression to call the intended method in a 'service'-interface</param>
		/// <param name="options">Request options.</param>
		/// <typeparam name="TService">Service interface</typeparam>
		/// <returns>Task to acquire request-result</returns>
		[Obsolete("Use the InvokeAsync overloads instead!")]
		public static Task<HttpResponse<TRet>> Invoke<TService, TRet>(this IWebApiClient client, Expression<Func<TService, Task<TRet>>> callExpression, RequestOptions options = null) =>
			client.Invoke<TRet>(callExpression.Body as MethodCallExpression, options);

		/// <summary>
		/// Retrieve the content of an HTTP-response
		/// </summary>
		/// <param name="request"></param>
		/// <typeparam name="T">Type of content within response</typeparam>
		/// <returns>Content of response</returns>
		[Obsolete("Please use GetResponse<T> instead!")]
		public static async Task<T> GetContentAsync<T>(this Task<HttpResponse<T>> request)
		{
			var response = await request.ConfigureAwait(false);
			if (response.IsSucceed)
				return response.Content;

			throw response.Exception;
		}

		/// <summary>
		/// Retrieve the content of an HTTP-response
		/// </summary>
		/// <param name="request"></param>
		/// <typeparam name="T">Type of content within response</typeparam>
		/// <returns>Content of response</returns>
		public static async Task<T> GetResponseAsync<T>(this Task<HttpResponse<T>> request)
		{
			var response = await request.ConfigureAwait(false);
			if (response.IsSucceed)
				return response.Content;

			throw response.Exception;
		}

		/// <summary>
		/// Retrieve and validate the response of the task
		/// </summary>
		/// <param name="request"></param>
		/// <returns>Task awaiter</returns>
		public static async Task ValidateAsync(this Task<HttpResponse> request)
		{
			var response = await request.ConfigureAwait(false);
			if (response.IsSucceed)
				return;

			throw response.Exception;
		}

		/// <summary>
		/// Collects all (partial) contents of an invocation
		/// </summary>
		/// <param name="client">WebApi client</param>
		/// <param name="callExpression">service-method</param>
		/// <typeparam name="T">Type of partial response</typeparam>
		/// <returns>All parts of response</returns>
		[Obsolete("Please use CollectPartialContentsAsync instead!")]
		public static async Task<IEnumerable<T>> CollectPartialContents<T>(this IWebApiClient client, Expression<Func<Task<IEnumerable<T>>>> callExpression)
		{
			var content = new List<T>();

			HttpResponse<IEnumerable<T>> response;
			// The same call is repeated for as long as the server answers 206 Partial Content, and
			// each part is appended in order. Any failed part throws and discards the parts
			// collected so far.
			do
			{
				response = await client.Invoke(callExpression).ConfigureAwait(false);
				if (!response.IsSucceed)
					throw response.Exception;

				content.AddRange(response.Content);

			} while (response.StatusCode == HttpStatusCode.PartialContent);

			return content;
		}

		/// <summary>
		/// Collects all (partial) contents of an invocation
		/// </summary>
		/// <param name="client">WebApi client</param>
		/// <param name="callExpression">service-method</param>
		/// <param name="options">request-options</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Type of service where to apply <paramref name="callExpression"/></typeparam>
		/// <typeparam name="TRet">Type of partial response</typeparam>
		/// <returns>All parts of response</returns>
		public static async Task<IEnumerable<TRet>> CollectPartialContentsAsync<TService, TRet>(this IWebApiClient client, Expression<Func<TService, IEnumerable<TRet>>> callExpression, RequestOptions options = null, System.Threading.CancellationToken cancellation = default)
		{
			var content = new List<TRet>();

			HttpResponse<IEnumerable<TRet>> response;
			// The loop keeps going while the status is 206. The same expression and options are
			// sent each time, so moving to the next part is up to the server.
			do
			{
				response = await client.InvokeAsync(callExpression, options, cancellation).ConfigureAwait(false);
				if (!response.IsSucceed)
					throw response.Exception;

				content.AddRange(response.Content);

			} while (response.StatusCode == HttpStatusCode.PartialContent);

			return content;
		}

		/// <summary>
		/// Collects all (partial) contents of an invocation
		/// </summary>
		/// <param name="client">WebApi client</param>
		/// <param name="callExpression">service-method</param>
		/// <param name="options">request-options</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Type of service where to apply <paramref name="callExpression"/></typeparam>
		/// <typeparam name="TRet">Type of partial response</typeparam>
		/// <returns>All parts of response</returns>
		public static async Task<IEnumerable<TRet>> CollectPartialContentsAsync<TService, TRet>(this IWebApiClient client, Expression<Func<TService, Task<IEnumerable<TRet>>>> callExpression, RequestOptions options = null, System.Threading.CancellationToken cancellation = default)
		{
			var content = new List<TRet>();

			HttpResponse<IEnumerable<TRet>> response;
			do
			{
				response = await client.InvokeAsync(callExpression, options, cancellation).ConfigureAwait(false);
				if (!response.IsSucceed)
					throw response.Exception;

				content.AddRange(response.Content);

			} while (response.StatusCode == HttpStatusCode.PartialContent);

			return content;
		}

		#endregion

		#region - Helper Methods -
		#region - Content-Invocation -

		internal static Task<HttpResponse<T>> Invoke<T>(this IWebApiClient client, MethodCallExpression callExpression, RequestOptions options)
		{
			// This is null when the lambda body is not a method call, because the callers use an
			// "as" cast. The error is returned as a faulted task, so it surfaces at await.
			if (callExpression == null)
				return TaskEx.FromException<HttpResponse<T>>(new ArgumentException(nameof(callExpression)));

			// The HTTP verb and template come only from WebInvokeAttribute, so an operation marked
			// only with WebGet is rejected here.
			var invokeAttr = callExpression.Method.GetCustomAttribute<WebInvokeAttribute>();
			if (invokeAttr == null)
				return TaskEx.FromException<HttpResponse<T>>(new ArgumentException("No WebInvokeAttribute was found on the operation!", nameof(callExpression)));

			var getRequestContent = client.GetRequestAction<T>(callExpression, invokeAttr, options);
			return getRequestContent.Invoke();
		}

		internal static Task<HttpResponse> Invoke(this IWebApiClient client, MethodCallExpression callExpression, RequestOptions options)
		{
			if (callExpression == null)
				return TaskEx.FromException<HttpResponse>(new ArgumentException(nameof(callExpression)));

			var invokeAttr = callExpression.Method.GetCustomAttribute<WebInvokeAttribute>();
			if (invokeAttr == null)
				return TaskEx.FromException<HttpResponse>(new ArgumentException("No WebInvokeAttribute was found on the operation!", nameof(callExpression)));

			var getRequestContent = client.GetRequestAction(callExpression, invokeAttr, options);
			return getRequestContent.Invoke();
		}

		private static Func<Task<HttpResponse<T>>> GetRequestAction<T>(
			this IWebApiClient               client,
			MethodCallExpression             callExpression,
			WebInvokeAttribute               invokeAttr,
			RequestOptions                   options)
		{
			// The request is built before the verb is checked. Errors from building it, such as
			// URI or template failures, are thrown directly to the caller and not returned as a
			// faulted task, even for unsupported verbs.
			var request = CreateWebRequest(client, callExpression, invokeAttr, options);

			// Operations with a return value may use GET, HEAD, POST or PUT. A DELETE with a
			// return value is rejected, and so is any other verb.
			switch (invokeAttr.Method)
			{
				case "GET":
				case "HEAD":
				case "POST":
				case "PUT":	return () => client.PerformRequestAsync<T>(request);

				case "DELETE":
					return () => TaskEx.FromException<HttpResponse<T>>(
							new ArgumentException(
								"A DELETE Operation should NOT have a return value!",
								nameof(callExpression))
					);

				default:
					return () => TaskEx.FromException<HttpResponse<T>>(
							new ArgumentException(
								"The method " + invokeAttr.Method + " is not supported",
								nameof(callExpression)
							)
						);
			}
		}

		private static Func<Task<HttpResponse>> GetRequestAction(
			this IWebApiClient               client,
			MethodCallExpression callExpression,
			WebInvokeAttribute   invokeAttr,
			RequestOptions options)
		{
			var request = CreateWebRequest(client, callExpression, invokeAttr, options);

			// Operations without a return value may use POST, PUT or DELETE. GET and HEAD must
			// declare a return value.
			switch (invokeAttr.Method)
			{
				case "GET":
				case "HEAD":
					return () => TaskEx.FromException<HttpResponse>(
						new ArgumentException(
							$"A {invokeAttr.Method} Operation should have a return value!",
							nameof(callExpression)
						)
					);

				case "POST":
				case "PUT":
				case "DELETE":
					return () => client.PerformRequestAsync(request);

				default:
					return () => TaskEx.FromException<HttpResponse>(
						new ArgumentException(
							"The method " + invokeAttr.Method + " is not supported",
							nameof(callExpression)
						)
					);
			}
		}

		private static WebApiRequest CreateWebRequest(
			IWebApiClient 		client,
			MethodCallExpression         body,
			WebInvokeAttribute           invokeAttr,
			RequestOptions               options)
		{
			// A ResponseFormat the caller gives always wins. The attribute or the return type is
			// consulted only when none was given.
			if (options?.ResponseFormat == null)
			{
				var responseFormat = GetResponseFormatBasedOn(invokeAttr, body);
				if (responseFormat != null)
				{
					options = options.Clone() ?? new RequestOptions(); // a copy: options are often a client's long-lived ones
					options.ResponseFormat = responseFormat;
				}
			}

			var arguments = body.GetArguments(true);
			// Leading and trailing slashes are trimmed so the template joins cleanly onto the base
			// address. Example: "/orders/{id}/" becomes "orders/{id}". Without a UriTemplate, the
			// method name is used as the path.
			var uri       = invokeAttr.UriTemplate?.Trim('/') ?? body.Method.Name;

			// The route prefix, route hint and version prefixes are applied in this order, and
			// each one goes in front of the path built so far. Reordering these steps changes the
			// final path.
			uri = uri.PrependUri(options?.UriRoutePrefix);

			if (options?.PrependRoutePrefix == true)
				uri = uri.PrependRoutePrefix(body.Method);

			if (options?.UriVersionPrefix != null)
			{
				var declaredVersion = VersionAttribute.GetValue(body.Method.DeclaringType);
				var methodVersion   = VersionAttribute.GetValue(body.Method, false);

				// A method-level version replaces the requested one only when the requested prefix
				// equals the interface's declared Major.Minor. Example: interface declared 2.1,
				// UriVersionPrefix "2.1", method version 2.3 gives "2.3". With prefix "2.0", or no
				// method version, the prefix is used as given.
				if (options.UriVersionPrefix == $"{declaredVersion.Major}.{declaredVersion.Minor}" && methodVersion != null)
					uri = uri.PrependUri($"{methodVersion.Major}.{methodVersion.Minor}");
				else
					uri = uri.PrependUri(options.UriVersionPrefix);
			}

			if (options?.PrependVersionPrefix == true)
				uri = uri.PrependVersion(body.Method);

			// The URL is built by plain concatenation onto the base address. Without a base
			// address it stays relative, and the new Uri(requestUrl) below then throws, so method
			// invocation needs a client with an address.
			client.GetUrl(uri).SubstituteTemplates(arguments, out var requestUrl, out var templateParams);

			// Only the first remaining template parameter becomes the body, and any further
			// entries are not sent. When there are none, the request has no content.
			var bodyParam = templateParams.Values.FirstOrDefault();
			// The body is serialized here only when the attribute sets RequestFormat explicitly.
			// Otherwise the raw argument object is handed to the request as it is.
			var content   = invokeAttr.IsRequestFormatSetExplicitly ? GetRequestBody(bodyParam, invokeAttr.RequestFormat) : bodyParam;

			return new WebApiRequest(new HttpMethod(invokeAttr.Method), new Uri(requestUrl), content, options);
		}

		private static MediaType? GetResponseFormatBasedOn(WebInvokeAttribute invokeAttr, MethodCallExpression body)
		{
			// An explicit ResponseFormat on the attribute overrides inference from the return
			// type.
			if (invokeAttr.IsResponseFormatSetExplicitly)
				return invokeAttr.ResponseFormat.AsMediaType();

			var returnType = body.Method.ReturnType;
			// The Task<T> wrapper is removed first, so Task<byte[]> is treated like byte[]. A
			// plain Task return stays Task and yields no format.
			if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
				returnType = returnType.GenericTypeArguments[0];

			// Byte arrays and any Stream subtype are requested as octet-stream, so the response is
			// not parsed as a serialized object.
			if (returnType == typeof(byte[]) || typeof(System.IO.Stream).GetTypeInfo().IsAssignableFrom(returnType.GetTypeInfo()))
				return MediaType.ApplicationOctetStream;

			return null;
		}

		private static string GetUrl(this IWebApiClient client, string relativeUrl)
		{
			var baseUrl = client.GetWrapped<WebApiClientWithAddress>()?.BaseAddress;
			if (baseUrl == null)
				return relativeUrl;

			// Strings are concatenated here, not combined with Uri, so the relative part is kept
			// verbatim after a single slash.
			baseUrl = baseUrl.AppendSlashIfNeeded() + relativeUrl;
			return baseUrl;
		}

		private static HttpContent GetRequestBody(object content, WebMessageFormat requestFormat)
		{
			// A null argument produces no content, so no body is sent.
			if (content == null)
				return null;

			return content.ToStringContent(requestFormat);
		}

		#endregion

		#region - Client-Wrapping -

		/// <summary>
		/// Walks the wrapper chain from the outside in and returns the first client of type T. With
		/// two address wrappers, the outer one wins. When nothing matches, this returns default(T),
		/// which is null for class types, so callers must check.
		/// </summary>
		public static T GetWrapped<T>(this IWebApiClient @this) where T : IWebApiClient
		{
			if (@this is T typedClient)
				return typedClient;

			if (@this is IWrappedWebApiClient enhancedClient)
				return enhancedClient.Wrapped.GetWrapped<T>();

			return default(T);
		}

		/// <summary>
		/// Poor-mans solution to extend functionality of WebApiClient. 
		/// </summary>
		public interface IWrappedWebApiClient : IWebApiClient
		{
			/// <summary>
			/// Client being wrapped with additional functionality
			/// </summary>
			IWebApiClient Wrapped { get; }
		}

		/// <summary>
		/// Client-wrapper to define a base-address
		/// </summary>
		private class WebApiClientWithAddress : IWrappedWebApiClient
		{
			private readonly Func<string> _getBaseAddress;

			public IWebApiClient Wrapped { get; }

			/// <summary>
			/// Base address of client
			/// </summary>
			public string BaseAddress => _getBaseAddress();

			/// <summary>
			/// Client-wrapper to define a base-address
			/// </summary>
			/// <param name="client">client to wrap</param>
			/// <param name="getBaseAddress">function to get base-address</param>
			public WebApiClientWithAddress(IWebApiClient client, Func<string> getBaseAddress)
			{
				Wrapped           = client;
				_getBaseAddress = getBaseAddress;
			}

			#region - Implementation of IWebApiClient by feature -

			/// <summary>
			/// Requests are forwarded with requestUrl unchanged. This wrapper does not prefix the
			/// URL. Its address is read only through GetWrapped.
			/// </summary>
			public Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null) => Wrapped.GetAsync<TResponse>(requestUrl, options);

			public Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null)           => Wrapped.PutAsync(requestUrl, data, options);
			public Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null) => Wrapped.PutAsync<TResponse>(requestUrl, data, options);

			public Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null)           => Wrapped.PostAsync(requestUrl, data, options);
			public Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null) => Wrapped.PostAsync<TResponse>(requestUrl, data, options);

			public Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null) => Wrapped.DeleteAsync(requestUrl, options);

			#endregion

			#region - Implementation of IWebApiClient by invocation -

			public Task<HttpResponse>              PerformRequestAsync(WebApiRequest request)            => Wrapped.PerformRequestAsync(request);
			public Task<HttpResponse<TResponse>>   PerformRequestAsync<TResponse>(WebApiRequest request) => Wrapped.PerformRequestAsync<TResponse>(request);

			#endregion

			#region - Implementation of IWebApiClient by behaviors -

			public void AddResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior)  => Wrapped.AddResponseBehavior(statusCode, behavior);
			public bool RemoveResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior) => Wrapped.RemoveResponseBehavior(statusCode, behavior);
			public void AddRequestBehavior(IWebApiRequestBehavior behavior)                                 => Wrapped.AddRequestBehavior(behavior);
			public bool RemoveRequestBehavior(IWebApiRequestBehavior behavior)                              => Wrapped.RemoveRequestBehavior(behavior);

			#endregion

			#region - Implementation of IWebApiClient by events -

			/// <summary>
			/// Handlers are attached to the wrapped client, so removing a handler through any
			/// wrapper in the chain removes the same subscription.
			/// </summary>
			public event Action<Exception> RequestFailed
			{
				add    => Wrapped.RequestFailed += value;
				remove => Wrapped.RequestFailed -= value;
			}

			#endregion
		}

		/// <summary>
		/// Client-wrapper to allow user-data in requests
		/// </summary>
		private class WebApiClientWithUserData : IWrappedWebApiClient
		{
			private readonly object _userData;

			public IWebApiClient Wrapped { get; }

			/// <summary>
			/// Client-wrapper to allow user-data in requests
			/// </summary>
			/// <param name="client">client to wrap</param>
			/// <param name="userData">user-data to include in messages</param>
			public WebApiClientWithUserData(IWebApiClient client, object userData)
			{
				Wrapped       = client;
				_userData = userData;
			}

			#region - Implementation of IWebApiClient by feature -

			public Task<HttpResponse<TResponse>> GetAsync<TResponse>(string requestUrl, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.GetAsync<TResponse>(requestUrl, options);
			}

			public Task<HttpResponse> PutAsync(string requestUrl, object data, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.PutAsync(requestUrl, data, options);
			}

			public Task<HttpResponse<TResponse>> PutAsync<TResponse>(string requestUrl, object data, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.PutAsync<TResponse>(requestUrl, data, options);
			}

			public Task<HttpResponse> PostAsync(string requestUrl, object data, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.PostAsync(requestUrl, data, options);
			}

			public Task<HttpResponse<TResponse>> PostAsync<TResponse>(string requestUrl, object data, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.PostAsync<TResponse>(requestUrl, data, options);
			}

			public Task<HttpResponse> DeleteAsync(string requestUrl, RequestOptions options = null)
			{
				ApplyUserData(ref options);
				return Wrapped.DeleteAsync(requestUrl, options);
			}

			#endregion

			#region - Implementation of IWebApiClient by invocation -

			public Task<HttpResponse> PerformRequestAsync(WebApiRequest request)
			{
				ApplyUserData(request);
				return Wrapped.PerformRequestAsync(request);
			}

			public Task<HttpResponse<TResponse>> PerformRequestAsync<TResponse>(WebApiRequest request)
			{
				ApplyUserData(request);
				return Wrapped.PerformRequestAsync<TResponse>(request);
			}

			#endregion

			#region - Implementation of IWebApiClient by behaviors -

			public void AddResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior)  => Wrapped.AddResponseBehavior(statusCode, behavior);
			public bool RemoveResponseBehavior(HttpStatusCode statusCode, IWebApiResponseBehavior behavior) => Wrapped.RemoveResponseBehavior(statusCode, behavior);
			public void AddRequestBehavior(IWebApiRequestBehavior behavior)                                 => Wrapped.AddRequestBehavior(behavior);
			public bool RemoveRequestBehavior(IWebApiRequestBehavior behavior)                              => Wrapped.RemoveRequestBehavior(behavior);

			#endregion

			#region - Implementation of IWebApiClient by events -

			public event Action<Exception> RequestFailed
			{
				add    => Wrapped.RequestFailed += value;
				remove => Wrapped.RequestFailed -= value;
			}

			#endregion

			private void ApplyUserData(ref RequestOptions options)
			{
				// Each call replaces any earlier UserData. With nested WithUserData wrappers the
				// outer one sets its value first and the inner one then overwrites it on the way
				// in, so the innermost wrapper's user data is what gets sent.
				options = options.Clone() ?? new RequestOptions(); // not into shared options (e.g. RequestOptions.Default)
				options.UserData = _userData;
			}

			private void ApplyUserData(WebApiRequest request)
			{
				// The request object itself is changed here, but its options are swapped for a
				// copy first, so the options object the caller attached to the request keeps its
				// old UserData.
				request.Options = request.Options.Clone() ?? new RequestOptions();
				request.Options.UserData = _userData;
			}
		}

		#endregion

		#endregion
	}
}
