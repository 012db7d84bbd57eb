/*
 * Fluent setters for input dialogs: the initial response text, a validator that maps the entered
 * string to a validation result, and a set of predefined input options. Each call overwrites the
 * previous value and returns the same dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MiroNor.UI.Common.Validation;

namespace MiroNor.UI.Common.Dialog
{
    public static class DialogWithInputExtensions
    {
        public static T WithDefaultResponse<T>( this T @this, string defaultResponse )
            where T : IDialogWithInput
        {
            @this.DefaultResponse = defaultResponse;
            return @this;
        }

        public static T WithValidator<T>( this T @this, Func<string, IInputValidationResult> validator )
            where T : IDialogWithInput
        {
            @this.Validator = validator;
            return @this;
        }

        public static T WithInputOptions<T>(this T @this, IEnumerable<string> options)
            where T : IDialogWithInput
        {
            @this.InputOptions = options;
            return @this;
        }
    }
}
