/*
 * Implements the task pool contract with no concurrency limit. Each queued function goes straight
 * to Task.Run, and the StartNew members forward to the inherited TaskFactory, so every call starts
 * work at once on the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Threading
{
    public sealed class SimpleTaskPool : TaskFactory, ITaskPool
    {
        public async Task Queue(Func<Task> taskFunc)
        {
            await Task.Run(taskFunc);
        }

        public async Task<TRet> Queue<TRet>(Func<Task<TRet>> taskFunc)
        {
            return await Task.Run(taskFunc);
        }

        /// <summary>
        /// These explicit interface members make interface calls resolve to TaskFactory.StartNew,
        /// which returns the already started task.
        /// </summary>
        Task ITaskPool.StartNew(Action action)
        {
            return StartNew(action);
        }

        Task ITaskPool.StartNew(Action action, CancellationToken cancellationToken)
        {
            return StartNew(action, cancellationToken);
        }

        Task ITaskPool.StartNew(Action action, TaskCreationOptions creationOptions)
        {
            return StartNew(action, creationOptions);
        }
    }
}
