using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http
{
	/// <summary>
	/// Extensions to invoke service-operations through a WebApi-client
	/// </summary>
	public static class WebApiClientInvokeExtensions
	{
		/// <summary>
		/// Perform an <b>asynchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.InvokeAsync&lt;ISomeService&gt;(x => x.DoSomethingAsync(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client">client to perform the request</param>
		/// <param name="callExpression">expression of the method-call</param>
		/// <param name="options">request-options for the invocation</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Service interface version</typeparam>
		/// <returns>Task of response without content</returns>
		public static Task<HttpResponse> InvokeAsync<TService>(this IWebApiClient client, 
		                                                               Expression<Action<TService>> callExpression, 
		                                                               RequestOptions options = null, 
		                                                               CancellationToken cancellation = default)
			=> client.Invoke(callExpression.Body as MethodCallExpression, options).WaitAsync(cancellation);

		/// <summary>
		/// Perform an <b>asynchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.InvokeAsync&lt;ISomeService&gt;(x => x.DoSomethingAsync(arg1, arg2));
		/// </code>
		/// </summary>
		/// <param name="client">client to perform the request</param>
		/// <param name="callExpression">expression of the method-call</param>
		/// <param name="options">request-options for the invocation</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Service interface version</typeparam>
		/// <returns>Task of response without content</returns>
		public static Task<HttpResponse> InvokeAsync<TService>(this IWebApiClient client, 
		                                                               Expression<Func<TService, Task>> callExpression, 
		                                                               RequestOptions options = null,
		                                                               CancellationToken cancellation = default)
			=> client.Invoke(callExpression.Body as MethodCallExpression, options).WaitAsync(cancellation);

		/// <summary>
		/// Perform an <b>asynchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.InvokeAsync&lt;ISomeService&gt;(x => x.Something());
		/// </code>
		/// </summary>
		/// <param name="client">client to perform the request</param>
		/// <param name="callExpression">expression of the method-call</param>
		/// <param name="options">request-options for the invocation</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Service interface version</typeparam>
		/// <returns>Task of response with content</returns>
		public static Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(this IWebApiClient client, 
		                                                               Expression<Func<TService, TRet>> callExpression, 
		                                                               RequestOptions options = null,
		                                                               CancellationToken cancellation = default)
			=> client.Invoke<TRet>(callExpression.Body as MethodCallExpression, options).WaitAsync(cancellation);

		/// <summary>
		/// Perform an <b>asynchronous</b> web-request based on an method expression.
		/// <br /><br />
		/// I.e.:
		/// <code>
		/// var request = client.InvokeAsync&lt;ISomeService&gt;(x => x.SomethingAsync());
		/// </code>
		/// </summary>
		/// <param name="client">client to perform the request</param>
		/// <param name="callExpression">expression of the method-call</param>
		/// <param name="options">request-options for the invocation</param>
		/// <param name="cancellation">cancellation token</param>
		/// <typeparam name="TService">Service interface version</typeparam>
		/// <returns>Task of response with content</returns>
		public static Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(this IWebApiClient client, 
		                                                 Expression<Func<TService, Task<TRet>>> callExpression, 
		                                                 RequestOptions options = null,
		                                                 CancellationToken cancellation = default)
			=> client.Invoke<TRet>(callExpression.Body as MethodCallExpression, options).WaitAsync(cancellation);
	}
}
