/*
 * Declares a formatter that writes and reads HTTP request and response bodies, driven by an
 * operation descriptor.
 */
using System.Net.Http;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http.Formatting
{
    public interface IMessageFormatter : IFormatter
    {
        Task SerializeAsync([NotNull] HttpRequestMessage request, [NotNull] IOperationDescriptor operation, [NotNull] object[] parameters);
        /// <summary>
        /// The request is read back with the same operation and parameters array used when
        /// serializing it.
        /// </summary>
        Task DeserializeAsync([NotNull] HttpRequestMessage request, [NotNull] IOperationDescriptor operation, [NotNull] object[] parameters);
        /// <summary>
        /// The result may be null.
        /// </summary>
        Task SerializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation, [CanBeNull] object result);
        Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] IOperationDescriptor operation);
        /// <summary>
        /// This overload reads the response by an explicit target type rather than by an operation
        /// descriptor.
        /// </summary>
        Task<object> DeserializeAsync([NotNull] HttpResponseMessage response, [NotNull] System.Type targetType);
    }
}
