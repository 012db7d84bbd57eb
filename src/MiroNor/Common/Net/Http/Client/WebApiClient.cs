/*
 * Turns a strongly typed call expression on a service interface into an HTTP request and sends it
 * through the inherited WebClient pipeline. Each InvokeAsync takes the lambda body as a method
 * call. BuildRequestMessage then resolves an operation descriptor for the called method, gets a
 * request builder for that descriptor, evaluates the call's argument values and builds the message
 * against GetAddress(). PerformRequestAsync runs the request and response processors and returns
 * the response, typed by TRet when the method returns a value.
 */
namespace MiroNor.Common.Net.Http.Client
{
    using System;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Builder;
    using Common.Reflection;
    using Conversion;
    using Descriptors;
    using Formatting;

    /// <summary>
    /// A web service client implementation, that can construct a request to a web API from a 
    /// method call expression.
    /// </summary>
    public sealed partial class WebApiClient : WebClient, IWebApiClient
    {
        /// <summary>
        /// These four collaborators are fixed at construction and copied unchanged into wrapping
        /// clients.
        /// </summary>
        private readonly IOperationDescriptorFactory _operationDescriptorFactory;
        private readonly IRequestBuilderFactory _requestBuilderFactory;
        private readonly IMessageFormatter _messageFormatter;
        private readonly ITypeConverter _typeConverter;

        public WebApiClient()
            : this(new RuntimeContext())
        {}

        /// <summary>
        /// A single runtime context serves as descriptor factory, request builder factory, message
        /// formatter and type converter.
        /// </summary>
        public WebApiClient(IRuntimeContext runtimeContext)
            : this(runtimeContext, runtimeContext, runtimeContext, runtimeContext)
        {}

        public WebApiClient(
            IOperationDescriptorFactory operationDescriptorFactory,
            IRequestBuilderFactory requestBuilderFactory,
            IMessageFormatter messageFormatter,
            ITypeConverter typeConverter)
            : base()
        {
            _operationDescriptorFactory = operationDescriptorFactory;
            _requestBuilderFactory = requestBuilderFactory;
            _messageFormatter = messageFormatter;
            _typeConverter = typeConverter;
        }

        /// <summary>
        /// Layers a new client over an existing one and shares its collaborators. The base
        /// constructor makes it reuse the wrapped client's HttpClient and formatter. Processors
        /// added to this client override same-typed ones of the wrapped client, which still
        /// supplies the rest.
        /// </summary>
        internal WebApiClient(WebApiClient wrapped)
            : base(wrapped)
        {
            _operationDescriptorFactory = wrapped._operationDescriptorFactory;
            _requestBuilderFactory = wrapped._requestBuilderFactory;
            _messageFormatter = wrapped._messageFormatter;
            _typeConverter = wrapped._typeConverter;
        }

        private async Task<HttpRequestMessage> BuildRequestMessage(
            MethodCallExpression callExpression, RequestOptions options = null)
        {
            var operationDescriptor = _operationDescriptorFactory.GetOperationDescriptor(callExpression.Method);
            var requestBuilder = _requestBuilderFactory.GetRequestBuilder(operationDescriptor);
            var address = GetAddress();
            // Argument expressions are evaluated at this point, so the request carries their
            // values as of the call.
            var arguments = ExpressionEvaluator.GetArgumentValues(callExpression, dereferenceClosure: true);
            // Without options, or without a RequestFormat, the request body format defaults to
            // JSON.
            return await requestBuilder.BuildRequestAsync(address, arguments, options?.RequestFormat ?? MediaType.Json);
        }

        #region IWebApiClient (IWebClient)

        public async Task<HttpResponse> InvokeAsync<TService>(
            Expression<Action<TService>> callExpression,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            // The lambda body must be a direct method call on the service, as in s => s.Get(id).
            // Any other body makes the as-cast yield null, and BuildRequestMessage then reads
            // Method from that null.
            var methodCallExpression = callExpression.Body as MethodCallExpression;
            var requestMessage = await BuildRequestMessage(methodCallExpression, options);
            return await PerformRequestAsync(requestMessage, options, cancellation);
        }

        public async Task<HttpResponse> InvokeAsync<TService>(
            Expression<Func<TService, Task>> callExpression,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            // A Task-returning method gets the same untyped response as a void method.
            var methodCallExpression = callExpression.Body as MethodCallExpression;
            var requestMessage = await BuildRequestMessage(methodCallExpression, options);
            return await PerformRequestAsync(requestMessage, options, cancellation);
        }

        public async Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(
            Expression<Func<TService, TRet>> callExpression,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            var methodCallExpression = callExpression.Body as MethodCallExpression;
            var requestMessage = await BuildRequestMessage(methodCallExpression, options);
            // The response body is deserialized into TRet. The Task<TRet> overload below unwraps
            // the task type in the same way.
            return await PerformRequestAsync<TRet>(requestMessage, options, cancellation);
        }

        public async Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(
            Expression<Func<TService, Task<TRet>>> callExpression,
            RequestOptions options = null,
            CancellationToken cancellation = default)
        {
            var methodCallExpression = callExpression.Body as MethodCallExpression;
            var requestMessage = await BuildRequestMessage(methodCallExpression, options);
            return await PerformRequestAsync<TRet>(requestMessage, options, cancellation);
        }

        #endregion
    }
}
