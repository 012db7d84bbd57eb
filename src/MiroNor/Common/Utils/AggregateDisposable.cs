/*
 * Disposes a fixed set of disposables together, in the order given. The inputs are copied to an
 * array at construction, and if one Dispose throws, later items are not disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Utils
{
    public sealed class AggregateDisposable : IDisposable
    {
        private readonly IDisposable[] _disposables;

        public AggregateDisposable([NotNull] IEnumerable<IDisposable> innerDisposables)
        {
            _disposables = innerDisposables.ToArray();
        }

        public AggregateDisposable([NotNull] params IDisposable[] innerDisposables)
        {
            _disposables = innerDisposables.ToArray();
        }

        public void Dispose()
        {
            foreach (var d in _disposables)
            {
                d.Dispose();
            }
        }
    }
}
