/*
 * A deferred computation that runs its delegate once all prerequisite futures are ready and puts
 * the result into its own Future<T>. Each start method subscribes a launcher to the combined
 * prerequisite's OnReady and returns the result future. The launcher runs the delegate on the
 * thread pool, on a new thread, as a Task, on a given scheduler, or inline on the thread that
 * makes the prerequisites ready.
 */
using System;

namespace MiroNor.Common
{
    public sealed class FutureFunc<T>
    {
        private readonly IFuture _prereq;
        private readonly Future<T> _future;
        private readonly Action<T> _futureCallback;
        private Func<T> _func;

        public FutureFunc(Func<T> func, params IFuture[] preRequirements)
        {
            if (preRequirements == null)
                throw new ArgumentNullException("preRequirements");

            _func = func ?? throw new ArgumentNullException("func");
            // All turns an empty prerequisite list into Ready, so the delegate is launched as soon
            // as a start method subscribes.
            _prereq = Future.All(preRequirements);
            _future = new Future<T>(out _futureCallback);
        }

        private void InvokeFunc()
        {
            // Swapping the delegate out for null makes it run at most once, even if several start
            // methods were called.
            var func = System.Threading.Interlocked.Exchange(ref _func, null);
            if (func != null) _futureCallback(func());
        }

        public Future<T> OnThreadPool()
        {
            _prereq.OnReady += () => System.Threading.ThreadPool.QueueUserWorkItem(_ => InvokeFunc());
            return _future;
        }

        public Future<T> OnNewThread()
        {
            _prereq.OnReady += new System.Threading.Thread(InvokeFunc).Start;
            return _future;
        }

        public Future<T> Synchronously()
        {
            _prereq.OnReady += InvokeFunc;
            return _future;
        }

        public Future<T> AsTask()
        {
            _prereq.OnReady += new System.Threading.Tasks.Task(InvokeFunc).Start;
            return _future;
        }

        public Future<T> OnScheduler(System.Threading.Tasks.TaskScheduler scheduler)
        {
            _prereq.OnReady += () => new System.Threading.Tasks.Task(InvokeFunc).Start(scheduler);
            return _future;
        }
    }
}
