/*
 * Declares showing confirmation and alert dialogs, each configured by a non-null options object.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces.Dialogs;

namespace MiroNor.Common.Interfaces
{
    public interface IDialogFeature
    {
        void ShowConfirmation([NotNull] ConfirmationDialogOptions options);
        void ShowAlert([NotNull] AlertDialogOptions options);
    }
}
