/*
 * Factory helpers that wrap a command in VisualizableCommand with no stored parameter and with the
 * wrapped command's own ReturnType. The Create overloads produce object-typed wrappers for any
 * IAsyncCommand, while AsVisualizable keeps the parameter type of CommandBase<T>. Overloads taking
 * plain values capture them in constant delegates, so the display never changes and no
 * PropertyChanged is raised for it. The Func overload re-evaluates on each read without
 * notification, and the observable overloads raise PropertyChanged when the observables change.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Drawing;
using MiroNor.UI.Common.ViewModel;

namespace MiroNor.UI.Common.Command
{
    public static class VisualizableCommandExtensions
    {
        [NotNull]
        public static IVisualizableCommand Create([NotNull] IAsyncCommand command, [NotNull] IObservableValue<IGeometry> icon,
            [NotNull] IObservableValue<string> displayName, [NotNull] IObservableValue<string> description)
        {
            // Observable arguments bind to the observable constructor, which subscribes to their
            // changes.
            return new VisualizableCommand<object>(command, null, command.ReturnType, icon, displayName, description);
        }

        [NotNull]
        public static IVisualizableCommand Create([NotNull] IAsyncCommand command, [NotNull] IGeometry icon,
            [NotNull] string displayName, [NotNull] string description)
        {
            // Lambdas convert only to the Func parameters, so this call binds to the delegate
            // constructor.
            return new VisualizableCommand<object>(command, null, command.ReturnType, () => icon, () => displayName,
                () => description);
        }

        [NotNull]
        public static IVisualizableCommand<T> AsVisualizable<T>([NotNull] this CommandBase<T> @this,
            [NotNull] IGeometry icon, [NotNull] string displayName,
            [NotNull] string description)
        {
            return new VisualizableCommand<T>(@this, default, @this.ReturnType, () => icon, () => displayName,
                () => description);
        }

        [NotNull]
        public static IVisualizableCommand<T> AsVisualizable<T>([NotNull] this CommandBase<T> @this,
            [NotNull] IGeometry icon, [NotNull] Func<string?> getDisplayName, [NotNull] Func<string?> getDescription)
        {
            return new VisualizableCommand<T>(@this, default, @this.ReturnType, () => icon, getDisplayName,
                getDescription);
        }

        [NotNull]
        public static IVisualizableCommand<T> AsVisualizable<T>([NotNull] this CommandBase<T> @this,
            [NotNull] IObservableValue<IGeometry> icon, [NotNull] IObservableValue<string> displayName,
            [NotNull] IObservableValue<string> description)
        {
            return new VisualizableCommand<T>(@this, default, @this.ReturnType, icon, displayName, description);
        }
    }
}
