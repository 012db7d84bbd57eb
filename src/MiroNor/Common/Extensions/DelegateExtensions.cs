using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Extensions
{
    /// <summary>
    /// Raises events and invokes callbacks that may have no subscriber (null).
    /// </summary>
    public static class DelegateExtensions
    {
        /// <summary>Invokes <paramref name="action"/> if it is not null.</summary>
        public static void Raise([CanBeNull] this Action action)
        {
            // The delegate arrives as a parameter copy, so an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            action?.Invoke();
        }

        /// <summary>Invokes <paramref name="action"/> with <paramref name="arg"/> if it is not null.</summary>
        public static void Raise<T>([CanBeNull] this Action<T> action, T arg)
        {
            action?.Invoke(arg);
        }

        /// <summary>Invokes <paramref name="handler"/> with <see cref="EventArgs.Empty"/> if it is not null.</summary>
        public static void Raise([CanBeNull] this EventHandler handler, object sender)
        {
            // EventArgs.Empty is a shared instance, so raising allocates no arguments object.
            handler?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>Invokes <paramref name="handler"/> if it is not null.</summary>
        public static void Raise<TEventArgs>([CanBeNull] this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
        {
            handler?.Invoke(sender, args);
        }
    }
}
