/*
 * Fluent configuration of the four standard buttons (OK, Yes, No, Cancel) on a dialog. Each method
 * follows one pattern: a null caption or command keeps the existing one, the visibility flag is
 * always written, and the dialog itself is returned.
 */
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Command;

namespace MiroNor.UI.Common.Dialog
{
    public static class DialogWithDefaultButtonExtensions
    {
        public static T WithOkButtonConfig<T>( this T @this, string content = null, IAsyncCommand command = null, bool show = true )
            where T : IDialogWithDefaultButtons
        {
            if( content != null )
                @this.OkButtonContent = content;

            if( command != null )
                @this.OkButtonCommand = command;

            // Always assigned, so calling with no arguments shows the button, and show: false
            // hides it while keeping its caption and command.
            @this.ShowOkButton = show;

            return @this;
        }

        public static T WithYesButtonConfig<T>( this T @this, string content = null, IAsyncCommand command = null, bool show = true )
            where T : IDialogWithDefaultButtons
        {
            if( content != null )
                @this.YesButtonContent = content;

            if( command != null )
                @this.YesButtonCommand = command;

            // Same rule as for the OK button: visibility is set on every call, even when only the
            // caption changes.
            @this.ShowYesButton = show;

            return @this;
        }


        public static T WithNoButtonConfig<T>( this T @this, string content = null, IAsyncCommand command = null, bool show = true )
            where T : IDialogWithDefaultButtons
        {
            if( content != null )
                @this.NoButtonContent = content;

            if( command != null )
                @this.NoButtonCommand = command;

            @this.ShowNoButton = show;

            return @this;
        }
        
        public static T WithCancelButtonConfig<T>( this T @this, string content = null, IAsyncCommand command = null, bool show = true )
            where T : IDialogWithDefaultButtons
        {
            if( content != null )
                @this.CancelButtonContent = content;

            if( command != null )
                @this.CancelButtonCommand = command;

            // For example, WithCancelButtonConfig(show: false) hides Cancel and leaves its text
            // and command untouched.
            @this.ShowCancelButton = show;

            return @this;
        }

    }
}
