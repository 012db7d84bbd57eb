/*
 * Fluent helpers that wrap an IThreadPool in a priority or quota layer, or expose it as a
 * TaskScheduler, so layers can be chained, for example pool.Limit(4).Prioritize().With(1).
 */
namespace MiroNor.Common.Threading
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using MiroNor.Common.Annotations;

    public static class ThreadPoolExtensions
    {
        /// <summary>
        /// Uses int priorities with the default int comparer.
        /// </summary>
        public static PriorityThreadPool<int> Prioritize(this IThreadPool innerThreadPool)
        {
            return new PriorityThreadPool<int>(innerThreadPool);
        }

        /// <summary>
        /// The type argument must be given explicitly, and Comparer&lt;TPriority&gt;.Default orders
        /// the priorities.
        /// </summary>
        public static PriorityThreadPool<TPriority> Prioritize<TPriority>(this IThreadPool innerThreadPool)
        {
            return new PriorityThreadPool<TPriority>(innerThreadPool);
        }

        public static PriorityThreadPool<TPriority> Prioritize<TPriority>(this IThreadPool innerThreadPool,
                                                                          IComparer<TPriority> comparer)
        {
            return new PriorityThreadPool<TPriority>(innerThreadPool, comparer);
        }

        /// <summary>
        /// The quota is passed on without checking, and it can be changed later through
        /// QuotaThreadPool.Quota.
        /// </summary>
        [NotNull]
        public static QuotaThreadPool Limit([NotNull] this IThreadPool innerThreadPool, int quota)
        {
            return new QuotaThreadPool(innerThreadPool, quota);
        }

        /// <summary>
        /// Returns TaskScheduler that complies with TaskScheduler API guidelines
        /// and successfully interleaves with thread local processing.
        ///
        /// If threadpool is SystemThreadPool, returns TaskScheduler.Default.
        /// </summary>
        public static System.Threading.Tasks.TaskScheduler ToTaskScheduler(this IThreadPool threadPool)
        {
            return Threading.TaskScheduler.New(threadPool);
        }
    }
}
