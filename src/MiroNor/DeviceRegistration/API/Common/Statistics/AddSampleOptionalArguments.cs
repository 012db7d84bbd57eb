/*
 * Option for adding a statistics sample; when MaxToKeep has no value, MaxToKeepValue falls back to
 * 100.
 */
using MiroNor.Common;

namespace MiroNor.DeviceRegistration.API.Common.Statistics
{
    public sealed class AddSampleOptionalArguments
    {
        public Maybe<int> MaxToKeep { get; set; }

        public int MaxToKeepValue => MaxToKeep.OrElse(100);
    }
}
