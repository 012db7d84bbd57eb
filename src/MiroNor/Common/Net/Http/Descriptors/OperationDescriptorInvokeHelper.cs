using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http.Descriptors
{
    /// <summary>
    /// Defines <see cref="IOperationDescriptor"/> helper methods
    /// </summary>
    public static class OperationDescriptorInvokeHelper
    {
        /// <summary>
        /// Invokes asynchronously the method described by this descriptor on the specified <paramref name="instance" />.
        /// </summary>
        /// <param name="this">The <see cref="IOperationDescriptor"/> this method operats on.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="cancellation">The cancellation token.</param>
        /// <returns>The Task&lt;&gt; operation result.</returns>
        public static async Task<object> InvokeAsync([NotNull] this IOperationDescriptor @this, [NotNull] object instance,
                                                     object[] parameters,
                                                     CancellationToken cancellation = default(CancellationToken)) {
            if (@this == null) {
                throw new System.ArgumentNullException("this");
            }

            if (instance == null) {
                throw new System.ArgumentNullException(nameof(instance));
            }

            // The token always overwrites the last slot, so parameters must already be sized to
            // include the CancellationToken parameter; an empty or null array throws here.
            if (@this.SupportsCancellation) {
                parameters[parameters.Length - 1] = cancellation;
            }

            object result;
            if (@this.IsAsync) {
                // The declared return type is used, so a plain Task has no Result property and the
                // method returns null for it.
                var resultProperty = @this.MethodInfo.ReturnType.GetProperty("Result");
                var task = ((Task) @this.MethodInfo.Invoke(instance, parameters));
                // The await rethrows the task's exception unwrapped and ensures Result is read
                // only after completion, so it never blocks.
                await task;
                result = resultProperty?.GetValue(task);
            }
            else {
                // Exceptions thrown by a synchronous method arrive wrapped in
                // TargetInvocationException, unlike faults of an awaited task.
                result = @this.MethodInfo.Invoke(instance, parameters);
            }

            return result;
        }
    }
}
