// Stand-in for Android.OS.Looper and Handler (Mono.Android): a message loop on its own thread. The main looper's
// thread ("main") is started on first use; it carries a SynchronizationContext that posts to it, so awaits begun on
// the main thread resume there, as on Android. An exception that escapes a message goes to
// AndroidEnvironment.UnhandledExceptionRaiser and to the log; the loop goes on (the host shows it as a crash).
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>Runs a message loop for a thread.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object MainLock = new object();
        private static Looper _main;

        [ThreadStatic]
        private static Looper _current;

        private readonly PriorityQueue<Message, (long, long)> _queue = new PriorityQueue<Message, (long, long)>();
        private readonly Thread _thread;
        private long _sequence;
        private int _busy;

        private Looper(string name)
        {
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
        }

        /// <summary>The looper of the app's main thread.</summary>
        public static Looper MainLooper
        {
            get
            {
                lock (MainLock)
                {
                    if (_main == null)
                    {
                        _main = new Looper("main");
                        _main._thread.Start();
                    }

                    return _main;
                }
            }
        }

        public Thread Thread => _thread;

        /// <summary>The looper of the calling thread, or null.</summary>
        public static Looper MyLooper() => _current;

        /// <summary>True when the queue holds no message that is due and none is running.</summary>
        internal bool IsIdle
        {
            get
            {
                lock (_queue) return _busy == 0 && (!_queue.TryPeek(out _, out var key) || key.Item1 > Environment.TickCount64);
            }
        }

        internal void Post(Handler owner, Action action, long delayMillis)
        {
            lock (_queue)
            {
                _queue.Enqueue(new Message(owner, action), (Environment.TickCount64 + Math.Max(0, delayMillis), _sequence++));
                Monitor.PulseAll(_queue);
            }
        }

        internal void Remove(Handler owner)
        {
            lock (_queue)
            {
                var kept = new List<(Message, (long, long))>();
                while (_queue.TryDequeue(out var message, out var key))
                {
                    if (message.Owner != owner) kept.Add((message, key));
                }

                foreach (var (message, key) in kept) _queue.Enqueue(message, key);
            }
        }

        private void Loop()
        {
            _current = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));

            while (true)
            {
                Message next;
                lock (_queue)
                {
                    while (true)
                    {
                        if (_queue.TryPeek(out _, out var key))
                        {
                            var wait = key.Item1 - Environment.TickCount64;
                            if (wait <= 0) break;
                            Monitor.Wait(_queue, TimeSpan.FromMilliseconds(wait));
                        }
                        else
                        {
                            Monitor.Wait(_queue);
                        }
                    }

                    next = _queue.Dequeue();
                    _busy++;
                }

                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: " + _thread.Name + Environment.NewLine + e);
                    if (!AndroidEnvironment.Raise(e)) App.AndroidRuntime.OnCrash(e);
                }
                finally
                {
                    lock (_queue) _busy--;
                }
            }
        }

        private sealed class Message
        {
            public Message(Handler owner, Action action)
            {
                Owner = owner;
                Action = action;
            }

            public Handler Owner { get; }

            public Action Action { get; }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(null, () => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (MyLooper() == _looper)
                {
                    d(state);
                    return;
                }

                using var done = new ManualResetEventSlim();
                Exception error = null;
                _looper.Post(null, () =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, 0);
                done.Wait();
                if (error != null) throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Posts work to a looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        /// <summary>
        /// On a thread with no looper this stub throws InvalidOperationException, while Android
        /// throws a Java RuntimeException with a like message.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()")) { }

        public Handler(Looper looper) => _looper = looper ?? throw new ArgumentNullException(nameof(looper));

        public Looper Looper => _looper;

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(Java.Lang.IRunnable r) => PostDelayed(r.Run, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Post(this, action, delayMillis);
            return true;
        }

        /// <summary>
        /// The token is ignored here, so every callback this handler posted is dropped, whereas
        /// Android removes only the messages whose obj is that token, and removes all of them only
        /// when the token is null.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => _looper.Remove(this);
    }
}
