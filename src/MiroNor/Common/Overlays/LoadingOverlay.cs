/*
 * Holds the static loading overlay, lazily falling back to a null implementation that shows
 * nothing and only runs the given work. The fallback ignores messages, and CurrentBase is null
 * unless the current overlay also implements ILoadingOverlayBase.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Overlays
{
    /// <summary>
    /// Displays and hides loading overlay of particular platform.
    /// </summary>
    public static class LoadingOverlay
    {
        private class NullLoadingOverlay : ILoadingOverlay
        {
            public Task ShowFor(Action action) => ShowFor(() => { action(); return true; });

            public Task ShowFor(string message, Action action) => ShowFor(action);

            public async Task ShowFor(Func<Task> func)
            {
                if (func != null)
                    await func();
            }

            public Task ShowFor(string message, Func<Task> func) => ShowFor(func);

            /// <summary>
            /// The fallback runs synchronous work on a task started by Task.Factory rather than
            /// inline.
            /// </summary>
            public Task<T> ShowFor<T>(Func<T> func) => ShowFor(() => Task.Factory.StartNew(func));

            public Task<T> ShowFor<T>(string message, Func<T> func) => ShowFor(func);

            /// <summary>
            /// A null function yields a null task here rather than a completed one.
            /// </summary>
            public Task<T> ShowFor<T>(Func<Task<T>> func) => func?.Invoke();

            public Task<T> ShowFor<T>(string message, Func<Task<T>> func) => ShowFor(func);

            public Task UpdateMessage(string message) => Task.FromResult(true);
        }

        private static ILoadingOverlay _current;
        public static ILoadingOverlay Current { get => _current ?? (_current = new NullLoadingOverlay()); set => _current = value; }
        public static ILoadingOverlayBase CurrentBase => Current as ILoadingOverlayBase;
    }
}
