using MiroNor.Common.Net.Http.Builder;
using MiroNor.Common.Net.Http.Conversion;
using MiroNor.Common.Net.Http.Descriptors;
using MiroNor.Common.Net.Http.Formatting;

namespace MiroNor.Common.Net.Http
{
    /// <summary>
    /// Everything a client or a <see cref="Dispatcher.RequestDispatcher" /> needs to turn operations into messages and back:
    /// operation descriptors, request and response builders, message formatting and template value conversion.
    /// </summary>
    public interface IRuntimeContext : IOperationDescriptorFactory, IRequestBuilderFactory, IResponseBuilderFactory, IMessageFormatter, ITypeConverter
    {
    }
}
