/*
 * Event arguments that carry the executed command and its optional parameter, both set at
 * construction; members such as Handled come from CommandEventArgs.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public sealed class ExecutedCommandEventArgs : CommandEventArgs
    {
        public ExecutedCommandEventArgs([NotNull] IAsyncCommand command, [CanBeNull] object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        [NotNull]
        public IAsyncCommand Command { get; }

        [CanBeNull]
        public object Parameter { get; }
    }
}
