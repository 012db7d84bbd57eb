/*
 * Shows a terms-and-conditions dialog configured by confirmation dialog options.
 */
using MiroNor.Common.Interfaces.Dialogs;

namespace MiroNor.Authorization.Portable
{
    public interface ITermsAndConditionsDialog
    {
        void Show(ConfirmationDialogOptions options);
    }
}
