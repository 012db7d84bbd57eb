/*
 * Builds HTTP responses on the service side from an operation's return value or from an exception.
 * A successful result takes its status from the ambient request context, returns early for Not
 * Modified or for operations without a body, and otherwise serializes through a formatter chosen
 * by media type. Errors become an ErrorResponse body whose status comes from the exception.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Fault;
using MiroNor.Common.Net.Http.Formatting;

namespace MiroNor.Common.Net.Http.Builder
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;

    internal sealed class DefaultResponseBuilder : IResponseBuilder
    {
        private readonly IOperationDescriptor _operation;
        private readonly Func<MediaType, IMessageFormatter> _getFormatter;

        public DefaultResponseBuilder(IOperationDescriptor operation, Func<MediaType, IMessageFormatter> getFormatter)
        {
            _operation = operation;
            _getFormatter = getFormatter;
        }

        public async Task<HttpResponseMessage> BuildResponseAsync(object result, HttpRequestMessage request)
        {
            var responseMsg = new HttpResponseMessage
            {
                RequestMessage = request,
            };

            // A status of 0 (the default) means none was set, so the message keeps
            // HttpResponseMessage's default of 200 OK.
            HttpStatusCode statusCode = HttpRequestContext.Current.ResponseStatusCode;
            if (statusCode != default)
            {
                responseMsg.StatusCode = statusCode;
            }

            // if custom status code is "Not modified", then no further action is necessary
            if (responseMsg.StatusCode == HttpStatusCode.NotModified)
            {
                return responseMsg;
            }

            if (!_operation.HasResponseBody)
            {
                return responseMsg;
            }

            // Precedence: the operation's fixed format, then one derived from the request, then
            // JSON; with no fixed format and a null request, JSON is used.
            MediaType responseContentType = _operation.ResponseFormat ?? request?.GetResponseContentType() ?? MediaType.ApplicationJson;

            MediaType serializationType;
            // A wrapped response always uses the negotiated type, even when the return type is
            // byte[] or Stream.
            if (_operation.WrappedResponse)
            {
                serializationType = responseContentType;
            }
            else if ((_operation.ReturnType == typeof(byte[])) || _operation.ReturnType.IsA<Stream>())
            {
                // An unwrapped byte[] or Stream return is sent as octet-stream; for example, a
                // Stream returned to a request asking for XML still uses the octet-stream
                // formatter.
                serializationType = MediaType.ApplicationOctetStream;
            }
            else
            {
                serializationType = responseContentType;
            }

            IMessageFormatter formatter = _getFormatter.Invoke(serializationType);
            if (formatter == null)
            {
                throw new NotSupportedException($"No formatter found for response type {serializationType}");
            }

            await formatter.SerializeAsync(responseMsg, _operation, result);

            return responseMsg;
        }

        public async Task<HttpResponseMessage> BuildErrorResponseAsync(Exception error, HttpRequestMessage request)
        {
            var responseMsg = new HttpResponseMessage
            {
                RequestMessage = request,
            };

            MediaType responseContentType = _operation.ResponseFormat ?? request?.GetResponseContentType() ?? MediaType.ApplicationJson;

            // The lookup result is cast to IFormatter; a null result stays null and reaches the
            // check below.
            var formatter = (IFormatter)_getFormatter.Invoke(responseContentType);
            if (formatter == null)
            {
                throw new NotSupportedException($"No formatter found for response type {responseContentType}");
            }

            // The error body records the exception type name, its message and its display message.
            var errorInfo = new ErrorResponse
            {
                Error = error.GetType().Name,
                Message = error.Message,
                Description = error.GetDisplayMessage()
            };
            responseMsg.Content = new StreamContent(
                await formatter.SerializeAsync(errorInfo));

            // StreamContent carries no media type, so the content type is set here to match the
            // formatter.
            responseMsg.Content.Headers.ContentType = new MediaTypeHeaderValue(responseContentType.AsMediaTypeString());
            // Unlike BuildResponseAsync, the error path takes its status from the exception and
            // not from the request context.
            responseMsg.StatusCode = Fault.Utils.GetStatusCode(error);

            return responseMsg;
        }
    }
}
