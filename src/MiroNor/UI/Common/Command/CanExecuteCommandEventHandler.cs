/*
 * Delegate for can-execute queries, taking an optional sender and non-null arguments.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Command
{
    public delegate void CanExecuteCommandEventHandler(object? sender, [NotNull] CanExecuteCommandEventArgs e);
}
