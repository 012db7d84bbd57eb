/*
 * Collects async callbacks in three phases (pre-clear, clear and post-clear) and runs them in that
 * order on the background thread when ClearAsync is called. While a run is in progress, further
 * calls get the same task through an atomic swap of _clearTcs. The field is reset when the run
 * finishes, so a later call starts a new run. Each callback's fault or cancellation is logged and
 * skipped, so the returned task always ends with true.
 */
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Log;

namespace MiroNor.Authorization.Portable
{
    /// <inheritdoc />
    internal sealed class ClearSignInInfo : IClearSignInInfo
    {
        private const string LogPrefix = nameof(ClearSignInInfo);

        private readonly IBackgroundThread _backgroundThread;
        private readonly ILogging _logging;

        /// <summary>
        /// Lazy lists let IsValueCreated signal that nothing was ever added to a phase; the first
        /// Add call creates the list.
        /// </summary>
        private readonly Lazy<List<Func<Task>>> _preClearTasks
            = new Lazy<List<Func<Task>>>();

        private readonly Lazy<List<Func<Task>>> _clearTasks
            = new Lazy<List<Func<Task>>>();

        private readonly Lazy<List<Func<Task>>> _postClearTasks
            = new Lazy<List<Func<Task>>>();

        /// <summary>
        /// Non-null only while a run is in progress; it holds the completion source that concurrent
        /// callers share.
        /// </summary>
        private TaskCompletionSource<bool> _clearTcs;

        internal ClearSignInInfo([NotNull] IBackgroundThread backgroundThread, [NotNull] ILogging logging)
        {
            _backgroundThread = backgroundThread;
            _logging = logging;
        }

        /// <inheritdoc />
        public void AddPreClearAction([NotNull] Func<Task> preClearTask)
        {
            // Delegates are equal only when both method and target match. Two different lambdas
            // are therefore both kept, even if their bodies are identical.
            if (preClearTask == null)
            {
                throw new ArgumentNullException(nameof(preClearTask));
            }

            // Make sure same instance is not cleared for multiple times
            if (_preClearTasks.Value.Contains(preClearTask))
            {
                return;
            }

            _preClearTasks.Value.Add(preClearTask);
        }

        /// <inheritdoc />
        public void AddClearAction([NotNull] Func<Task> clearTask)
        {
            if (clearTask == null)
            {
                throw new ArgumentNullException(nameof(clearTask));
            }

            // Make sure same instance is not cleared for multiple times
            if (_clearTasks.Value.Contains(clearTask))
            {
                return;
            }

            _clearTasks.Value.Add(clearTask);
        }

        /// <inheritdoc />
        public void AddPostClearAction([NotNull] Func<Task> postClearTask)
        {
            if (postClearTask == null)
            {
                throw new ArgumentNullException(nameof(postClearTask));
            }

            // Make sure same instance is not cleared for multiple times
            if (_postClearTasks.Value.Contains(postClearTask))
            {
                return;
            }

            _postClearTasks.Value.Add(postClearTask);
        }

        /// <inheritdoc />
        [NotNull]
        public Task ClearAsync()
        {
            // Each call creates a source, but it is used only if this call is the one that starts
            // a run.
            var tcs = TcsEx<bool>.Asynchronous;

            // The swap installs tcs only when no run is active. For example, a first call sees
            // null and starts a run; a second call during that run receives the first source and
            // returns its task.
            var clearTcs = Interlocked.CompareExchange(ref _clearTcs, tcs, null);
            if (clearTcs != null)
            {
                return clearTcs.Task;
            }

            // The continuation runs however the body ends, including on a fault, so the field is
            // reset and callers are always released with true.
            _backgroundThread.Run(async () =>
            {

                await ExecutePreClearTasks()
                    .ConfigureAwait(continueOnCapturedContext: false);

                await ExecuteClearTasks()
                    .ConfigureAwait(continueOnCapturedContext: false);

                await ExecutePostClearTasks()
                    .ConfigureAwait(continueOnCapturedContext: false);

                _logging.Event($"{LogPrefix} cleaned sign-in info.");

            })
            .ContinueWith(_ =>
            {
                // The field is cleared before the task completes, so code continuing after the
                // awaited task can start a fresh run.
                Interlocked.Exchange(ref _clearTcs, null);
                tcs.TrySetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Runs the callbacks one at a time, awaiting each. A null task is skipped, and a canceled
        /// or faulted callback is logged as a warning while the loop continues.
        /// </summary>
        private async Task ExecuteFor(IEnumerable<Func<Task>> tasks)
        {
            foreach (var task in tasks)
            {
                try
                {
                    var clearTask = task.Invoke();
                    if (clearTask == null)
                    {
                        _logging.Diagnostic($"{LogPrefix} skip execution of task being null. Continue with next one.");
                        continue;
                    }

                    await clearTask
                        .ConfigureAwait(continueOnCapturedContext: false);

                    _logging.Diagnostic($"{LogPrefix} executed task. Continue with next one.");
                }
                catch (TaskCanceledException)
                {
                    _logging.Warning($"{LogPrefix} skip execution of task being canceled. Continue with next one.");
                }
                catch (Exception e)
                {
                    _logging.Warning($"{LogPrefix} skip execution of task being faulted. Continue with next one. Fault reason: {e}");
                }
            }
        }

        private async Task ExecutePreClearTasks()
        {
            if (_preClearTasks.IsValueCreated)
            {
                // ToList takes a snapshot, so an action added during the run does not modify the
                // list being enumerated, which would make the enumeration throw.
                var preClearTasks = _preClearTasks.Value.ToList();
                _logging.Diagnostic($"{LogPrefix} attempting to execute {preClearTasks.Count} pre-clear tasks.");

                await ExecuteFor(preClearTasks).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                _logging.Diagnostic($"{LogPrefix} skip execution of pre-clear tasks. None are available.");
            }
        }

        private async Task ExecuteClearTasks()
        {
            if (_clearTasks.IsValueCreated)
            {
                var clearTasks = _clearTasks.Value.ToList();
                _logging.Diagnostic($"{LogPrefix} attempting to execute {clearTasks.Count} clear tasks.");

                await ExecuteFor(clearTasks).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                _logging.Diagnostic($"{LogPrefix} skip execution of clear tasks. None are available.");
            }
        }

        private async Task ExecutePostClearTasks()
        {
            if (_postClearTasks.IsValueCreated)
            {
                var postClearTasks = _postClearTasks.Value.ToList();
                _logging.Diagnostic($"{LogPrefix} attempting to execute {postClearTasks.Count} post-clear tasks.");

                await ExecuteFor(postClearTasks).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                _logging.Diagnostic($"{LogPrefix} skip execution of post-clear tasks. None are available.");
            }
        }
    }
}
