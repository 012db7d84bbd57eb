/*
 * Supplies a response builder for a given operation descriptor; the result is marked never null.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http.Descriptors;

namespace MiroNor.Common.Net.Http.Builder
{
    public interface IResponseBuilderFactory
    {
        [NotNull]
        IResponseBuilder GetResponseBuilder([NotNull] IOperationDescriptor operation);
    }
}
