/*
 * A typed wrapper around an ICommand that adds a stored parameter, a cached can-execute flag, and
 * display data (icon, name and description) for binding. Display values are read through
 * delegates. The observable-based constructor builds those delegates from IObservableValue
 * instances and turns their ValueChanged events into PropertyChanged. Changes to Parameter and
 * CanExecute also raise PropertyChanged, and CanExecuteChanged fires only when the cached flag
 * flips. When the wrapper is invoked through ICommand or IAsyncCommand, an argument of the
 * parameter type overrides the stored Parameter; any other argument falls back to the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.ViewModel;

namespace MiroNor.UI.Common.Command
{
    public sealed class VisualizableCommand<TParameterType> : IVisualizableCommand<TParameterType>
    {
        private readonly Func<IGeometry?> _getIcon;
        private readonly Func<string?>    _getDisplayName;
        private readonly Func<string?>    _getDescription;
        private          bool             _canExecute;
        private          TParameterType?  _parameter;

        /// <summary>
        /// Order matters here: the handler is attached before the first query, and for a default
        /// parameter the setter returns early, so the last line computes the initial flag.
        /// </summary>
        private VisualizableCommand([NotNull] ICommand command, [CanBeNull] TParameterType? parameter = default,
            ValueTypes returnType = ValueTypes.None)
        {
            Command    = command;
            Parameter  = parameter;
            ReturnType = returnType;
            Command.CanExecuteChanged += (_, _) => CanExecute = Command.CanExecute(Parameter);
            CanExecute = Command.CanExecute(Parameter);
        }

        /// <summary>
        /// Any of the delegates may be null, since the defaults are null!; the display getters then
        /// return null.
        /// </summary>
        public VisualizableCommand([NotNull] ICommand command, [CanBeNull] TParameterType? parameter = default,
            ValueTypes returnType = ValueTypes.None, Func<IGeometry?> getIcon = null!,
            Func<string?> getDisplayName = null!, Func<string?> getDescription = null!) : this(command,
            parameter,
            returnType)
        {
            _getIcon        = getIcon;
            _getDisplayName = getDisplayName;
            _getDescription = getDescription;
        }

        public VisualizableCommand([NotNull] ICommand command, [CanBeNull] TParameterType? parameter = default,
            ValueTypes returnType = ValueTypes.None, [CanBeNull] IObservableValue<IGeometry>? icon = null,
            [CanBeNull] IObservableValue<string>? displayName = null,
            [CanBeNull] IObservableValue<string>? description = null) : this(command, parameter,
            returnType)
        {
            // A missing observable yields a null display value and raises no change notification.
            _getIcon = () => icon?.Value;
            _getDisplayName = () => displayName?.Value;
            _getDescription = () => description?.Value;
            if (icon is not null)
            {
                // Forwards observable changes as PropertyChanged for the matching property, so
                // bindings re-read its getter.
                icon.ValueChanged += (_, _) => OnPropertyChanged(nameof(Icon));
            }

            if (displayName is not null)
            {
                displayName.ValueChanged += (_, _) => OnPropertyChanged(nameof(DisplayName));
            }

            if (description is not null)
            {
                description.ValueChanged += (_, _) => OnPropertyChanged(nameof(Description));
            }
        }

        public ICommand Command { get; }

        object? IParameterizedCommand.Parameter
        {
            get => Parameter;
            // A non-null value of another type makes the cast throw InvalidCastException.
            set => Parameter = (TParameterType?) value;
        }

        public TParameterType? Parameter
        {
            get => _parameter;
            set
            {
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
                OnCanExecuteChanged();
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each read invokes the delegate again; values are not cached.
        /// </summary>
        public IGeometry?    Icon        => _getIcon?.Invoke();
        public string?       DisplayName => _getDisplayName?.Invoke();
        public string?       Description => _getDescription?.Invoke();
        public ValueTypes    ReturnType  { get; }

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler?                CanExecuteChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnParameterChanged()
        {
            OnPropertyChanged(nameof(Parameter));
        }

        private void OnCanExecuteChanged()
        {
            OnPropertyChanged(nameof(CanExecute));
        }

        /// <summary>
        /// Uses the argument only when it is of the parameter type. For example, with string
        /// parameters "x" is used, while null or 42 fall back to the stored Parameter, so a caller
        /// cannot pass null to override a non-null stored value.
        /// </summary>
        private TParameterType? UseParameterOrDefault([CanBeNull] object? parameter)
        {
            return parameter switch
            {
                null          => Parameter,
                TParameterType => (TParameterType) parameter,
                _             => Parameter
            };
        }

        bool ICommand.CanExecute(object? parameter)
        {
            return Command.CanExecute(UseParameterOrDefault(parameter));
        }

        void ICommand.Execute(object? parameter)
        {
            Command.Execute(UseParameterOrDefault(parameter));
        }

        Task IAsyncCommand.ExecuteAsync(object? parameter)
        {
            if (Command is IAsyncCommand command)
            {
                return command.ExecuteAsync(UseParameterOrDefault(parameter));
            }

            Command.Execute(UseParameterOrDefault(parameter));
            return Task.CompletedTask;
        }

        /// <summary>
        /// For value-type parameters, a default such as 0 boxes to a non-null value and is used as
        /// given rather than replaced by the stored one.
        /// </summary>
        Task IAsyncCommand<TParameterType>.ExecuteAsync(TParameterType? parameter)
        {
            if (Command is IAsyncCommand command)
            {
                return command.ExecuteAsync(UseParameterOrDefault(parameter));
            }

            Command.Execute(UseParameterOrDefault(parameter));
            return Task.CompletedTask;
        }
    }
}
