/*
 * Runs each mailing's SendGuarded on the thread pool, chaining mailings with the same client id so
 * they run one after another while different clients run in parallel. A dictionary keeps the last
 * task of each client's chain, and finished chains are dropped after every dispatch. Dispose
 * cancels the shared token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Event
{
    public sealed class ThreadPoolDispatcher : IEventDispatcher, IDisposable
    {
        public void Dispatch(Mailing mailing)
        {
            Task previousTask;
            if(_tasksPerClientId.TryGetValue(mailing.Event.ClientId, out previousTask))
            {
                // ContinueWith runs after the previous task whatever its outcome, and Unwrap makes
                // the stored task finish only when the inner send does.
                _tasksPerClientId[mailing.Event.ClientId] = previousTask.ContinueWith(tr => SendGuarded(mailing)).Unwrap();
            }
            else
            {
                _tasksPerClientId.Add(mailing.Event.ClientId, SendGuarded(mailing));
            }

            // ToList collects the keys first, since removing from a Dictionary while enumerating
            // it throws.
            _tasksPerClientId
                .Where(b => b.Value.IsCompleted)
                .Select(b => b.Key)
                .ToList()
                .ForEach(id => _tasksPerClientId.Remove(id));
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }

        private Task SendGuarded(Mailing mailing)
        {
            return Task.Run(() => mailing.SendGuarded(), _cancellation.Token);
        }

        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Dictionary<Guid, Task> _tasksPerClientId = new Dictionary<Guid,Task>();
    }
}
