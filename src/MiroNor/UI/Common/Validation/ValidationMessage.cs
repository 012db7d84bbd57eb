namespace MiroNor.UI.Common.Validation
{
    /// <summary>
    /// An object for describing a validation problem with a message and a severity.
    /// </summary>
    public sealed class ValidationMessage
    {
        /// <summary>
        /// Creates a new instance of <see cref="ValidationMessage"/> with specifying the <paramref name="message"/>, <paramref name="severity"/> and an optional position <paramref name="position"/>
        /// </summary>
        /// <param name="message">The user visible validation message.</param>
        /// <param name="severity">The severity of the validation problem.</param>
        /// <param name="position">An optional position where the validation problem occured.</param>
        public ValidationMessage(string message, ValidationSeverity severity= ValidationSeverity.Error, string position = null)
        {
            // A null position becomes an empty string, so Position is never null. Callers should
            // test for empty, not null.
            Position = position ?? string.Empty;
            // Message is stored as given and is not checked, so it may be null.
            Message = message;
            // Severity defaults to Error when omitted. Only Error makes IsError true; Warning and
            // Informational do not.
            Severity = severity;
        }

        /// <summary>
        /// Creates a new instance of <see cref="ValidationMessage"/> with <see cref="Severity"/> <see cref="ValidationSeverity.Informational"/>.
        /// </summary>
        public static ValidationMessage Informational(string message, string position = null)
        {
            // The factory methods only fix the severity. A null position still becomes an empty
            // Position, as in the constructor.
            return new ValidationMessage(message, ValidationSeverity.Informational, position);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ValidationMessage"/> with <see cref="Severity"/> <see cref="ValidationSeverity.Error"/>.
        /// </summary>
        public static ValidationMessage Error(string message, string position = null)
        {
            return new ValidationMessage(message, ValidationSeverity.Error, position);
        }

        /// <summary>
        /// Creates a new instance of <see cref="ValidationMessage"/> with <see cref="Severity"/> <see cref="ValidationSeverity.Warning"/>.
        /// </summary>
        public static ValidationMessage Warning(string message, string position = null)
        {
            return new ValidationMessage(message, ValidationSeverity.Warning, position);
        }

        /// <summary>
        /// The severity of the validation problem.
        /// </summary>
        public ValidationSeverity Severity { get; }

        /// <summary>
        /// The user visible validation message.
        /// </summary>
        public string Message { get; }
        
        /// <summary>
        /// An optional position where the validation problem occured.
        /// </summary>
        /// <example>If the validation problem regards a specific input of a form, the position can specify the input, wheres the <see cref="Message"/> just warns that the problem is there.</example>
        public string Position { get; }

        /// <summary>
        /// Returns true if this validation message is an error, false otherwise.
        /// </summary>
        public bool IsError => Severity == ValidationSeverity.Error;
    }
}
