/*
 * Delegate for execution notifications, taking an optional sender and ExecutedCommandEventArgs.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public delegate void ExecutedCommandEventHandler(object? sender, [NotNull] ExecutedCommandEventArgs e);
}
