/*
 * Declares management of phone numbers whose calls are answered automatically: a support flag,
 * adding with a delay that defaults to zero and a speaker option, removal, and reading the current
 * numbers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Device
{
    public interface IAutoAnswerCallManager
    {
        bool SupportsAutoAnswers { get; }

        [NotNull]
        Task<bool> TryAdd([NotNull] IEnumerable<string> phoneNumbers, System.TimeSpan delay = default(System.TimeSpan), bool onSpeaker = false);
        
        [NotNull]
        Task<bool> TryRemove([NotNull] IEnumerable<string> phoneNumbers);

        [NotNull]
        Task<bool> TryGetAnswerNumbers([CanBeNull] out IEnumerable<string> phoneNumbers);
    }
}
