/*
 * Reads application/x-www-form-urlencoded bodies by turning them into a flat JSON object of string
 * values and handing that to a private JsonFormatter, which does the typed binding. Every
 * serialize method returns a faulted task with NotSupportedException, so this formatter only
 * reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Collections.Specialized;
using System.Text;

namespace MiroNor.Common.Net.Http.Formatting
{
    public sealed class FormUrlEncodedFormatter : IMessageFormatter
    {
        /// <summary>
        /// Created once per formatter and used for every conversion after the form data has been
        /// rewritten as JSON.
        /// </summary>
        private readonly JsonFormatter _jsonFormatter;

        public FormUrlEncodedFormatter()
        {
            _jsonFormatter = new JsonFormatter();
        }

        public async Task DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation,
            object[] parameters)
        {
            if (!operation.WrappedRequest)
            {
                // Non-wrapped: the whole form becomes one object bound to the single unreferenced
                // parameter; Single throws when there is not exactly one.
                var parameter = operation.UnreferencedParameters.Single();

                Stream stream = await request.Content.ReadAsStreamAsync().ConfigureAwait(false);

                parameters[parameter.Position] = await DeserializeAsync(stream, parameter.ParameterType).ConfigureAwait(false);
            }
            else
            {
                string formUrlEncodedContent = await request.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Wrapped: the request content is replaced by the JSON text, so after this call
                // the original form body is no longer on the request; JsonFormatter then binds
                // each field by parameter name and converts the string values to the parameter
                // types.
                request.Content = new StringContent(FormUrlEncodedToJson(formUrlEncodedContent));
                await _jsonFormatter.DeserializeAsync(request, operation, parameters).ConfigureAwait(false);
            }
        }

        public Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation)
        {
            return DeserializeAsync(response, operation.MethodInfo.ReturnType);
        }

        public async Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] Type targetType)
        {
            if (response.StatusCode == HttpStatusCode.NoContent)
                return targetType.DefaultValue();

            Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            return await DeserializeAsync(stream, targetType).ConfigureAwait(false);
        }

        public async Task<object> DeserializeAsync(Stream data, Type targetType)
        {
            // A target that accepts a Stream, such as Stream or object, receives the raw stream
            // unread.
            if (targetType.IsInstanceOfType(data))
                return data;

            // Disposing the reader also closes the input stream.
            using (var sr = new StreamReader(data))
            {
                string formUrlEncodedContent = await sr.ReadToEndAsync().ConfigureAwait(false);

                // An empty body yields DefaultValue of the target type instead of an empty JSON
                // object.
                if (formUrlEncodedContent.Length == 0)
                    return targetType.DefaultValue();

                string jsonFormatContent = FormUrlEncodedToJson(formUrlEncodedContent);

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonFormatContent));

                return await _jsonFormatter.DeserializeAsync(stream, targetType).ConfigureAwait(false);
            }
        }

        public Task SerializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            return Task.FromException(new NotSupportedException());
        }

        public Task SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
        {
            return Task.FromException(new NotSupportedException());
        }

        public Task<Stream> SerializeAsync(object data)
        {
            return Task.FromException<Stream>(new NotSupportedException());
        }

        private string FormUrlEncodedToJson(string formUrlEncodedContent)
        {
            // ParseQueryString decodes percent escapes and '+' as a space, e.g. "name=a+b&id=7"
            // gives name "a b" and id "7".
            NameValueCollection collection = HttpUtility.ParseQueryString(formUrlEncodedContent);

            // For a repeated key the indexer joins the values with commas, so "tag=x&tag=y"
            // becomes {"tag":"x,y"}; every value ends up as a JSON string.
            var dictionary = collection.AllKeys.ToDictionary(k => k, v => collection[v]);

            return JsonConvert.SerializeObject(dictionary);
        }
    }
}
