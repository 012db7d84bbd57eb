/*
 * Moves raw binary bodies as byte[] or Stream between method arguments, results and HTTP messages,
 * with no encoding applied. The request pair maps the body to or from the single unreferenced
 * parameter of the operation and rejects wrapped requests. The response pair chooses content by
 * the result's runtime type or by the expected return type. The stream pair converts between data
 * objects and streams. Only byte[] and Stream are handled; any other type ends in
 * NotSupportedException.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Descriptors;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiroNor.Common.Net.Http.Formatting
{
    public sealed class BytesFormatter : IMessageFormatter
    {
        public async Task SerializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            if (operation.WrappedRequest)
            {
                throw new NotSupportedException("BytesFormatter does not support wrapped bodies!");
            }
            var parameter = default(System.Reflection.ParameterInfo);
            try
            {
                // Single throws InvalidOperationException when the operation has zero or several
                // unreferenced parameters; that case is reported as NotSupportedException instead.
                parameter = operation.UnreferencedParameters.Single();
            }
            catch(InvalidOperationException)
            {
                throw new NotSupportedException("BytesFormatter supports only one non-template parameter'!");
            }

            // The declared type must be exactly byte[] or Stream, so a parameter declared as a
            // Stream subclass such as MemoryStream falls to the else branch.
            if (parameter.ParameterType == typeof(byte[]))
            {
                // Position indexes the argument array, so the caller's array must be ordered like
                // the method's declared parameters.
                request.Content = new ByteArrayContent((byte[])parameters[parameter.Position]);
            }
            else if(parameter.ParameterType == typeof(System.IO.Stream))
            {
                request.Content = new StreamContent((System.IO.Stream)parameters[parameter.Position]);
            }
            else
            {
                throw new NotSupportedException("ByteFormatter does not support " +
                    $"type {parameter.ParameterType} of parameter {parameter.Name}");
            }
        }

        public async Task DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
        {
            if (operation.WrappedRequest)
            {
                throw new NotSupportedException("BytesFormatter does not support wrapped bodies!");
            }
            var parameter = default(System.Reflection.ParameterInfo);
            try
            {
                parameter = operation.UnreferencedParameters.Single();
            }
            catch (InvalidOperationException)
            {
                throw new NotSupportedException("BytesFormatter supports only one non-template parameter'!");
            }

            if (parameter.ParameterType == typeof(byte[]))
            {
                // The body is read fully into memory and stored in the parameter's slot of the
                // caller's array.
                parameters[parameter.Position] =  await request.Content.ReadAsByteArrayAsync();
            }
            else if (parameter.ParameterType == typeof(System.IO.Stream))
            {
                parameters[parameter.Position] = await request.Content.ReadAsStreamAsync();
            }
            else
            {
                throw new NotSupportedException("ByteFormatter does not support " +
                    $"type {parameter.ParameterType} of parameter {parameter.Name}");
            }
        }

        public async Task SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
        {
            // A null result leaves response.Content as it was.
            if (result is null)
            {
                return;
            }
            if (result.GetType() == typeof(byte[]))
            {
                response.Content = new ByteArrayContent((byte[])result);
            } else if(result is System.IO.Stream stream)
            {
                // Rewinding lets a stream that was just written to be sent from its start; a
                // non-seekable stream is sent from its current position.
                if (stream.CanSeek)
                {
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                }
                response.Content = new StreamContent(stream);
            }
            else
            {
                throw new NotSupportedException(
                    $"ByteFormatter does not support result type {result.GetType()}");
            }
        }

        public Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation)
        {
            return DeserializeAsync(response, operation.MethodInfo.ReturnType);
        }

        public async Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] Type targetType)
        {
            // For 204 No Content the body is not read and DefaultValue of the target type is
            // returned.
            if (response.StatusCode == HttpStatusCode.NoContent)
                return targetType.DefaultValue();

            // The target type must match exactly; a target of object, for example, is not matched
            // and throws.
            if(targetType == typeof(byte[]))
            {
                return await response.Content.ReadAsByteArrayAsync();
            }
            else if (targetType == typeof(System.IO.Stream))
            {
                return await response.Content.ReadAsStreamAsync();
            }
            else
            {
                throw new NotSupportedException(
                    $"ByteFormatter does not support result type {targetType}");
            }
                
        }

        public Task<System.IO.Stream> SerializeAsync(object data)
        {
            if(data is null)
            {
                // A null input yields an empty readable MemoryStream rather than null.
                return Task.FromResult<System.IO.Stream>(new System.IO.MemoryStream());
            }
            if(data is System.IO.Stream stream)
            {
                // The stream is returned as-is, without rewinding or copying, so its current
                // position is kept.
                return Task.FromResult(stream);
            }
            if(data is byte[] bytes)
            {
                // MemoryStream wraps the given array without copying it, so later changes to the
                // array show through the stream.
                return Task.FromResult<System.IO.Stream>(
                    new System.IO.MemoryStream(bytes));
            }
            throw new NotSupportedException($"ByteFormatter does not support the type {data.GetType()}");
        }

        public Task<object> DeserializeAsync(System.IO.Stream data, System.Type targetType)
        {
            if(data is null)
            {
                return Task.FromResult<object>(new System.IO.MemoryStream());
            }
            // Target types are compared exactly; a Stream target returns the input stream unread.
            if(targetType == typeof(System.IO.Stream))
            {
                return Task.FromResult<object>(data);
            }
            if(targetType == typeof(byte[]))
            {
                return Task.FromResult<object>(data.GetBytes());
            }
            throw new NotSupportedException($"ByteFormatter does not support the type '{targetType}' or " +
                $"supplied data {data.GetType()}");
        }
    }
}
