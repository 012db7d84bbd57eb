/*
 * Wraps an action as an ICommand that can always run and ignores its parameter.
 */
using System;
using System.Windows.Input;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Mvvm
{
    /// <summary>
    /// A command that runs an action; it can always run.
    /// </summary>
    public sealed class Command : ICommand
    {
        [NotNull]
        private readonly Action _execute;

        public Command([NotNull] Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            // CanExecute never changes, so subscriptions are dropped and no handler is kept or
            // raised.
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
