/*
 * Declares running work through a background runner, with overloads for sync and async actions and
 * functions, each returning a task.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Threading
{
    public interface IBackgroundThread
    {
        Task Run([NotNull] Action action);

        Task<T> Run<T>([NotNull] Func<T> func);

        Task<T> Run<T>([NotNull] Func<Task<T>> func);

        Task Run([NotNull] Func<Task> func);
    }
}
