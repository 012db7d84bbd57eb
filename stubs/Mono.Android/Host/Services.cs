// Stand-in for Android's service manager and broadcast dispatch (part of the runtime behind Mono.Android): started
// services, one instance per type, driven on the main thread; broadcasts delivered on the main thread to receivers
// registered at run time whose filter has the intent's action, and to the app's declared receivers
// ([BroadcastReceiver] with [IntentFilter]) or to the receiver an explicit intent names; sticky broadcasts reach receivers registered later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
    internal sealed class ServiceRegistry
    {
        private readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();
        private int _startId;

        public bool HasForeground
        {
            get
            {
                lock (_running) return _running.Values.Any(s => s.IsForeground);
            }
        }

        public ComponentName Start(Intent intent)
        {
            var type = intent.Component?.Target.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type)) throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);

            var copy = new Intent(intent);
            new Handler(Looper.MainLooper).Post(() =>
            {
                Service service;
                bool created;
                lock (_running) created = !_running.TryGetValue(type, out service);
                if (created)
                {
                    service = (Service)Activator.CreateInstance(type, nonPublic: true);
                    lock (_running) _running[type] = service;
                    service.OnCreate();
                }

                service.OnStartCommand(copy, 0, ++_startId);
            });
            return intent.Component;
        }

        public bool Stop(Intent intent)
        {
            var type = intent.Component?.Target.Type;
            bool running;
            lock (_running) running = type != null && _running.ContainsKey(type);
            if (running) Stop(type);
            return running;
        }

        /// <summary>Stops every running service.</summary>
        public void StopAll()
        {
            lock (_running)
                foreach (var type in _running.Keys.ToList()) Stop(type);
        }

        /// <summary>Drops every service (the process is gone).</summary>
        public void Clear()
        {
            lock (_running) _running.Clear();
        }

        public void Stop(Type type) => new Handler(Looper.MainLooper).Post(() =>
        {
            Service service;
            lock (_running)
            {
                if (!_running.Remove(type, out service)) return;
            }

            service.StopForeground(true);
            service.OnDestroy();
        });
    }

    internal sealed class BroadcastBus
    {
        private readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> _registered = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private readonly Dictionary<string, Intent> _sticky = new Dictionary<string, Intent>();
        private (Type Type, string[] Actions)[] _declared;

        /// <summary>Registers the receiver; as on Android, it gets the last sticky broadcast its filter matches at once.</summary>
        public void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            List<Intent> sticky;
            lock (_registered)
            {
                _registered.Add((context, receiver, filter));
                sticky = _sticky.Values.Where(i => filter.HasAction(i.Action)).Select(i => new Intent(i)).ToList();
            }

            foreach (var intent in sticky)
                new Handler(Looper.MainLooper).Post(() => { if (IsRegistered(receiver)) receiver.OnReceive(context, intent); });
        }

        /// <summary>Keeps <paramref name="intent" /> as the sticky broadcast of its action (the system's state, e.g. the connectivity).</summary>
        public void Stick(Intent intent)
        {
            lock (_registered) _sticky[intent.Action] = new Intent(intent);
        }

        /// <summary>Sends a sticky broadcast: kept for receivers registered later.</summary>
        public void SendSticky(Context from, Intent intent)
        {
            Stick(intent);
            Send(from, intent, null);
        }

        /// <summary>Drops every registered receiver (the process is gone) and the sticky broadcasts (its system services are new).</summary>
        public void Clear()
        {
            lock (_registered)
            {
                _registered.Clear();
                _sticky.Clear();
            }
        }

        public void Unregister(BroadcastReceiver receiver)
        {
            lock (_registered)
            {
                if (_registered.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        public void Send(Context from, Intent intent, string receiverPermission)
        {
            var copy = new Intent(intent);
            var deliveries = new List<(Context Context, BroadcastReceiver Receiver, bool Registered)>();

            if (intent.Component != null)
            {
                if (Instantiate(intent.Component.Target.Type) is { } target) deliveries.Add((Application.Context, target, false));
            }
            else if (intent.Action != null)
            {
                lock (_registered)
                {
                    deliveries.AddRange(_registered.Where(r => r.Filter.HasAction(intent.Action)).Select(r => (r.Context, r.Receiver, true)));
                }

                foreach (var declared in Declared().Where(d => d.Actions.Contains(intent.Action)))
                {
                    if (Instantiate(declared.Type) is { } receiver) deliveries.Add((Application.Context, receiver, false));
                }
            }

            var main = new Handler(Looper.MainLooper);
            foreach (var delivery in deliveries)
            {
                main.Post(() =>
                {
                    // A receiver unregistered meanwhile gets nothing more.
                    if (delivery.Registered && !IsRegistered(delivery.Receiver)) return;
                    delivery.Receiver.OnReceive(delivery.Context, copy);
                });
            }
        }

        private bool IsRegistered(BroadcastReceiver receiver)
        {
            lock (_registered) return _registered.Any(r => r.Receiver == receiver);
        }

        private static BroadcastReceiver Instantiate(Type type) =>
            type != null && typeof(BroadcastReceiver).IsAssignableFrom(type) && !type.IsAbstract && !AndroidRuntime.Packages.IsDisabled(Java.Lang.Class.FromType(type).Name)
                ? (BroadcastReceiver)Activator.CreateInstance(type, nonPublic: true)
                : null;

        private (Type Type, string[] Actions)[] Declared()
        {
            return _declared ??= AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == "Mono.Android"))
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (t, t.GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions ?? Array.Empty<string>()).ToArray()))
                .Where(d => d.Item2.Length > 0)
                .ToArray();
        }
    }
}
