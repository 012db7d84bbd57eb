using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// Marks the minor version (of the major version set by <see cref="VersionAttribute" /> on the declaring type)
    /// in which an operation was added or changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class MinorVersionAttribute : ApiMetadataAttribute
    {
        /// <summary>
        /// New instance setting the minor version and what changed in it.
        /// </summary>
        public MinorVersionAttribute(int minorVersion, [CanBeNull] string note = null)
        {
            // No range check is made: any int, including zero or a negative value, is stored as
            // given.
            Version = minorVersion;
            // The note may be null.
            Note    = note;
        }

        /// <summary>
        /// The minor version.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// What was added or changed in this minor version.
        /// </summary>
        [CanBeNull]
        public string Note { get; }
    }
}
