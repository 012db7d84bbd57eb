using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Validation;

namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// Show() with no arguments binds to the Task&lt;string&gt; method declared here, because C#
    /// prefers a candidate that needs no default arguments. IDialog.Show still applies when an
    /// argument is given.
    /// </summary>
    public interface IDialogWithInput : IDialogWithButtons
    {
        /// <summary>
        /// Gets or sets the default response.
        /// </summary>
        [CanBeNull]
        string DefaultResponse { get; set; }

        /// <summary>
        /// Gets the user's response.
        /// </summary>
        [NotNull]
        string Response { get; }

        /// <summary>
        /// May be null. It has the same shape as InputValidatorDelegate, but a delegate of that
        /// type does not convert to this Func implicitly.
        /// </summary>
        [CanBeNull]
        Func<string, IInputValidationResult> Validator { get; set; }

        /// <summary>
        /// A list of suggestions for user input.
        /// </summary>
        [CanBeNull]
        IEnumerable<string> InputOptions { get; set; }

        /// <summary>
        /// Displays the prompt box and returns the result as a promise.
        /// </summary>
        Task<string> Show();
    }
}
