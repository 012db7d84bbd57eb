/*
 * Plays one sound at a time. Each PlaySound call becomes the current request and cancels the one
 * before it. It returns a task that ends when the sound finishes, when the token fires, or when a
 * later call replaces it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application.Resources;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Device
{
    public class AudioPlayer : IAudioPlayer
    {
        private TaskCompletionSource<bool> _current;

        public Task<bool> PlaySound(ISound sound, PlayOptions options = null, CancellationToken cancellation = default)
        {
            var tcs = TcsEx<bool>.Asynchronous;
            // The new source is swapped in before the old one is cancelled. Any request still
            // running is then ended as cancelled, not left pending.
            var prev = Interlocked.Exchange(ref _current, tcs);
            try
            {
                prev?.TrySetCanceled();
            }
            catch (ObjectDisposedException) { }
            var creg = cancellation.Register(() =>
            {
                tcs.TrySetCanceled();
            });

            tcs.Task.ContinueWith(_ =>
            {
                // Clears the field only while it still holds this request. A newer request that
                // has already replaced it stays in place.
                Interlocked.CompareExchange(ref _current, null, tcs);
                creg.Dispose();
            }, CancellationToken.None);

            try
            {
                if (options == null)
                    options = new PlayOptions();
                this.Play(sound, options, tcs);
            }
            catch
            {
                // Any exception from Play turns into a false result instead of a faulted task.
                tcs.TrySetResult(false);
            }

            return tcs.Task;
        }

        /// <summary>
        /// The base implementation does nothing. The task then ends only through an override, the
        /// token, or a later PlaySound call.
        /// </summary>
        protected virtual void Play(ISound sound, PlayOptions options, TaskCompletionSource<bool> taskCompletionSource)
        {
        }
    }
}
