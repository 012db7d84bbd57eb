using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// Names a kind of optional query arguments (e.g. <see cref="OptionalArguments.Paging" />) that an operation accepts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class OptArgsAttribute : ApiMetadataAttribute
    {
        /// <summary>
        /// New instance setting the type of the optional arguments.
        /// </summary>
        public OptArgsAttribute([NotNull] Type type)
        {
            // Nothing here checks for null or for a parameterless constructor. The annotations
            // only state the contract.
            Type = type;
        }

        /// <summary>
        /// The type of the optional arguments (created through its parameterless constructor).
        /// </summary>
        [NotNull]
        public Type Type { get; }
    }
}
