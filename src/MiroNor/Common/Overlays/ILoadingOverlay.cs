using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Overlays
{

    // Defines an interface for displaying a loading indicator while
    // some arbitrary action is taking place.
    public interface ILoadingOverlay
    {
        Task ShowFor(Action action);

        Task ShowFor(string message, Action action);

        Task ShowFor(Func<Task> func);

        Task ShowFor(string message, Func<Task> func);

        /// <summary>
        /// The generic overloads pass the wrapped function's result back through the returned task.
        /// </summary>
        Task<T> ShowFor<T>(Func<T> func);

        Task<T> ShowFor<T>(string message, Func<T> func);

        Task<T> ShowFor<T>(Func<Task<T>> func);

        Task<T> ShowFor<T>(string message, Func<Task<T>> func);
        Task UpdateMessage(string message);
    }

    public interface ILoadingOverlayBase : ILoadingOverlay
    {
        /// <summary>
        /// The returned handle is disposable, so a caller can scope it with a using block.
        /// </summary>
        IDisposable HideOverlay();
    }

}
