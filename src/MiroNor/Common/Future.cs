/*
 * Static helpers for building futures: ready and never-ready singletons, constant true and false
 * futures, and factories for value futures. All merges many futures into one that turns ready when
 * every input has. The Func overloads wrap a delegate in a FutureFunc that waits for its argument
 * futures and reads their values only once they are ready. A plain Future is either ready from
 * construction or handed a callback that makes it ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common
{
    [Obsolete("use System.Threading.Tasks.Task instead")]
    public class Future : FutureBase
    {

        private static Future _ready;
        private static Future _never;
        private static Future<bool> _true, _false;

        public static IFuture All(params IFuture[] futures)
        {
            if (futures == null) throw new ArgumentNullException("futures");

            // Zero futures give Ready, and one gives that same future back without wrapping;
            // longer arrays go to AllImpl.
            switch (futures.Length)
            {
                case 0:
                    return Ready;
                case 1:
                    return futures[0];
                default:
                    return AllImpl(futures);
            }
        }

        public static IFuture All(IEnumerable<IFuture> futures)
        {
            if (futures == null) throw new ArgumentNullException("futures");
            // Only an ICollection gives a count without enumerating. Other sequences go straight
            // to AllImpl, which handles the same short cases after filtering.
            var coll = futures as System.Collections.ICollection;
            if (coll != null)
            {
                switch (coll.Count)
                {
                    case 0:
                        return Ready;
                    case 1:
                        // A collection of one returns its single element unwrapped.
                        using (var enumerator = futures.GetEnumerator())
                            return enumerator.MoveNext() ? enumerator.Current : Ready;
                }
            }
            return AllImpl(futures);
        }

        private static IFuture AllImpl(IEnumerable<IFuture> futures)
        {
            // Futures that are already ready are dropped. For example, three inputs with one ready
            // leave two, so the latch waits for two signals.
            var futureArray = futures.Where(future => !future.IsReady).ToList();
            switch (futureArray.Count)
            {
                case 0:
                    return Ready;
                case 1:
                    return futureArray[0];
                default:
                    // Each pending future signals the latch once through OnReady. For FutureBase
                    // futures, the add accessor runs the handler at once if the future became
                    // ready in the meantime, so the latch still reaches zero.
                    var doOnReady = new CountdownLatch(futureArray.Count);

                    foreach (var future in futureArray)
                    {
                        future.OnReady += doOnReady.Signal;
                    }

                    return doOnReady;
            }
        }

        public Future()
            : base(true)
        {
        }

        /// <summary>
        /// The callback out-parameter is the only way to make this future ready. Calling it again
        /// does nothing, because SetIsReady swaps its state out once.
        /// </summary>
        public Future(out Action callback)
            : base(false)
        {
            callback = SetIsReady;
        }

        public static Future New()
        {
            return new Future();
        }

        public static Future New(out Action callback)
        {
            return new Future(out callback);
        }

        public static Future Ready
        {
            // Created lazily without a lock. Racing first calls may build separate instances, and
            // every one of them is ready.
            get { return _ready ?? (_ready = new Future()); }
        }

        public static Future Never
        {
            get
            {
                // The callback is thrown away, so nothing can ever make this future ready.
                if (_never == null)
                {
                    Action dummy;
                    _never = new Future(out dummy);
                }
                return _never;
            }
        }

        public static FutureFunc<T> Func<T>(Func<T> func)
        {
            return new FutureFunc<T>(func);
        }

        public static FutureFunc<TResult> Func<TArg, TResult>(Future<TArg> arg, Func<TArg, TResult> func)
        {
            // The delegate reads arg.Value only when FutureFunc runs it, which happens after arg
            // is ready, so the read does not block.
            return new FutureFunc<TResult>(() => func(arg.Value), arg);
        }

        public static FutureFunc<TResult> Func<TArg1, TArg2, TResult>(Future<TArg1> arg1, Future<TArg2> arg2, Func<TArg1, TArg2, TResult> func)
        {
            return new FutureFunc<TResult>(() => func(arg1.Value, arg2.Value), arg1, arg2);
        }

        public static FutureFunc<TResult> Func<TArg1, TArg2, TArg3, TResult>(Future<TArg1> arg1, Future<TArg2> arg2, Future<TArg3> arg3, Func<TArg1, TArg2, TArg3, TResult> func)
        {
            return new FutureFunc<TResult>(() => func(arg1.Value, arg2.Value, arg3.Value), arg1, arg2, arg3);
        }

        public static Future<T> New<T>(T value)
        {
            return new Future<T>(value);
        }

        public static Future<T> New<T>(out Action<T> callback)
        {
            return new Future<T>(out callback);
        }

        public static Future<bool> True
        {
            // A cached future that is ready from the start and holds a constant; it is created
            // lazily like Ready.
            get { return _true ?? (_true = new Future<bool>(true)); }
        }

        public static Future<bool> False
        {
            get { return _false ?? (_false = new Future<bool>(false)); }
        }
    }
}
