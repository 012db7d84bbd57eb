/*
 * Wraps an async command so that it can be force-disabled and bracketed by BeforeExecute and
 * AfterExecute events. Parameter and display members are forwarded to the inner command when it
 * supports them. Inner CanExecuteChanged events are re-raised with the wrapper as sender, and
 * toggling ForceDisabled raises the event as well. Parameters pass straight through to the inner
 * command; nothing is stored here.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.ViewModel;

namespace MiroNor.UI.Common.Command
{
    public class WrappedCommand<T> : IVisualizableCommand
        where T : IAsyncCommand
    {
        /// <summary>
        /// When true, CanExecute returns false and both execute methods return without running the
        /// command or raising the events.
        /// </summary>
        private bool _forceDisabled;

        public WrappedCommand([NotNull] T command)
        {
            Command = command;
            ReturnType = command.ReturnType;

            // Re-raised with this wrapper as sender, even while force-disabled.
            Command.CanExecuteChanged += (s, e) => CanExecuteChanged?.Invoke(this, e);
        }

        /// <summary>
        ///     Gets the Command instance that this WrappedCommand is wrapping
        /// </summary>
        [NotNull]
        public T Command { get; }

        public bool ForceDisabled
        {
            set
            {
                if (_forceDisabled == value)
                {
                    return;
                }
                _forceDisabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            get => _forceDisabled;
        }

        [NotNull]
        public ValueTypes ReturnType { get; }

        public bool CanExecute(object? parameter)
        {
            if (_forceDisabled)
            {
                return false;
            }
            return Command.CanExecute(parameter);
        }

        public void Execute(object? parameter)
        {
            if (_forceDisabled)
            {
                return;
            }

            // AfterExecute runs only if Execute returns normally; the async path uses finally
            // instead.
            BeforeExecute?.Invoke();
            Command.Execute(parameter);
            AfterExecute?.Invoke();
        }

        public event EventHandler? CanExecuteChanged;

        public async Task ExecuteAsync(object? parameter)
        {
            if (_forceDisabled)
            {
                return;
            }

            BeforeExecute?.Invoke();
            try
            {
                await Command.ExecuteAsync(parameter);
            }
            finally
            {
                // Runs even when the inner task fails, and the exception still propagates to the
                // caller.
                AfterExecute?.Invoke();
            }
        }

        public event Action? BeforeExecute;
        public event Action? AfterExecute;

        /// <summary>
        /// Each conversion creates a new wrapper, so handlers or ForceDisabled set on one instance
        /// do not carry over to another.
        /// </summary>
        [NotNull]
        public static implicit operator WrappedCommand<T>([NotNull] T value)
        {
            return new WrappedCommand<T>(value);
        }

        /// <summary>
        /// Unwraps one level: the parameterized inner command's own Command, otherwise the inner
        /// command itself.
        /// </summary>
        ICommand IParameterizedCommand.Command => (Command as IParameterizedCommand)?.Command ?? Command;
        /// <summary>
        /// Checks with the inner command's parameter, or with null when the inner command has none.
        /// </summary>
        bool IParameterizedCommand.CanExecute => CanExecute((Command as IParameterizedCommand)?.Parameter);
        IGeometry? IDisplayInfo.Icon => (Command as IVisualizableCommand)?.Icon;
        string? IDisplayInfo.DisplayName => (Command as IVisualizableCommand)?.DisplayName;
        string? IDisplayInfo.Description => (Command as IVisualizableCommand)?.Description;

        object? IParameterizedCommand.Parameter
        {
            get => (Command as IParameterizedCommand)?.Parameter;
            set
            {
                if (Command is IParameterizedCommand command)
                {
                    command.Parameter = value;
                }
            }
        }
    }
}
