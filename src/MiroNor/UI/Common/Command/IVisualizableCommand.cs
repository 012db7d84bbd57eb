using MiroNor.UI.Common.ViewModel;

namespace MiroNor.UI.Common.Command
{
    /// <summary>
    /// A command with a parameter and an icon, name and description to show it with.
    /// </summary>
    public interface IVisualizableCommand : IAsyncCommand, IParameterizedCommand, IDisplayInfo
    {
    }

    /// <summary>
    /// Contravariant in TParameter, so a command for a base type also serves a derived one.
    /// </summary>
    public interface IVisualizableCommand<in TParameter> : IVisualizableCommand, IAsyncCommand<TParameter>
    {
    }
}
