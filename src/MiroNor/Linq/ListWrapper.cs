/*
 * Every member forwards straight to the wrapped IList, so the wrapper keeps no copy and no state
 * of its own. The base class receives the list cast to INotifyCollectionChanged, which is null
 * when the list raises no change events, so only lists that raise them pass changes on.
 */
using MiroNor.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
    /// <summary>
    /// Presents an <see cref="IList{T}"/> as an <see cref="IObservableList{T}"/>; reads and writes go to the list,
    /// and its CollectionChanged events (if it raises any) are passed on.
    /// </summary>
    public sealed class ListWrapper<T> : EnumerableWrapperBase<T>, IObservableList<T>
    {
        private readonly IList<T> _source;

        public ListWrapper(IList<T> source)
            : base(source as INotifyCollectionChanged)
        {
            // The base constructor has already run when this check fails; a null source still ends
            // in ArgumentNullException.
            if (source == null)
                throw new ArgumentNullException("source");
            _source = source;
        }

        protected override IEnumerable<T> GetEnumerable()
        {
            return _source;
        }

        /// <summary>
        /// The public indexer only reads; writing by index needs an IList&lt;T&gt; reference, which
        /// reaches the explicit indexer below.
        /// </summary>
        public override T this[int index]
        {
            get { return _source[index]; }
        }

        T IList<T>.this[int index]
        {
            get { return _source[index]; }
            set { _source[index] = value; }
        }

        public override int Count
        {
            get { return _source.Count; }
        }

        /// <summary>
        /// Reports the source's flag; the write methods below don't check it and leave any refusal
        /// to the source.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _source.IsReadOnly; }
        }

        /// <summary>
        /// Returns the source's own enumerator, so changing the list while enumerating follows the
        /// source's rules.
        /// </summary>
        public override IEnumerator<T> GetEnumerator()
        {
            return _source.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _source.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _source.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _source.RemoveAt(index);
        }

        public void Add(T item)
        {
            _source.Add(item);
        }

        public void Clear()
        {
            _source.Clear();
        }

        public bool Contains(T item)
        {
            return _source.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _source.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return _source.Remove(item);
        }
    }
}
