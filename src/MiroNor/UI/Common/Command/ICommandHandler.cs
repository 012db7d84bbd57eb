/*
 * A handler lists the commands it serves and receives their can-execute and execute events with
 * non-null arguments.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public interface ICommandHandler
    {
        [NotNull]
        IEnumerable<IAsyncCommand> HandledCommands { get; }
        void OnCanExecuteCommand(object? sender, [NotNull] CanExecuteCommandEventArgs args);
        void OnExecuteCommand(object? sender, [NotNull] ExecutedCommandEventArgs args);
    }
}
