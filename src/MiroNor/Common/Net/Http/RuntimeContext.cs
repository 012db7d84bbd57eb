/*
 * Acts as a single hub that resolves operation descriptors, hands out cached request and response
 * builders, converts strings to typed values and picks a message formatter by media type. The
 * constructor seeds one default converter and four formatters keyed by media type. Builders look
 * formatters up by content type each time they need one, so formatters set later still reach
 * builders created earlier. Every message-level serialize or deserialize call first picks a media
 * type from the operation and the message, then forwards to the formatter registered for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Net.Http.Builder;
using MiroNor.Common.Net.Http.Conversion;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Formatting;

namespace MiroNor.Common.Net.Http
{
  public sealed class RuntimeContext: IRuntimeContext, IOperationDescriptorFactory, IRequestBuilderFactory, IResponseBuilderFactory, ITypeConverter, IMessageFormatter, IFormatter
  {
    /// <summary>
    /// Fallback used when neither the operation nor the message names a content type.
    /// </summary>
    private const MediaType DefaultMediaType = MediaType.ApplicationJson;

    private readonly IOperationDescriptorFactory _operationDescriptorFactory = new DefaultOperationDescriptorFactory();
    /// <summary>
    /// Builders are cached per descriptor, so each operation reuses one builder for the life of the
    /// context.
    /// </summary>
    private readonly ConcurrentDictionary<IOperationDescriptor, DefaultRequestBuilder> _requestBuilders = new ConcurrentDictionary<IOperationDescriptor, DefaultRequestBuilder>();
    private readonly ConcurrentDictionary<IOperationDescriptor, DefaultResponseBuilder> _responseBuilders = new ConcurrentDictionary<IOperationDescriptor, DefaultResponseBuilder>();
    private readonly Dictionary<MediaType, IMessageFormatter> _formatters = new Dictionary<MediaType, IMessageFormatter>();
    /// <summary>
    /// Searched front to back, and the first converter whose SupportsType accepts the type wins.
    /// </summary>
    private readonly List<ITypeConverter> _typeConverters = new List<ITypeConverter>();

    public RuntimeContext()
    {
      // Added first, so it ends up last in the list and acts as the fallback behind any converter
      // added later.
      AddTypeConverter(new DefaultTypeConverter());

      SetFormatter(MediaType.ApplicationJson, new JsonFormatter());
      SetFormatter(MediaType.ApplicationXml, new XmlFormatter());
      SetFormatter(MediaType.ApplicationOctetStream, new BytesFormatter());
      SetFormatter(MediaType.ApplicationFormUrlEncoded, new FormUrlEncodedFormatter());
    }

    public void AddTypeConverter(ITypeConverter converter)
    {
      // Inserting at the front gives newer converters precedence: after adding A and then B, a
      // type both support goes to B.
      _typeConverters.Insert(0, converter);
    }

    public void SetFormatter(MediaType mediaType, IMessageFormatter formatter)
    {
      // Replaces any formatter already registered for this media type.
      _formatters[mediaType] = formatter;
    }

    [NotNull]
    IResponseBuilder IResponseBuilderFactory.GetResponseBuilder([NotNull] IOperationDescriptor operation)
    {
      // Under contention GetOrAdd may run the factory more than once, but only one builder is
      // stored and returned for a descriptor. The resolver returns null for a media type with no
      // registered formatter.
      return _responseBuilders.GetOrAdd(operation,
        new System.Func<IOperationDescriptor, DefaultResponseBuilder>(
          _ => new DefaultResponseBuilder(operation,
            contentType =>
            {
              if (!_formatters.TryGetValue(contentType, out var matchingFormatter))
                return null;
              
              return matchingFormatter;
            })));
    }

    [NotNull]
    IRequestBuilder IRequestBuilderFactory.GetRequestBuilder([NotNull] IOperationDescriptor operation)
    {
      return _requestBuilders.GetOrAdd(operation, 
        new System.Func<IOperationDescriptor, DefaultRequestBuilder>(
          _ => new DefaultRequestBuilder(operation, this, 
            contentType =>
          {
            if (!_formatters.TryGetValue(contentType, out var matchingFormatter))
              return null;
            
            return matchingFormatter;
          })));
    }

    bool ITypeConverter.SupportsType(Type destinationType)
    {
      return _typeConverters.Any(tc => tc.SupportsType(destinationType));
    }

    object ITypeConverter.Convert(string value, Type destinationType)
    {
      // First throws InvalidOperationException when no converter supports the type, so
      // SupportsType can be checked beforehand.
      return _typeConverters
       .First(t => t.SupportsType(destinationType))
       .Convert(value, destinationType);
    }

    object ITypeConverter.Convert(string[] values, Type destinationType)
    {
      return _typeConverters
       .First(t => t.SupportsType(destinationType))
       .Convert(values, destinationType);
    }

    string[] ITypeConverter.ConvertBack(object value)
    {
      // The converter is chosen by the runtime type of the value, and a null value passes a null
      // type to SupportsType.
      return _typeConverters
       .First(t => t.SupportsType(value?.GetType()))
       .ConvertBack(value);
    }

    async Task IMessageFormatter.SerializeAsync([NotNull] HttpRequestMessage request, [NotNull] IOperationDescriptor operation, [NotNull] object[] parameters)
    {
      // The media type comes from the operation and the request. A type with no registered
      // formatter ends in an exception.
      if (!_formatters.TryGetValue(GetMediaType(operation, request), out var matchingFormatter))
        throw new Exception("TODO");

      await matchingFormatter.SerializeAsync(request, operation, parameters);
    }

    async Task IMessageFormatter.DeserializeAsync(HttpRequestMessage request, IOperationDescriptor operation, object[] parameters)
    {
      if (!_formatters.TryGetValue(GetMediaType(operation, request), out var matchingFormatter))
        throw new Exception("TODO");

      await matchingFormatter.DeserializeAsync(request, operation, parameters);
    }

    async Task IMessageFormatter.SerializeAsync(HttpResponseMessage response, IOperationDescriptor operation, object result)
    {
      if (!_formatters.TryGetValue(GetMediaType(operation, response), out var matchingFormatter))
        throw new Exception("TODO");

      await matchingFormatter.SerializeAsync(response, operation, result);
    }

    async Task<object> IMessageFormatter.DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation)
    {
      if (!_formatters.TryGetValue(GetMediaType(operation, response), out var matchingFormatter))
        throw new Exception("TODO");
      
      return await matchingFormatter.DeserializeAsync(response, operation);
    }

    async Task<object> IMessageFormatter.DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] Type targetType)
    {
      // With no operation, only the response's content type decides, and it defaults to JSON.
      var contentType = GetMediaType(response);
      if (!_formatters.TryGetValue(contentType, out var matchingFormatter))
        throw new Exception("TODO");
      
      return await matchingFormatter.DeserializeAsync(response, targetType);
    }

    /// <summary>
    /// Order of precedence: the operation's declared request format, then the request's content
    /// type, then octet stream for a raw body, then JSON.
    /// </summary>
    private MediaType GetMediaType(IOperationDescriptor operation, HttpRequestMessage request)
    {
      var requestContentType = request.GetContentType();
      var operationRequestFormat = operation.RequestFormat;
      if (operationRequestFormat != null)
      {
        // A declared format must match any content type already set on the request. For example, a
        // declared XML format with a JSON request header throws ArgumentException.
        if (requestContentType != null && operationRequestFormat != requestContentType)
          throw new ArgumentException(string.Format(Resources.Strings.Error_NotAllowedContentType_Template, operationRequestFormat.Value.AsMediaTypeString()));

        return operationRequestFormat.Value;
      }
      if (requestContentType != null)
        return requestContentType.Value;

      var firstUnreferencedParameter = operation.UnreferencedParameters.FirstOrDefault();
      // An unwrapped request whose first unreferenced parameter is byte[] or a Stream gets
      // ApplicationOctetStream instead of JSON.
      if (!operation.WrappedRequest && firstUnreferencedParameter != null && (firstUnreferencedParameter.ParameterType == typeof(byte[]) || firstUnreferencedParameter.ParameterType.IsA<Stream>()))
        return MediaType.ApplicationOctetStream;

      return DefaultMediaType;
    }

    private MediaType GetMediaType(IOperationDescriptor operation, HttpResponseMessage response)
    {
      // The operation's declared response format overrides whatever the response header says.
      return operation.ResponseFormat ?? GetMediaType(response);
    }

    private MediaType GetMediaType(HttpResponseMessage response)
    {
      return response.GetContentType() ?? DefaultMediaType;
    }

    Task<Stream> IFormatter.SerializeAsync(object data)
    {
      // The stream-level interface always faults here, and only the message-level members do work
      // in this class.
      return Task.FromException<Stream>(new NotSupportedException());
    }

    Task<object> IFormatter.DeserializeAsync(Stream data, Type targetType)
    {
      return Task.FromException<object>(new NotSupportedException());
    }

    public IOperationDescriptor GetOperationDescriptor(MethodInfo method)
    {
      // Descriptors come from the default factory created with the context, and this class adds no
      // caching of its own.
      return _operationDescriptorFactory.GetOperationDescriptor(method);
    }
  }
}
