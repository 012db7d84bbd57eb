/*
 * Delegate for command events, taking an optional sender and non-null arguments.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public delegate void CommandEventHandler(object? sender, [NotNull] CommandEventArgs e);
}
