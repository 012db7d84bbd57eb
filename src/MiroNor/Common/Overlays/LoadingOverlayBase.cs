/*
 * Reference-counts overlapping ShowFor calls so the platform overlay stays up until the last piece
 * of work completes. Every ShowFor overload funnels into ShowForAction, which queues a count
 * increment, runs the work, and queues a decrement when the task completes. Count and message
 * changes are made in delegates passed to a DelegateQueue; subclasses supply Overlay, HideOverlay
 * and UpdateOverlayMessage.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Overlays
{
    public abstract class LoadingOverlayBase : ILoadingOverlayBase, IDisposable
    {
        private readonly DelegateQueue _delegateQueue;
        /// <summary>
        /// Number of ShowFor calls whose work has not completed; changed only inside queued
        /// delegates.
        /// </summary>
        private int _requests;

        protected abstract void Overlay(bool show);

        protected LoadingOverlayBase()
        {
            _delegateQueue = new DelegateQueue();
        }

        protected abstract void HideOverlay(float alpha);

        protected abstract Task UpdateOverlayMessage(string message);

        public string Message { get; private set; }

        public Task ShowFor(Action action) => ShowFor(() => { action(); return true; });

        public Task ShowFor(string message, Action action) => ShowFor(message, () => { action(); return true; });

        public Task ShowFor(Func<Task> func) => ShowFor(async () => { await func(); return true; });

        public Task ShowFor(string message, Func<Task> func) => ShowFor(message, async () => { await func(); return true; });

        public Task<T> ShowFor<T>(Func<T> func) => ShowForAction(func);

        public Task<T> ShowFor<T>(string message, Func<T> func) => ShowForAction(func, message);

        public Task<T> ShowFor<T>(Func<Task<T>> func) => ShowForAction(func);

        public Task<T> ShowFor<T>(string message, Func<Task<T>> func) => ShowForAction(func, message);

        public Task UpdateMessage(string message)
        {
            return _delegateQueue.DoAsync(() =>
            {
                // While no work is running, the message is neither stored nor passed to the
                // overlay.
                if (_requests <= 0)
                    return TaskEx.Completed;

                Message = message;
                return UpdateOverlayMessage(Message);
            });
        }

        private Task<T> ShowForAction<T>(Func<T> func, string message = null) =>
            ShowForAction(() => Task.Factory.StartNew(func), message);

        private Task<T> ShowForAction<T>(Func<Task<T>> func, string message = null)
        {
            // Message is set right away, outside the queue, so overlapping calls overwrite each
            // other's message.
            Message = message;
            Show();

            // func runs on the caller's thread after Show is queued; Hide is chained to the task
            // whether it succeeds, fails or is cancelled.
            var task = func();
            task.ContinueWith(task1 => Hide());
            return task;
        }

        private void Show()
        {
            _delegateQueue.DoAsync(() =>
            {
                // A count of zero or below restarts at one, so a negative value cannot keep the
                // overlay hidden.
                if (_requests > 0)
                    _requests++;
                else
                    _requests = 1;

                Overlay(true);
            }).Touch();
        }

        private void Hide()
        {
            _delegateQueue.DoAsync(() =>
            {
                // Example: two overlapping calls raise the count to 2; the first Hide leaves 1 and
                // returns, the second reaches 0 and hides the overlay.
                if (--_requests > 0)
                    return;

                Message = null;
                Overlay(false);
            }).Touch();
        }

        IDisposable ILoadingOverlayBase.HideOverlay()
        {
            HideOverlay(0);
            return this;
        }

        public void Dispose()
        {
            _delegateQueue.DoAsync(() =>
            {
                // Re-applies the state that the count implies instead of forcing a hide, so
                // disposing the handle from HideOverlay brings the overlay back while work is
                // still running.
                var show = _requests > 0;
                if (!show)
                    Message = null;

                Overlay(show);
            }).Touch();
        }
    }
}
