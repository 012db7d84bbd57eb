/*
 * Adapts any enumerable to the wrapper base. The base receives the source as a change notifier
 * when the source implements INotifyCollectionChanged, and null otherwise; GetEnumerable returns
 * the stored source.
 */
using MiroNor.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
    public sealed class EnumerableWrapper<T> : EnumerableWrapperBase<T>
    {
        private readonly IEnumerable<T> _source;

        public EnumerableWrapper(IEnumerable<T> source)
            : base(source as INotifyCollectionChanged)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            _source = source;
        }

        protected override IEnumerable<T> GetEnumerable()
        {
            return _source;
        }
    }
}
