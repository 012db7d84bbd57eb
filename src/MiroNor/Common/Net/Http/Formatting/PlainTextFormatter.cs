/*
 * Converts one bare body parameter or value to and from plain text. Strings pass unchanged, byte
 * arrays and streams travel as Base64, XElement and JObject travel as their ToString text and are
 * parsed back, and any other type goes through Convert.ChangeType. The request pair and the
 * Stream-based pair apply the same scheme. The operation-based response methods always throw
 * NotSupportedException, and the Type-based response read only handles 204.
 */
namespace MiroNor.Common.Net.Http.Formatting
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Annotations;
    using Descriptors;
    using MiroNor.Common.Extensions;
    using MiroNor.Common;
    using Newtonsoft.Json.Linq;

    public sealed class PlainTextFormatter : IMessageFormatter
    {
        public async Task SerializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            // Only a bare body is supported, so a wrapped operation is rejected before the content
            // is read or replaced.
            if (operation.WrappedRequest)
            {
                throw new NotSupportedException("PlainTextFormatter does not support wrapped bodies!");
            }

            // Single throws InvalidOperationException unless the operation has exactly one
            // unreferenced parameter, which is taken as the body.
            var bodyParam = operation.UnreferencedParameters.Single();
            var originalContent = await request.Content.ReadAsStringAsync();

            // Types are compared exactly, so a parameter declared as MemoryStream or any other
            // subclass skips these branches and goes to the ChangeType fallback.
            if (bodyParam.ParameterType == typeof(string))
            {
                request.Content = new StringContent((string)parameters[bodyParam.Position]);
            }
            else if (bodyParam.ParameterType == typeof(byte[]))
            {
                // For example the bytes 1, 2, 3 become the text AQID.
                request.Content = new StringContent(Convert.ToBase64String((byte[])parameters[bodyParam.Position]));
            }
            else if (bodyParam.ParameterType == typeof(XElement))
            {
                request.Content = new StringContent(((XElement)parameters[bodyParam.Position]).ToString());
            }
            else if (bodyParam.ParameterType == typeof(JObject))
            {
                request.Content = new StringContent(((JObject)parameters[bodyParam.Position]).ToString());
            }
            else if (bodyParam.ParameterType == typeof(Stream))
            {
                request.Content = new StringContent(Convert.ToBase64String(((Stream)parameters[bodyParam.Position]).GetBytes()));
            }
            else
            {
                try
                {
                    // Works for IConvertible values, e.g. the int 42 becomes "42"; any failure in
                    // the conversion or content creation is reported as NotSupportedException
                    // naming the parameter.
                    var text = Convert.ChangeType(parameters[bodyParam.Position], typeof(string));
                    request.Content = new StringContent((string)text);
                }
                catch
                {
                    throw new NotSupportedException(
                        "PlainTextFormatter does not support " + $"type {bodyParam.ParameterType} of parameter {bodyParam.Name}");
                }
            }
        }

        public async Task DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            if (operation.WrappedRequest)
            {
                throw new NotSupportedException("PlainTextFormatter does not support wrapped bodies!");
            }

            var bodyParam = operation.UnreferencedParameters.Single();
            // The body is read once as a string, and each branch parses that same text into the
            // slot at the body parameter's position.
            var originalContent = await request.Content.ReadAsStringAsync();

            if (bodyParam.ParameterType == typeof(string))
            {
                parameters[bodyParam.Position] = originalContent;
            }
            else if (bodyParam.ParameterType == typeof(byte[]))
            {
                // AQID decodes back to 1, 2, 3; text that isn't valid Base64 throws
                // FormatException, which is not rewrapped here.
                parameters[bodyParam.Position] = Convert.FromBase64String(originalContent);
            }
            else if (bodyParam.ParameterType == typeof(XElement))
            {
                parameters[bodyParam.Position] = XElement.Parse(originalContent);
            }
            else if (bodyParam.ParameterType == typeof(JObject))
            {
                parameters[bodyParam.Position] = JObject.Parse(originalContent);
            }
            else if (bodyParam.ParameterType == typeof(Stream))
            {
                parameters[bodyParam.Position] = new MemoryStream(Convert.FromBase64String(originalContent));
            }
            else
            {
                try
                {
                    // Parses the text into the declared type, e.g. "42" into an int; bad text such
                    // as "abc" for an int is also reported as NotSupportedException.
                    parameters[bodyParam.Position] = Convert.ChangeType(originalContent, bodyParam.ParameterType);
                }
                catch
                {
                    throw new NotSupportedException(
                        "PlainTextFormatter does not support " + $"type {bodyParam.ParameterType} of parameter {bodyParam.Name}");
                }
            }
        }

        public Task SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
        {
            throw new NotSupportedException();
        }

        public Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A 204 response yields targetType.DefaultValue(); any other status throws.
        /// </summary>
        public async Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] Type targetType)
        {
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return targetType.DefaultValue();
            }

            throw new NotSupportedException();
        }

        public Task<Stream> SerializeAsync(object data)
        {
            Stream stream = new MemoryStream();

            // leaveOpen is true, so disposing the writer flushes into the stream without closing
            // it; Encoding.UTF8 also makes the writer emit a byte-order mark first, which the
            // StreamReader in DeserializeAsync detects and skips.
            var sw = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024, true);
            using (sw)
            {
                if (data is byte[] dataBinaryArray)
                {
                    sw.Write(Convert.ToBase64String(dataBinaryArray));
                }
                else if (data is XElement dataXml)
                {
                    sw.Write(dataXml.ToString());
                }
                else if (data is JObject dataJson)
                {
                    sw.Write(dataJson.ToString());
                }
                else if (data is Stream dataStream)
                {
                    // Seekable input is rewound so its whole content is encoded even after earlier
                    // reads; a non-seekable stream is copied from wherever it stands.
                    if (dataStream.CanSeek)
                    {
                        dataStream.Seek(0, SeekOrigin.Begin);
                    }

                    var dataArray = new MemoryStream();
                    // Blocks until the asynchronous copy finishes, since this method returns an
                    // already completed task.
                    dataStream.CopyToAsync(dataArray).Wait();
                    sw.Write(Convert.ToBase64String(dataArray.GetBytes()));
                }
                else
                {
                    // Strings and other values go through TextWriter.Write(object), which writes
                    // ToString() and writes nothing for null, leaving an empty stream.
                    sw.Write(data);
                }
            }

            stream.Position = 0;
            return Task.FromResult(stream);
        }

        public async Task<object> DeserializeAsync(Stream data, Type targetType)
        {
            string strdata;
            // Disposing the reader also disposes the incoming stream.
            using (var sr = new StreamReader(data))
            {
                strdata = await sr.ReadToEndAsync();
            }

            if (targetType == typeof(string))
            {
                return strdata;
            }

            if (targetType == typeof(byte[]))
            {
                return Convert.FromBase64String(strdata);
            }

            if (targetType == typeof(XElement))
            {
                return XElement.Parse(strdata);
            }

            if (targetType == typeof(JObject))
            {
                return JObject.Parse(strdata);
            }

            if (targetType == typeof(Stream))
            {
                return new MemoryStream(Convert.FromBase64String(strdata));
            }

            try
            {
                return Convert.ChangeType(strdata, targetType);
            }
            catch
            {
                // Unlike the request path, a failed conversion returns null instead of throwing.
                return null;
            }
        }
    }
}
