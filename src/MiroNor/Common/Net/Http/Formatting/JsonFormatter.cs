/*
 * Converts operation arguments and results to and from JSON with one shared Newtonsoft serializer.
 * A non-wrapped request carries the single unreferenced parameter as the whole body, while a
 * wrapped request is a JSON object whose property names match parameter names. The response and
 * stream methods serialize a result into a rewound MemoryStream and read bodies back into the
 * requested type, returning a default value for 204 responses.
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
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Formatting
{
    public sealed class JsonFormatter : IMessageFormatter
    {
        public async Task SerializeAsync(HttpRequestMessage request, IOperationDescriptor operation,
            object[] parameters)
        {
            // The writer is never disposed, so the memory stream stays open for the StreamContent
            // that takes it over.
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);

            if (!operation.WrappedRequest)
            {
                ParameterInfo parameter = operation.UnreferencedParameters.Single();

                _serializer.Serialize(sw, parameters[parameter.Position], parameter.ParameterType);
            }
            else
            {
                // Wrapped: each unreferenced parameter becomes a property named after it, e.g.
                // arguments id 5 and name "x" give {"id":5,"name":"x"}.
                var obj = new JObject();
                foreach (var parameter in operation.UnreferencedParameters)
                {
                    obj.Add(parameter.Name, JToken.FromObject(parameters[parameter.Position]));
                }
                _serializer.Serialize(sw, obj);
            }

            // Flush pushes the writer's buffered text into the stream and Seek rewinds it; without
            // both, the content would be empty or read from the end.
            sw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            
            request.Content = new StreamContent(ms);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaType.ApplicationJson.AsMediaTypeString());

        }

        public async Task DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            Stream stream = await request.Content.ReadAsStreamAsync().ConfigureAwait(false);

            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            if (!operation.WrappedRequest)
            {
                ParameterInfo parameter = operation.UnreferencedParameters.Single();

                parameters[parameter.Position] = await DeserializeAsync(stream, parameter.ParameterType).ConfigureAwait(false);
                    
                return;
            }

            // In the wrapped case the body must be a JSON object at its top level.
            var jsonObject = (JObject)await DeserializeAsync(stream, typeof(JObject)).ConfigureAwait(false);
            foreach (ParameterInfo parameter in operation.UnreferencedParameters)
            {
                JToken jsonProperty = jsonObject[parameter.Name];
                // A missing property, like a null or undefined one below, leaves the parameter's
                // existing slot value untouched.
                if (jsonProperty is null)
                    continue;
                    
                switch (jsonProperty.Type)
                {
                    // Only scalar tokens bind; nested objects and arrays are rejected, so complex
                    // parameters cannot be sent in a wrapped body.
                    case JTokenType.None:
                    case JTokenType.Object:
                    case JTokenType.Array:
                    case JTokenType.Raw:
                    case JTokenType.Bytes:
                        throw new NotSupportedException($"JSON token type {jsonProperty.Type} is not supported!");
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        continue;
                }

                // ToObject converts scalars to the parameter type, e.g. the string "3" becomes 3
                // for an int parameter, which the form-urlencoded path relies on.
                parameters[parameter.Position] = jsonProperty.ToObject(parameter.ParameterType);
            }
        }

        public async Task SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
        {
            response.Content = new StreamContent(await SerializeAsync(result).ConfigureAwait(false));
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaType.ApplicationJson.AsMediaTypeString());
        }

        public async Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation)
        {
            return await DeserializeAsync(response, operation.MethodInfo.ReturnType).ConfigureAwait(false);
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

        public Task<object> DeserializeAsync(Stream data, Type targetType)
        {
            // A target that accepts a Stream, such as Stream or object, gets the input stream back
            // unread.
            if (targetType.IsInstanceOfType(data))
                return Task.FromResult<object>(data);

            // Disposing the reader closes the input stream.
            using (var sr = new StreamReader(data))
            {
                try
                {
                    return Task.FromResult(_serializer.Deserialize(sr, targetType));
                }
                catch (JsonSerializationException jse)
                {
                    // A conversion that fails with an inner InvalidCastException for a value-type
                    // target yields the default value instead; every other failure is rethrown.
                    if (jse.InnerException is InvalidCastException && targetType.IsValueType)
                        return Task.FromResult(targetType.DefaultValue());
                    throw;
                }
            }
        }

        public Task<Stream> SerializeAsync(object data)
        {
            var ms = new MemoryStream();

            // The text is written as UTF-8 with no byte order mark, and leaveOpen keeps the memory
            // stream open when the writers are disposed, which flushes all text into it.
            using (var sw = new StreamWriter(ms, _utf8EncodingWithoutBom, 1024, true))
            using (var jtw = new JsonTextWriter(sw))
            {
                _serializer.Serialize(jtw, data);
            }

            ms.Seek(0, SeekOrigin.Begin);

            return Task.FromResult((Stream)ms);
        }

        /// <summary>
        /// One serializer with default settings, shared by every method of this instance.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private readonly Encoding _utf8EncodingWithoutBom = new UTF8Encoding(false);
    }
}
