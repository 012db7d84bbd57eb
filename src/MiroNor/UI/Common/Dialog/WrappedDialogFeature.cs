/*
 * An IDialogFeature that forwards every call, with the same arguments, to the Instance supplied by
 * its SingleWrappedInstance base. Callers can hold this one object while the implementation sits
 * behind Instance. Nothing is added or altered on the way through, so results, exceptions and
 * returned tasks are those of the wrapped feature.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.Utils;
using MiroNor.UI.Common.Validation;

namespace MiroNor.UI.Common.Dialog
{
    public sealed class WrappedDialogFeature : SingleWrappedInstance<IDialogFeature>, IDialogFeature
    {
        /// <summary>
        /// Returns the wrapped feature's task directly rather than awaiting it, so no extra async
        /// state machine sits between the caller and the implementation.
        /// </summary>
        public Task<bool> ShowConfirmationAsync( string header, object content, AlertTypes alertType )
        {
            return Instance.ShowConfirmationAsync( header, content, alertType);
        }

        public Task ShowAlertAsync( string header, object content, AlertTypes alertType )
        {
            return Instance.ShowAlertAsync( header, content, alertType );
        }

        /// <summary>
        /// These defaults (Informational alert, no content icon) are applied at the call site when
        /// callers use this type. Calls made through IDialogFeature use that interface's own
        /// defaults.
        /// </summary>
        public IDialogWithContent NewAlert( string header, object content, AlertTypes alertType = AlertTypes.Informational, object contentIcon = null )
        {
            return Instance.NewAlert( header, content, alertType, contentIcon );
        }

        public IDialogWithButtons NewCustomizableAlert( string header, object content, AlertTypes alertType = AlertTypes.Informational, object contentIcon = null )
        {
            return Instance.NewCustomizableAlert( header, content, alertType, contentIcon ); 
        }

        public IDialogWithDefaultButtons NewConfirm( string header, object content, AlertTypes alertType = AlertTypes.Informational, object contentIcon = null, string okButtonContent = null, string cancelButtonContent = null )
        {
            return Instance.NewConfirm( header, content, alertType, contentIcon, okButtonContent, cancelButtonContent );
        }

        public IDialogWithButtons NewCustomizableConfirm( string header, object content, AlertTypes alertType = AlertTypes.Informational, object contentIcon = null )
        {
            return Instance.NewCustomizableConfirm( header, content, alertType, contentIcon  );
        }

        public IDialogWithInputAndDefaultButtons NewInput( string header, object content, object contentIcon = null, string defaultResponse = null, string okButtonContent = null, string cancelButtonContent = null, InputValidatorDelegate validator = null )
        {
            return Instance.NewInput( header, content, contentIcon, defaultResponse, okButtonContent, cancelButtonContent, validator );
        }

        /// <summary>
        /// CanBeNull marks that null may come back from the wrapped implementation, and it is
        /// passed through as is.
        /// </summary>
        [CanBeNull]
        public IDialog NewValueEditorDialog<TStorageType>( string header, TypedValue<TStorageType> value, object contentIcon = null, EditorContentType contentType = EditorContentType.Unspecified, EditorFlags flags = EditorFlags.None, InputValidatorDelegate validator = null )
        {
            return Instance.NewValueEditorDialog<TStorageType>( header, value, contentIcon, contentType, flags, validator );
        }

        public IOpenFileDialog NewOpenFileDialog()
        {
            return Instance.NewOpenFileDialog();
        }

        public ISaveFileDialog NewSaveFileDialog()
        {
            return Instance.NewSaveFileDialog();
        }

        /// <summary>
        /// Both dispatcher overloads forward as is. The compiler picks one from the argument; for
        /// example, an async lambda binds to Func&lt;Task&gt;.
        /// </summary>
        public Task RunOnDispatcher( Func<Task> action )
        {
            return Instance.RunOnDispatcher( action );
        }

        public Task RunOnDispatcher( Action action )
        {
            return Instance.RunOnDispatcher( action );
        }
    }
}
