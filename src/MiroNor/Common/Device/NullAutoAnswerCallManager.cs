/*
 * Fallback auto-answer manager for platforms that have none. It reports no support, and every
 * operation completes with false without looking at its arguments.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using Newtonsoft.Json;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Device
{
    /// <summary>
    /// Not supported API, used as default when platform does not implement the IAutoAnswerCallManager interface
    /// </summary>
    internal class NullAutoAnswerCallManager : IAutoAnswerCallManager
    {
        /// <summary>
        /// Callers can check this before calling the Try methods, which can only fail here.
        /// </summary>
        public bool SupportsAutoAnswers => false;

        public Task<bool> TryAdd([NotNull] IEnumerable<string> phoneNumbers, TimeSpan delay = default(TimeSpan), bool onSpeaker = false)
        {
            return TaskEx.False;
        }

        public Task<bool> TryRemove([NotNull] IEnumerable<string> phoneNumbers)
        {
            return TaskEx.False;
        }

        public Task<bool> TryGetAnswerNumbers([CanBeNull] out IEnumerable<string> phoneNumbers)
        {
            // The out value is always null, so a false result must not be followed by reading
            // phoneNumbers.
            phoneNumbers = null;
            return TaskEx.False;
        }
    }
}
