/*
 * Ways to attach consumers to a Pipeline. The single-threaded forms start one background thread
 * that loops on Take until it returns false. The pool forms subscribe to OnAdded and, for each
 * raise, queue one attempt to take and process a single item. The Action overloads pass Invoke, so
 * each item is run as the work itself.
 */
using System;
using MiroNor.Common.Extensions;
using MiroNor.Common.Threading;

namespace MiroNor.Common
{
    public static class PipelineExtensions
    {
        public static void ConsumeSingleThreaded<T>(this Pipeline<T> pipeline, Action<T> consume)
        {
            new SingleThreadedConsumer<T>(pipeline, consume);
        }

        public static void InvokeSingleThreaded(this Pipeline<Action> pipeline)
        {
            new SingleThreadedConsumer<Action>(pipeline, Invoke);
        }

        public static void Consume<T>(this Pipeline<T> pipeline, IThreadPool threadPool, Action<T> consume)
        {
            if (pipeline == null) throw new ArgumentNullException(nameof(pipeline));
            if (threadPool == null) throw new ArgumentNullException(nameof(threadPool));
            if (consume == null) throw new ArgumentNullException(nameof(consume));

            // One pool work item per OnAdded raise, each using the zero-timeout TryTake. A raise
            // with nothing left to take, such as the one on completion, just returns.
            pipeline.OnAdded += () =>
                threadPool.Enqueue(() =>
                {
                    if (pipeline.TryTake(out T item))
                        consume(item);
                });
        }

        public static void ConsumeOnThreadPool<T>(this Pipeline<T> pipeline, Action<T> consume)
        {
            Consume(pipeline, SystemThreadPool.Instance, consume);
        }

        public static void Consume(this Pipeline<Action> pipeline, IThreadPool threadPool)
        {
            Consume(pipeline, threadPool, Invoke);
        }

        public static void InvokeOnThreadPool(this Pipeline<Action> pipeline)
        {
            Consume(pipeline, SystemThreadPool.Instance, Invoke);
        }

        public static void Consume<T>(this Pipeline<T> pipeline, ITaskPool taskPool, Func<T, System.Threading.Tasks.Task> consumeFactory)
        {
            if (pipeline == null) throw new ArgumentNullException("pipeline");
            if (taskPool == null) throw new ArgumentNullException("taskPool");
            if (consumeFactory == null) throw new ArgumentNullException("consumeFactory");

            // When no item was taken, the factory is skipped and TaskEx.Completed is queued
            // instead, so the task pool always gets a task.
            pipeline.OnAdded += () =>
                taskPool.Queue(() =>
                    pipeline.TryTake(out T item)
                    ? consumeFactory(item)
                    : TaskEx.Completed);
        }

        public static void InvokeOnTaskPool(this Pipeline<Action> pipeline, ITaskPool taskPool)
        {
            if (pipeline == null) throw new ArgumentNullException("pipeline");
            if (taskPool == null) throw new ArgumentNullException("taskPool");

            // Same shape as the thread-pool form, but each attempt is started through the task
            // pool's StartNew.
            pipeline.OnAdded += () =>
                taskPool.StartNew(() =>
                {
                    if (pipeline.TryTake(out Action item))
                    {
                        Invoke(item);
                    }
                });
        }

        private static void Invoke(Action action)
        {
            action();
        }

        private sealed class SingleThreadedConsumer<T>
        {
            private readonly Pipeline<T> _pipeline;
            private readonly Action<T> _consume;

            public SingleThreadedConsumer(Pipeline<T> pipeline, Action<T> consume)
            {
                _pipeline = pipeline ?? throw new ArgumentNullException("pipeline");
                _consume = consume ?? throw new ArgumentNullException("consume");

                // A background thread, so a consumer still blocked in Take does not keep the
                // process alive.
                var th = new System.Threading.Thread(ThreadLoop) {IsBackground = true};
                th.Start();
            }

            private void ThreadLoop()
            {
                T item;
                // Take waits without limit and returns false only once the pipeline is complete or
                // its event is disposed, which ends the loop and the thread.
                while (_pipeline.Take(out item))
                    _consume(item);
            }
        }
    }
}
