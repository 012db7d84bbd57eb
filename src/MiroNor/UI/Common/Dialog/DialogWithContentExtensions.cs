/*
 * Fluent setters for a dialog's ContentIcon and Content. Both accept any object, overwrite the
 * previous value and return the same dialog for chaining.
 */
namespace MiroNor.UI.Common.Dialog
{
    public static class DialogWithContentExtensions
    {
        public static T WithContentIcon<T>( this T @this, object contentIcon )
            where T : IDialogWithContent
        {
            @this.ContentIcon = contentIcon;
            return @this;
        }

        public static T WithContent<T>( this T @this, object content )
            where T : IDialogWithContent
        {
            @this.Content = content;
            return @this;
        }
    }
}
