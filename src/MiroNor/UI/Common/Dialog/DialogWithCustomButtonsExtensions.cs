/*
 * Fluent setter that replaces a dialog's Buttons sequence and returns the same dialog for further
 * chained calls.
 */
using System.Collections.Generic;

namespace MiroNor.UI.Common.Dialog
{
    public static class DialogWithCustomButtonsExtensions
    {
        public static T WithButtons<T>( this T @this, IEnumerable<IDialogButton> buttons )
            where T : IDialogWithCustomButtons
        {
            @this.Buttons = buttons;
            return @this;
        }
    }
}
