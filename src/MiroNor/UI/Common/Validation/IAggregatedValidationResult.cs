using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Validation
{
    /// <summary>
    /// <para>
    /// An <see cref="IAggregatedValidationResult"/> is structurally similar to an <see cref="IValidationResult"/>,
    /// but it aggregates the messages of many groups of <see cref="IValidationResult"/>.
    /// </para>
    /// <para> Such an object is used to aggregate validation messages or results of different UI objects,
    /// which can then for example by analyzed by user interface elements configured to show validation messages.</para>
    /// </summary>
    public interface IAggregatedValidationResult
    {
        /// <summary>
        /// Never null, possibly empty. Each message is paired with the identifier of the result it
        /// came from.
        /// </summary>
        [NotNull]
        IEnumerable<(string Identifier, ValidationMessage message)> Messages { get; }

        /// <summary>
        /// Takes no arguments, so handlers must re-read Messages to see what changed.
        /// </summary>
        event Action ValidationStateChanged;
    }
}
