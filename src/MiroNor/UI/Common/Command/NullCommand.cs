/*
 * A command that does nothing: it can never execute, it ignores subscriptions to
 * CanExecuteChanged, and its async execute returns an already completed task. All its command
 * members are explicit interface implementations, so they are reached through ICommand or
 * IAsyncCommand, and the shared Instance is typed as ICommand.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public sealed class NullCommand : IAsyncCommand
    {
        public static readonly ICommand Instance               = new NullCommand();
        public                 ValueTypes ReturnType { get; }  = ValueTypes.None;

        bool ICommand.CanExecute(object? parameter)
        {
            return false;
        }

        void ICommand.Execute(object? parameter)
        {
        }

        event EventHandler? ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        Task IAsyncCommand.ExecuteAsync(object? parameter)
        {
            return Task.CompletedTask;
        }
    }
}
