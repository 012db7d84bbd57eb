/*
 * Presents a sequence computed by a derived class's GetEnumerable() as an observable, indexable
 * collection. The results are copied into a list only on first access, and that copy is kept in
 * step with a source collection's change events. OnSourceChanged patches the cached list when one
 * exists and then forwards the same event args to CollectionChanged subscribers. It also raises a
 * Count PropertyChanged whenever the number of items can have changed. On a reset, the cache is
 * discarded, and the next read re-runs GetEnumerable().
 */
namespace MiroNor.Linq
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using MiroNor.Collections;

    public abstract class EnumerableWrapperBase<T> :
        IObservableEnumerable<T>
    {
        /// <summary>
        /// Handle for the weak subscription to the source; it stays null when the constructor gets
        /// no source, so nothing then patches or discards the cache.
        /// </summary>
        private readonly IDisposable _collectionChangedRegistration;
        /// <summary>
        /// Lazily built copy of GetEnumerable(). Null means it has not been built yet or was
        /// dropped by a reset.
        /// </summary>
        private List<T> _list;

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected abstract IEnumerable<T> GetEnumerable();

        protected EnumerableWrapperBase(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                // Because the subscription is weak, the source does not keep this wrapper alive.
                // Dispose releases the registration explicitly.
                _collectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(source, OnSourceChanged);
            }
        }

        private void RaiseCountChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, ObservableEnumerable.CountPropertyEventArgs);
            }
        }

        /// <summary>
        /// Mirrors each source change onto the cached list at the same indices, so cached positions
        /// must match the source's positions one to one.
        /// </summary>
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // When nothing is cached there is nothing to patch, because the next read
                    // builds a fresh list; subscribers are still notified either way.
                    if (_list != null)
                    {
                        _list.InsertRange(e.NewStartingIndex, Cast(e.NewItems));
                    }

                    NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
                    RaiseCountChanged();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (_list != null)
                    {
                        _list.RemoveRange(e.OldStartingIndex, GetCount(e.OldItems));
                    }

                    NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
                    RaiseCountChanged();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    var newCount = GetCount(e.NewItems);
                    var oldCount = GetCount(e.OldItems);
                    if (_list != null)
                    {
                        // Equal-size replace overwrites the slots in place. For example, replacing
                        // 2 items at index 4 writes slots 4 and 5.
                        if (newCount == oldCount)
                        {
                            var i = e.NewStartingIndex;
                            foreach (var newItem in e.NewItems)
                            {
                                _list[i] = (T)newItem;
                                i++;
                            }
                        }
                        else
                        {
                            // Different sizes: remove the old run, then insert the new run at the
                            // same start.
                            _list.RemoveRange(e.NewStartingIndex, oldCount);
                            _list.InsertRange(e.NewStartingIndex, Cast(e.NewItems));
                        }
                    }

                    NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
                    // Count only changes when the sizes differ; for example, replacing 2 items
                    // with 3 adds one.
                    if (newCount != oldCount)
                    {
                        RaiseCountChanged();
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    if (_list != null)
                    {
                        // A move keeps the item count, so NewItems gives the run length to lift
                        // out at the old index and reinsert at the new one; no Count notification
                        // follows.
                        _list.RemoveRange(e.OldStartingIndex, GetCount(e.NewItems));
                        _list.InsertRange(e.NewStartingIndex, Cast(e.NewItems));
                    }

                    NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
                    break;
                default:
                    // Reset (or any other action) makes patching impossible, so the cache is
                    // dropped and rebuilt lazily.
                    _list = null;
                    NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
                    RaiseCountChanged();
                    break;
            }
        }

        private static int GetCount(ICollection list)
        {
            return list == null ? 0 : list.Count;
        }

        /// <summary>
        /// Returns the event's items as ICollection&lt;T&gt; for InsertRange. A null list gives an
        /// empty array, a list that is already typed is reused as is, and otherwise the items are
        /// cast one by one into a new List&lt;T&gt;.
        /// </summary>
        private static ICollection<T> Cast(ICollection list)
        {
            if (list == null)
            {
                return new T[0];
            }

            var collection = list as ICollection<T>;
            if (collection != null)
            {
                return collection;
            }

            collection = new List<T>(list.Count);
            foreach (T item in list)
            {
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// Every read path and derived classes go through here, so the first access enumerates
        /// GetEnumerable() once and later reads hit the cache.
        /// </summary>
        protected List<T> GetOrCreateList()
        {
            return _list ?? (_list = new List<T>(GetEnumerable()));
        }

        public virtual T this[int index]
        {
            get
            {
                return GetOrCreateList()[index];
            }
        }

        public virtual int Count
        {
            get
            {
                return GetOrCreateList().Count;
            }
        }

        public virtual IEnumerator<T> GetEnumerator()
        {
            return GetOrCreateList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Only ends the source subscription; the cached list is left as it is.
        /// </summary>
        public void Dispose()
        {
            if (_collectionChangedRegistration != null)
            {
                _collectionChangedRegistration.Dispose();
            }
        }
    }
}
