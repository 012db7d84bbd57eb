/*
 * Stores user feedback by writing it to the log as an event tagged "[UserFeedback]"; a null logger
 * is rejected at construction, and AddAsync completes synchronously.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using System;
using System.Threading.Tasks;

namespace MiroNor.Authorization.Portable
{
    /// <inheritdoc />
    public sealed class LogBasedFeedback : IFeedbackStorage
    {
        private readonly ILogging _logging;

        /// <inheritdoc />
        public LogBasedFeedback([NotNull] ILogging logging)
        {
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
        }

        /// <inheritdoc />
        public Task AddAsync([NotNull] string feedback)
        {
            _logging.Event($"[UserFeedback] {feedback}.");
            return TaskEx.Completed;
        }
    }
}
