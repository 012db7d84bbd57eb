/*
 * Turns an operation descriptor and call arguments into an HttpRequestMessage. Template parameters
 * are converted to strings and bound by name into the operation's URI template over the base URI.
 * The Accept header is set from the chosen content type. When the operation has a body, a
 * formatter chosen for that type serializes the arguments into the request.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using MiroNor.Common.Net.Http.Conversion;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Formatting;

namespace MiroNor.Common.Net.Http.Builder
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;

    internal sealed class DefaultRequestBuilder : IRequestBuilder
    {
        private readonly IOperationDescriptor _operation;
        private readonly ITypeConverter _typeConverter;
        private readonly Func<MediaType, IMessageFormatter> _getFormatter;

        public DefaultRequestBuilder(IOperationDescriptor operation, ITypeConverter typeConverter, Func<MediaType, IMessageFormatter> getFormatter)
        {
            _operation = operation;
            _typeConverter = typeConverter;
            _getFormatter = getFormatter;
        }

        public async Task<HttpRequestMessage> BuildRequestAsync(string baseUri, object[] parameters, MediaType requestContentType = MediaType.ApplicationJson)
        {
            var convertedParameters = new Dictionary<string, string>();

            foreach (ParameterInfo paraminfo in _operation.TemplateParameters)
            {
                // Arguments are indexed by the parameter's Position, so the array must follow the
                // method's parameter order; a null argument falls back to the declared default.
                object value = parameters[paraminfo.Position] ?? paraminfo.DefaultValue;
                // Only the first converted string is used; if ConvertBack returns ["a","b"], the
                // template gets "a".
                convertedParameters.Add(paraminfo.Name, _typeConverter.ConvertBack(value)[0]);
            }

            var baseUriInstance = new Uri(baseUri);
            Uri requestUriInstance = _operation.UriTemplate.BindByName(baseUriInstance, convertedParameters);

            var request = new HttpRequestMessage(_operation.HttpMethod, requestUriInstance);
            // Accept reuses the request content type, so the response is asked for in the same
            // format as the body.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(requestContentType.AsMediaTypeString()));

            if (_operation.HasRequestBody)
            {
                // The formatter is only looked up when a body exists, so a bodyless operation
                // never fails for lack of one.
                IMessageFormatter formatter = _getFormatter.Invoke(requestContentType);
                if (formatter == null)
                {
                    throw new NotSupportedException($"No formatter found for request type {requestContentType}");
                }

                // The formatter writes content onto the request object itself; nothing is
                // returned.
                await formatter.SerializeAsync(request, _operation, parameters);
            }

            return request;
        }
    }
}
