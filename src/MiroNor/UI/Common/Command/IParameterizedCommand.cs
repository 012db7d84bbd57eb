/*
 * Pairs an inner command with a settable parameter and exposes a can-execute flag plus an event
 * raised when that flag changes.
 */
using System.Windows.Input;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public interface IParameterizedCommand
    {
        [NotNull]
        ICommand Command { get; }

        [CanBeNull]
        object? Parameter { get; set; }

        bool CanExecute { get; }

        event System.EventHandler? CanExecuteChanged;
    }
}
