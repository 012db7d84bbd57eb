/*
 * Produces the descriptor for a reflected method; the result may be null.
 */
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http.Descriptors
{
    public interface IOperationDescriptorFactory
    {
        [CanBeNull]
        IOperationDescriptor GetOperationDescriptor([NotNull] MethodInfo method);
    }
}
