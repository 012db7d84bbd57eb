using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Threading
{
    /// <summary>
    /// Runs tasks, possibly limiting how many run at the same time.
    /// </summary>
    public interface ITaskPool
    {
        /// <summary>
        /// Queues a function that starts a task.
        /// </summary>
        /// <returns>A task that completes when the started task has completed.</returns>
        Task Queue(Func<Task> taskFunc);

        /// <summary>
        /// Queues a function that starts a task with a result.
        /// </summary>
        /// <returns>A task that returns the result of the started task.</returns>
        Task<TRet> Queue<TRet>(Func<Task<TRet>> taskFunc);

        /// <summary>
        /// Runs the action as a task that counts against the pool's limit, like a queued function.
        /// </summary>
        Task StartNew(Action action);

        /// <summary>
        /// The token is handed to the started task.
        /// </summary>
        Task StartNew(Action action, CancellationToken cancellationToken);

        /// <summary>
        /// The options are handed to the started task.
        /// </summary>
        Task StartNew(Action action, TaskCreationOptions creationOptions);
    }
}
