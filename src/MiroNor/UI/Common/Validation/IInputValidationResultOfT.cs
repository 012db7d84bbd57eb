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
    public interface IInputValidationResult<out TStorageType> : IInputValidationResult
    {
        /// <summary>
        /// May be null. The out modifier lets an IInputValidationResult&lt;string&gt; be used where
        /// IInputValidationResult&lt;object&gt; is expected.
        /// </summary>
        [CanBeNull]
        TStorageType CurrentValue { get; }

        [CanBeNull]
        TStorageType NewValue { get; }

        /// <summary>
        /// Says whether the input differs from the stored value.
        /// </summary>
        bool HasChanges { get; }
    }
}
