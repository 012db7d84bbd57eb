/*
 * Extends SettingsData with HasChanges and ETag, and the constructor used decides the flag. The
 * parameterless one gives empty settings, a null ETag and HasChanges false; passing settings and
 * an ETag sets HasChanges to true.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.API.Common.Settings
{
    public sealed class SettingsResult : SettingsData
    {
        public SettingsResult()
            : this(new Dictionary<string, IDictionary<string, object>>(), null, false)
        {
        }

        public SettingsResult([NotNull] IDictionary<string, IDictionary<string, object>> settings, [NotNull] string eTag)
            : this(settings, eTag, true)
        {
        }

        private SettingsResult([NotNull] IDictionary<string, IDictionary<string, object>> settings, string eTag, bool hasChanges)
            : base(settings)
        {
            HasChanges = hasChanges;
            ETag = eTag;
        }


        public bool HasChanges { get; }

        public string ETag { get; }
    }
}
