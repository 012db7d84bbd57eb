/*
 * Binds a settable parameter to an inner ICommand and caches whether the inner command can execute
 * with it. The cache is refreshed when the parameter changes and whenever the inner command raises
 * CanExecuteChanged, and this class raises its own CanExecuteChanged only when the cached value
 * flips. The ICommand and IAsyncCommand members ignore their argument and always use the stored
 * Parameter. The protected virtual hooks let subclasses react to either change.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.Command
{
    public class ParameterizedCommand : IParameterizedCommand, IAsyncCommand
    {
        private bool    _canExecute;
        private object? _parameter;

        public ParameterizedCommand([NotNull] ICommand command, [CanBeNull] object? parameter = null,
            ValueTypes returnType = ValueTypes.None)
        {
            Command    = command;
            // For a non-null parameter the setter already refreshes CanExecute; for null it
            // returns early because the field is already null, and the next line covers that case.
            Parameter  = parameter;
            CanExecute = Command.CanExecute(Parameter);
            ReturnType = returnType;
            // Inner changes are re-checked against the stored Parameter.
            Command.CanExecuteChanged += (_, _) => CanExecute = Command.CanExecute(Parameter);
        }

        public ICommand Command { get; }

        public object? Parameter
        {
            get => _parameter;
            set
            {
                // Uses object.Equals, so an equal but distinct value skips both the hook and the
                // re-check.
                if (Equals(_parameter, value))
                {
                    return;
                }

                _parameter = value;
                OnParameterChanged();
                CanExecute = Command.CanExecute(value);
            }
        }

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                if (_canExecute == value)
                {
                    return;
                }

                _canExecute = value;
                // The hook runs before subscribers are notified.
                OnCanExecuteChanged();
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ValueTypes ReturnType { get; }

        public event EventHandler? CanExecuteChanged;

        protected virtual void OnParameterChanged()
        {
        }

        protected virtual void OnCanExecuteChanged()
        {
        }

        bool ICommand.CanExecute(object? parameter)
        {
            return Command.CanExecute(Parameter);
        }

        void ICommand.Execute(object? parameter)
        {
            Command.Execute(Parameter);
        }

        Task IAsyncCommand.ExecuteAsync(object? parameter)
        {
            // Prefers the inner async path; a plain ICommand runs synchronously, and a completed
            // task is returned.
            if (Command is IAsyncCommand command)
            {
                return command.ExecuteAsync(Parameter);
            }

            Command.Execute(Parameter);
            return Task.CompletedTask;
        }
    }
}
