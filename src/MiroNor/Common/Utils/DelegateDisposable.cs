/*
 * Wraps a callback as an IDisposable, running it on Dispose only when _isDisposed.TrySet() returns
 * true; a null callback is rejected at construction.
 */
using System;

namespace MiroNor.Common.Utils
{
    public sealed class DelegateDisposable : IDisposable
    {
        private readonly Action _onDisposed;
        private readonly Flag _isDisposed = new Flag();

        public DelegateDisposable(Action onDisposed)
        {
            _onDisposed = onDisposed ?? throw new ArgumentNullException("onDisposed");
        }

        public void Dispose()
        {
            if (_isDisposed.TrySet())
            {
                _onDisposed();
            }
        }
    }
}
