using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Validation;

namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// The Show*Async methods display a dialog and await the user. The New* methods return a dialog
    /// that the caller configures and then shows through IDialog.Show.
    /// </summary>
    public interface IDialogFeature
    {
        /// <summary>
        /// Completes with a bool rather than a DialogResult. As with the other alert and confirm
        /// methods, type defaults to Informational.
        /// </summary>
        Task<bool> ShowConfirmationAsync(string header, object content,
                                   AlertTypes type = AlertTypes.Informational);

        /// <summary>
        /// A simple alert with an Ok button.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        /// <param name="type">The optional type (icon).</param>
        Task ShowAlertAsync(string header, object content,
                                 AlertTypes type = AlertTypes.Informational);

        /// <summary>
        /// Creates a new standard alert dialog.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        /// <param name="type">The optional type (icon).</param>
        IDialogWithContent NewAlert(string header, object content,
                                    AlertTypes type = AlertTypes.Informational, object contentIcon = null);

        /// <summary>
        /// Creates a new alert which content can be customized.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        /// <param name="type">The optional type (icon).</param>
        IDialogWithButtons NewCustomizableAlert(string header, object content,
                                                AlertTypes type = AlertTypes.Informational, object contentIcon = null);

        /// <summary>
        /// Creates a new standard confirm dialog.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        /// <param name="type">The optional type (icon).</param>
        IDialogWithDefaultButtons NewConfirm(string header, object content,
                                             AlertTypes type = AlertTypes.Informational, object contentIcon = null, string okButtonContent = null,
                                             string cancelButtonContent = null);

        /// <summary>
        /// Creates a new confirm dialog which content and behaviour can be customized.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        /// <param name="type">The optional type (icon).</param>
        IDialogWithButtons NewCustomizableConfirm(string header, object content,
                                                  AlertTypes type = AlertTypes.Informational, object contentIcon = null);

        /// <summary>
        /// Creates a new standard input dialog.
        /// </summary>
        /// <param name="header">The header text.</param>
        /// <param name="content">The message content or body.</param>
        IDialogWithInputAndDefaultButtons NewInput(string header, object content,
                                                   object contentIcon = null,
                                                   string defaultResponse = null,
                                                   string okButtonContent = null,
                                                   string cancelButtonContent = null,
                                                   InputValidatorDelegate validator = null);

        /// <summary>
        /// Creates a new dialog for editing a typed value.
        /// </summary>
        [CanBeNull]
        IDialog NewValueEditorDialog<TStorageType>(string header,
                                                   MiroNor.Common.Parameters.TypedValue<TStorageType> value,
                                                   object contentIcon = null,
                                                   EditorContentType contentType = EditorContentType.Unspecified,
                                                   EditorFlags flags = EditorFlags.None,
                                                   InputValidatorDelegate validator = null);

        /// <summary>
        /// May return null, so check the result before setting properties or calling Show.
        /// </summary>
        [CanBeNull]
        IOpenFileDialog NewOpenFileDialog();

        /// <summary>
        /// May return null, like NewOpenFileDialog; check before use.
        /// </summary>
        [CanBeNull]
        ISaveFileDialog NewSaveFileDialog();

        /// <summary>
        /// An async lambda with no return value binds to this overload rather than the Action one,
        /// because C# prefers Func&lt;Task&gt;. The returned Task can then follow the awaited work.
        /// </summary>
        Task RunOnDispatcher(Func<Task> action);

        /// <summary>
        /// Takes synchronous work. It still returns a Task, so callers can await completion with
        /// either overload.
        /// </summary>
        Task RunOnDispatcher(Action action);
    }
}
