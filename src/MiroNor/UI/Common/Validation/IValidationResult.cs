using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Validation
{
    /// <summary>
    /// <para>
    /// An <see cref="IValidationResult"/> contains a number of <see cref="ValidationMessage"/>. Unlike the
    /// standard <see cref="IValidationResult"/> interface, no functionality can be attached on the arrival of
    /// new <see cref="ValidationMessage"/>.
    /// </para>
    /// <para> This allows the validation result to be used as a read-only object, for example, grouping the validation
    /// results of a number of individual validation results together.</para>
    /// </summary>
    public interface IValidationResult
    {
        /// <summary>
        /// This is what IAggregatedValidationResult pairs with each message. A result holding only
        /// Warning or Informational messages has HasMessages true and IsValid true, so check both.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Returns true, if no <see cref="ValidationSeverity.Error"/> exists.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Returns true, if at least one <see cref="ValidationMessage"/> is available.
        /// </summary>
        bool HasMessages { get; }

        /// <summary>
        /// An event that is raised when the validation has changed - i.e. a new <see cref="ValidationMessage"/>
        /// has arrived.
        /// </summary>
        event Action ValidationStateChanged;

        /// <summary>
        /// Gets a list of user messages.
        /// </summary>
        [NotNull]
        IEnumerable<ValidationMessage> Messages { get; }
    }
}
