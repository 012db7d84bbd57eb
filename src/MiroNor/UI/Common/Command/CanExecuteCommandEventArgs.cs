/*
 * Event data carrying a command and its parameter, with settable CanExecute and ContinueExecution
 * flags plus the inherited Handled flag that a receiver can set.
 */
namespace MiroNor.UI.Common.Command
{
    public sealed class CanExecuteCommandEventArgs : CommandEventArgs
    {
        public CanExecuteCommandEventArgs( IAsyncCommand command, object parameter )
        {
            Command   = command;
            Parameter = parameter;
        }

        public IAsyncCommand Command { get; }

        public object Parameter { get; }

        public bool CanExecute { get; set; }

        public bool ContinueExecution { get; set; }
    }
}
