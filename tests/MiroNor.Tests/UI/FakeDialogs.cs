/*
 * Test doubles for the dialog layer. FakeDialogFeature creates FakeInputDialog instances and
 * remembers the newest, so a test can set the user's reply on it and close it. Show completes at
 * once with Answer. Close only raises Closed with the given result, and Response is a plain
 * property that a test sets beforehand for whatever handles Closed to read. Every other factory
 * and alert method throws NotSupportedException, so code that reaches one fails the test instead
 * of waiting on UI. RunOnDispatcher runs work synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Dialog;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.Validation;
using MiroNor.UI.Common.Window;

namespace MiroNor.Tests.UI
{
    /// <summary>The user's side of an input dialog: <see cref="Answer" /> is what Show returns, <see cref="Response" /> what Close leaves.</summary>
    internal sealed class FakeInputDialog : IDialogWithInputAndDefaultButtons
    {
        public string Answer { get; set; }
        /// <summary>
        /// Response starts as the empty string rather than null, so a handler can read it before a
        /// test sets it.
        /// </summary>
        public string Response { get; set; } = "";
        public string DefaultResponse { get; set; }
        public string Header { get; set; }
        public object Content { get; set; }
        public event Action<DialogResult> Closed;
        public event Action Loaded;

        /// <summary>
        /// Answer is returned as is, so a null Answer makes Show yield null.
        /// </summary>
        public Task<string> Show() => Task.FromResult(Answer);
        /// <summary>
        /// The result-returning Show overload is not supported; only the string-returning one is
        /// used by these tests.
        /// </summary>
        public Task<DialogResult> Show(Action<DialogResult> continueAction = null) => throw new NotSupportedException();
        /// <summary>
        /// Close does nothing except raise Closed, with Abort as the default result. With no
        /// subscriber it has no effect.
        /// </summary>
        public void Close(DialogResult result = DialogResult.Abort) => Closed?.Invoke(result);

        public WindowConfigurationBase Configuration { get; } = new WindowConfigurationBase();
        public IGeometry Icon { get; set; }
        public object ContentIcon { get; set; }
        /// <summary>
        /// The button list is empty and has no setter.
        /// </summary>
        public IEnumerable<IDialogButton> Buttons { get; } = new IDialogButton[0];
        public Func<string, IInputValidationResult> Validator { get; set; }
        public IEnumerable<string> InputOptions { get; set; }
        public string OkButtonContent { get; set; }
        public string YesButtonContent { get; set; }
        public string NoButtonContent { get; set; }
        public string CancelButtonContent { get; set; }
        public IAsyncCommand OkButtonCommand { get; set; }
        public IAsyncCommand YesButtonCommand { get; set; }
        public IAsyncCommand NoButtonCommand { get; set; }
        public IAsyncCommand CancelButtonCommand { get; set; }
        public bool ShowOkButton { get; set; }
        public bool ShowYesButton { get; set; }
        public bool ShowNoButton { get; set; }
        public bool ShowCancelButton { get; set; }
    }

    /// <summary>Hands out input dialogs (the last one in <see cref="LastInput" />) and runs dispatcher work inline.</summary>
    internal sealed class FakeDialogFeature : IDialogFeature
    {
        public string Answer { get; set; }
        public FakeInputDialog LastInput { get; private set; }

        public IDialogWithInputAndDefaultButtons NewInput(string header, object content, object contentIcon = null, string defaultResponse = null,
            string okButtonContent = null, string cancelButtonContent = null, InputValidatorDelegate validator = null)
        {
            // Each call replaces LastInput, so tests see only the most recent dialog. The
            // validator and button texts are accepted but not stored. Answer is copied when the
            // dialog is created, so changing the feature's Answer later does not affect dialogs
            // already handed out.
            return LastInput = new FakeInputDialog { Header = header, Content = content, DefaultResponse = defaultResponse, Answer = Answer };
        }

        /// <summary>
        /// The action's own task is returned, so its completion and faults pass straight to the
        /// caller.
        /// </summary>
        public Task RunOnDispatcher(Func<Task> action) => action();
        /// <summary>
        /// The action runs before the method returns, so an exception from it is thrown
        /// synchronously rather than carried in a faulted task.
        /// </summary>
        public Task RunOnDispatcher(Action action) { action(); return Task.CompletedTask; }

        public Task<bool> ShowConfirmationAsync(string header, object content, AlertTypes type = AlertTypes.Informational) => throw new NotSupportedException();
        public Task ShowAlertAsync(string header, object content, AlertTypes type = AlertTypes.Informational) => throw new NotSupportedException();
        public IDialogWithContent NewAlert(string header, object content, AlertTypes type = AlertTypes.Informational, object contentIcon = null) => throw new NotSupportedException();
        public IDialogWithButtons NewCustomizableAlert(string header, object content, AlertTypes type = AlertTypes.Informational, object contentIcon = null) => throw new NotSupportedException();
        public IDialogWithDefaultButtons NewConfirm(string header, object content, AlertTypes type = AlertTypes.Informational, object contentIcon = null,
            string okButtonContent = null, string cancelButtonContent = null) => throw new NotSupportedException();
        public IDialogWithButtons NewCustomizableConfirm(string header, object content, AlertTypes type = AlertTypes.Informational, object contentIcon = null) => throw new NotSupportedException();
        public IDialog NewValueEditorDialog<TStorageType>(string header, MiroNor.Common.Parameters.TypedValue<TStorageType> value, object contentIcon = null,
            EditorContentType contentType = EditorContentType.Unspecified, EditorFlags flags = EditorFlags.None, InputValidatorDelegate validator = null) => throw new NotSupportedException();
        public IOpenFileDialog NewOpenFileDialog() => throw new NotSupportedException();
        public ISaveFileDialog NewSaveFileDialog() => throw new NotSupportedException();
    }
}
