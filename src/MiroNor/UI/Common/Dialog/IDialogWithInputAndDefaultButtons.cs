namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// Input dialog with the default (OK, Cancel) buttons.
    /// </summary>
    public interface IDialogWithInputAndDefaultButtons : IDialogWithInput, IDialogWithDefaultButtons
    {
    }
}
