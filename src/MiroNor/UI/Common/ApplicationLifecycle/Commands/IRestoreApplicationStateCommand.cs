using MiroNor.UI.Common.Command;

namespace MiroNor.UI.Common.ApplicationLifecycle.Commands
{
    /// <summary>
    /// Restores the application state through the given <see cref="IApplicationStateFeature"/>.
    /// </summary>
    public interface IRestoreApplicationStateCommand : IAsyncCommand<IApplicationStateFeature>
    {
    }
}
