using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Returns a one-line description for logs: the type and message of the exception and of every inner exception.
        /// </summary>
        [NotNull]
        public static string GetDescriptiveMessage([CanBeNull] this Exception exception)
        {
            if (exception == null)
                return string.Empty;

            var builder = new StringBuilder();
            Append(builder, exception);
            return builder.ToString();
        }

        /// <summary>
        /// Recursive. Each level adds "Type: message", then " ---&gt; " before each inner
        /// exception. For example, an IOException inside an InvalidOperationException gives
        /// "InvalidOperationException: a ---&gt; IOException: b".
        /// </summary>
        private static void Append(StringBuilder builder, Exception exception)
        {
            builder.Append(exception.GetType().Name).Append(": ").Append(exception.Message);
            // An AggregateException lists all of its inner exceptions. Its InnerException is the
            // first of these and is not followed separately, so nothing is written twice.
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    builder.Append(" ---> ");
                    Append(builder, inner);
                }
            }
            else if (exception.InnerException != null)
            {
                builder.Append(" ---> ");
                Append(builder, exception.InnerException);
            }
        }

        /// <summary>
        /// Returns the message to show to a user: that of the exception that caused the failure, looking through
        /// wrappers (<see cref="AggregateException"/> with one inner exception, <see cref="TargetInvocationException"/>);
        /// the <see cref="IHasDisplayMessage.Message"/> of one that carries a message for the user.
        /// </summary>
        [NotNull]
        public static string GetDisplayMessage([CanBeNull] this Exception exception)
        {
            while (true)
            {
                switch (exception)
                {
                    case null:
                        return string.Empty;
                    // Unwraps only when flattening leaves exactly one exception. With several, the
                    // aggregate's own message is returned.
                    case AggregateException aggregate when aggregate.Flatten().InnerExceptions.Count == 1:
                        exception = aggregate.Flatten().InnerExceptions.Single();
                        continue;
                    // Wrappers are unwrapped before the IHasDisplayMessage case is tried. Each
                    // step moves to an inner exception, so the loop ends.
                    case TargetInvocationException invocation when invocation.InnerException != null:
                        exception = invocation.InnerException;
                        continue;
                    case IHasDisplayMessage withDisplayMessage:
                        return withDisplayMessage.Message;
                    default:
                        return exception.Message;
                }
            }
        }

        /// <summary>
        /// Throws <paramref name="exception"/> again keeping the stack trace it already has (for an error carried from
        /// elsewhere, e.g. in a method result). Declared to return the exception so callers can write
        /// <c>throw error.PrepForRemoting();</c>.
        /// </summary>
        [ContractAnnotation("=> halt")]
        public static Exception PrepForRemoting([NotNull] this Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            ExceptionDispatchInfo.Capture(exception).Throw();
            // Never reached. The return type lets callers write throw, so the compiler sees that
            // path end.
            return exception;
        }
    }
}
