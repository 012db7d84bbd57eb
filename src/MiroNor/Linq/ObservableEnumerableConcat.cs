/*
 * Presents two observable sequences as one, the first followed by the second, without copying
 * items. Count and the indexer split on the first sequence's current count, and enumeration chains
 * both sequences. Change events from each source are raised again as events of the combined view.
 * Events from the first keep their indices, events from the second are shifted by the first's
 * count, and a Count property change follows whenever the number of items may have changed.
 * Dispose ends both weak subscriptions.
 */
using MiroNor.Collections;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MiroNor.Linq
{
    public sealed class ObservableEnumerableConcat<TSource> : IObservableEnumerable<TSource>, IDisposable
    {
        private readonly IObservableEnumerable<TSource> _first;
        private readonly IObservableEnumerable<TSource> _second;
        private readonly IDisposable _firstChangedRegistration;
        private readonly IDisposable _secondChangedRegistration;

        public ObservableEnumerableConcat(IObservableEnumerable<TSource> first, IObservableEnumerable<TSource> second)
        {
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");

            _first = first;
            _second = second;
            _firstChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(first, OnFirstChanged);
            _secondChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(second, OnSecondChanged);
        }

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaiseCountChanged()
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, ObservableEnumerable.CountPropertyEventArgs);
        }

        /// <summary>
        /// Indices below the first's count read from the first sequence and the rest from the
        /// second. For a first sequence of 3 items, index 4 reads second[1].
        /// </summary>
        public TSource this[int index]
        {
            get
            {
                int firstCount = _first.Count;
                if (index < firstCount)
                    return _first[index];
                return _second[index - firstCount];
            }
        }

        public int Count
        {
            get { return _first.Count + _second.Count; }
        }

        /// <summary>
        /// Positions in the first sequence equal positions in the combined view, so the args are
        /// raised again unchanged. Count is announced for every action except a Replace that swaps
        /// equal numbers of items.
        /// </summary>
        private void OnFirstChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
            if (e.Action != NotifyCollectionChangedAction.Replace ||
                   GetCount(e.NewItems) != GetCount(e.OldItems))
                RaiseCountChanged();
        }

        /// <summary>
        /// Each event is rebuilt with indices offset by the first's count as read now. With 3 items
        /// in the first sequence, an add at 0 in the second is raised at 3. Moves and equal-size
        /// replaces return before the Count notice because the total stays the same.
        /// </summary>
        private void OnSecondChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int firstCount = _first.Count;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    NotifyCollectionChangedEventHandler.RaiseAdd(CollectionChanged, this, e.NewItems, e.NewStartingIndex + firstCount);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    NotifyCollectionChangedEventHandler.RaiseRemove(CollectionChanged, this, e.OldItems, e.OldStartingIndex + firstCount);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    NotifyCollectionChangedEventHandler.RaiseReplace(CollectionChanged, this, e.NewItems, e.OldItems, e.NewStartingIndex + firstCount);
                    if (GetCount(e.NewItems) == GetCount(e.OldItems))
                        return;
                    break;
                case NotifyCollectionChangedAction.Move:
                    NotifyCollectionChangedEventHandler.RaiseMove(CollectionChanged, this, e.NewItems, e.NewStartingIndex + firstCount, e.OldStartingIndex + firstCount);
                    return;
                default: // Reset
                    NotifyCollectionChangedEventHandler.RaiseReset(CollectionChanged, this);
                    RaiseCountChanged();
                    return;
            }
            RaiseCountChanged();
        }

        /// <summary>
        /// Treats a missing item list as empty, so events that carry only new items or only old
        /// items still compare correctly.
        /// </summary>
        private static int GetCount(System.Collections.ICollection list)
        {
            return list == null ? 0 : list.Count;
        }

        public IEnumerator<TSource> GetEnumerator()
        {
            return Enumerable.Concat(_first, _second).GetEnumerator();
        }

        [System.Diagnostics.DebuggerStepThrough]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            if (_firstChangedRegistration != null)
                _firstChangedRegistration.Dispose();
            if (_secondChangedRegistration != null)
                _secondChangedRegistration.Dispose();
        }
    }
}
