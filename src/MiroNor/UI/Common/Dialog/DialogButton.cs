/*
 * An immutable dialog button: caption, command, optional icon, default flag and DialogResult. Each
 * With* method returns a new DialogButton with one aspect changed, so shared instances such as
 * OkButton can serve as templates. The predefined buttons share one command that completes
 * immediately, and they take localized captions from the Strings resources.
 */
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Text;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.Resources;

namespace MiroNor.UI.Common.Dialog
{
    public class DialogButton : IDialogButton
    {
        private readonly MultiLingualText _caption;

        public DialogButton( MultiLingualText caption, IAsyncCommand command, IGeometry icon = null, bool isDefault = false, DialogResult dialogResult = DialogResult.None )
        {
            Command      = command;
            _caption     = caption;
            Icon         = icon;
            IsDefault    = isDefault;
            DialogResult = dialogResult;
        }

        /// <summary>
        /// Converts the stored MultiLingualText to string on each read, which relies on a
        /// conversion defined by MultiLingualText.
        /// </summary>
        public string Caption => _caption;

        public IGeometry Icon { get; }

        public IAsyncCommand Command { get; }

        public bool IsDefault { get; }

        public DialogResult DialogResult { get; }

        public DialogButton WithCaption( [CanBeNull] string caption )
        {
            // A null caption leaves the button as it is and returns this same instance rather than
            // a copy.
            if( caption == null )
                return this;

            return WithCaption( new MultiLingualText( caption ) );
        }

        public DialogButton WithCaption( [CanBeNull] MultiLingualText caption )
        {
            if( caption == null )
                return this;

            return new DialogButton( caption, Command, Icon, IsDefault, DialogResult );
        }

        public DialogButton WithCommand( [NotNull] IAsyncCommand command )
        {
            return new DialogButton( _caption, command, Icon, IsDefault, DialogResult );
        }

        public DialogButton WithIcon( IGeometry icon )
        {
            return new DialogButton( _caption, Command, icon, IsDefault, DialogResult );
        }
        
        public DialogButton WithOptions( bool? isDefault = null, DialogResult? dialogResult = null )
        {
            // Null arguments keep the current values. For example, WithOptions(isDefault: false)
            // leaves DialogResult unchanged.
            return new DialogButton( _caption, Command, Icon, isDefault ?? IsDefault, dialogResult ?? DialogResult );
        }
        
        /// <summary>
        /// Shared by all four predefined buttons. Its delegate returns an already completed task,
        /// so running it does nothing.
        /// </summary>
        private static readonly IAsyncCommand DummyCommand = DelegatedCommand.WithFunc<DialogResult>( dr => Task.CompletedTask, null );

        /// <summary>
        /// Static initializers run in text order, so these captions and DummyCommand must stay
        /// above the button fields that read them; otherwise those fields would see null.
        /// </summary>
        private static readonly MultiLingualText OkButtonCaption     = Strings.ResourceManager.MakeMultiLingualText( nameof(Strings.DialogButton_OK), null );
        private static readonly MultiLingualText YesButtonCaption    = Strings.ResourceManager.MakeMultiLingualText( nameof(Strings.DialogButton_Yes), null );
        private static readonly MultiLingualText NoButtonCaption     = Strings.ResourceManager.MakeMultiLingualText( nameof(Strings.DialogButton_No), null );
        private static readonly MultiLingualText CancelButtonCaption = Strings.ResourceManager.MakeMultiLingualText( nameof(Strings.DialogButton_Cancel), null );

        /// <summary>
        /// Only OK is marked as default, and Cancel has no icon.
        /// </summary>
        public static DialogButton OkButton = new DialogButton( OkButtonCaption, DummyCommand, PredefinedGeometry.Check, isDefault: true, dialogResult: DialogResult.OK );
        public static DialogButton YesButton = new DialogButton( YesButtonCaption, DummyCommand, PredefinedGeometry.Check, dialogResult: DialogResult.Yes );
        public static DialogButton NoButton = new DialogButton( NoButtonCaption, DummyCommand, PredefinedGeometry.X, dialogResult: DialogResult.No );
        public static DialogButton CancelButton = new DialogButton( CancelButtonCaption, DummyCommand, dialogResult: DialogResult.Cancel );
    }
}
