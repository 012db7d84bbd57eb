using MiroNor.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
    /// <summary>
    /// Presents an <see cref="ICollection{T}"/> as an <see cref="IObservableEnumerable{T}"/>;
    /// its CollectionChanged events (if it raises any) are passed on.
    /// </summary>
    public sealed class CollectionWrapper<T> : EnumerableWrapperBase<T>
    {
        private readonly ICollection<T> _source;

        /// <summary>
        /// The base constructor gets the source cast to INotifyCollectionChanged and runs before
        /// this null check. A collection that raises no change events gives null there.
        /// </summary>
        public CollectionWrapper(ICollection<T> source)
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
