using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// A line of documentation of an exported service or operation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class SummaryAttribute : ApiMetadataAttribute
    {
        /// <summary>
        /// New instance setting the text.
        /// </summary>
        public SummaryAttribute([NotNull] string text)
        {
            // Each attribute holds one line; AllowMultiple lets a service or operation carry
            // several, and Inherited false keeps them off derived types.
            Text = text;
        }

        /// <summary>
        /// The text.
        /// </summary>
        [NotNull]
        public string Text { get; }
    }
}
