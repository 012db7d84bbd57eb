/*
 * Keeps the source sorted by a key, with ties kept in source order, and updates that order item by
 * item as the source changes. _keys holds each item's key by source index. _valueToSourceIndex
 * holds, for each sorted position, the source index of the item there. Together they let a new
 * item's place be found by binary search on key, then on source index. Initialization sorts the
 * index map with a quicksort using the same tie rule. CreateOrderedEnumerable builds a fresh
 * ordering over the same source with a combined key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
    internal sealed class OrderedObservableEnumerable<T, TKey> : ObservableEnumerableBase<T, T>, IOrderedObservableEnumerable<T>
    {
        private readonly Func<T, TKey> _keySelector;
        private readonly IComparer<TKey> _comparer;
        /// <summary>
        /// Maps each sorted position to a source index, and is shifted whenever source indexes
        /// move.
        /// </summary>
        private readonly List<int> _valueToSourceIndex = new List<int>();
        /// <summary>
        /// Keys stored by source position, computed once per item when it enters or is replaced.
        /// </summary>
        private readonly List<TKey> _keys = new List<TKey>();

        public OrderedObservableEnumerable(IObservableEnumerable<T> source,
                                           Func<T, TKey> keySelector,
                                           IComparer<TKey> comparer)
            : base(source)
        {
            _keySelector = keySelector;
            _comparer = comparer;
        }

        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);

            invariant.Invoke("Source.Count == Count",
                             Source.Count == base.Count);
            invariant.Invoke("Values equals Source.Select(_selector)",
                             Source.OrderBy(_keySelector, _comparer).SequenceEqual(this));
        }

        public override int Count
        {
            get { return Source.Count; }
        }

        protected override void OnSourceAdd(int sourceIndex, T newValue)
        {
            var newKey = _keySelector(newValue);

            // The search runs before _keys and the map are updated. An existing item still at
            // sourceIndex with an equal key therefore compares as equal, and the new item lands
            // before it. That is where it belongs once the existing item shifts to sourceIndex +
            // 1.
            var resultIndex = FindNewValueIndex(sourceIndex, newKey);

            _keys.Insert(sourceIndex, newKey);
            // Every stored source index at or after the insert point moves up by one. This scan
            // takes time linear in the item count.
            for (int i = 0; i < _valueToSourceIndex.Count; i++)
            {
                if (_valueToSourceIndex[i] >= sourceIndex)
                    _valueToSourceIndex[i]++;
            }
            _valueToSourceIndex.Insert(resultIndex, sourceIndex);

            Insert(resultIndex, newValue);
        }

        private int FindNewValueIndex(int sourceIndex, TKey key)
        {
            // A binary search over sorted positions in [min, max), where a key tie is broken by
            // source index so the order is stable. min ends at the first position whose entry
            // sorts after the given pair.
            int min = 0;
            int max = _keys.Count;
            while (min != max)
            {
                int mid = (min + max) / 2;
                int midSourceIndex = _valueToSourceIndex[mid];
                TKey midKey = _keys[midSourceIndex];
                int comparison = _comparer.Compare(midKey, key);
                if (comparison == 0)
                    comparison = midSourceIndex - sourceIndex;

                if (comparison == 0)
                    return mid;

                if (comparison < 0)
                {
                    min = mid + 1;
                }
                else
                {
                    max = mid;
                }
            }
            return min;
        }

        protected override void OnSourceRemove(int sourceIndex)
        {
            // A linear scan finds the sorted position. The rest mirrors the add: later source
            // indexes move down by one.
            int resultIndex = FindExistingValueIndex(sourceIndex);
            _keys.RemoveAt(sourceIndex);
            _valueToSourceIndex.RemoveAt(resultIndex);
            for (int i = 0; i < _valueToSourceIndex.Count; i++)
            {
                if (_valueToSourceIndex[i] > sourceIndex)
                    _valueToSourceIndex[i]--;
            }
            RemoveAt(resultIndex);
        }

        protected override void OnSourceReplace(int sourceIndex, T newValue)
        {
            int oldValueIndex = FindExistingValueIndex(sourceIndex);
            var oldValue = this[oldValueIndex];
            var newKey = _keySelector(newValue);
            // The search runs while the old entry is still in the map under the same source index,
            // so an unchanged sort position returns exactly oldValueIndex.
            var newValueIndex = FindNewValueIndex(sourceIndex, newKey);
            // A target after the old position was counted with the old entry still present. Once
            // that entry is removed, the target is one lower.
            if (newValueIndex > oldValueIndex)
                newValueIndex--;

            // Stored after the search, which compares the old entry by its old key.
            _keys[sourceIndex] = newKey;

            if (oldValueIndex == newValueIndex)
            {
                Replace(newValue, oldValue, oldValueIndex);
                return;
            }

            Move(sourceIndex, oldValueIndex, oldValue, newValueIndex, newValue);
        }

        private void Replace(T newValue, T oldValue, int oldValueIndex)
        {
            // No replace is raised when the source slot holds the very same object.
            if (Object.ReferenceEquals(oldValue, newValue))
                return;

            Replace(oldValueIndex, newValue);
        }

        private void Move(int sourceIndex, int oldValueIndex, T oldValue, int newValueIndex, T newValue)
        {
            // The map entry moves first. The same object is moved in place, while a different one
            // is removed and inserted so observers see the new value.
            _valueToSourceIndex.RemoveAt(oldValueIndex);
            _valueToSourceIndex.Insert(newValueIndex, sourceIndex);

            if (Object.ReferenceEquals(oldValue, newValue))
            {
                Move(oldValueIndex, newValueIndex);
                return;
            }

            RemoveAt(oldValueIndex);
            Insert(newValueIndex, newValue);
        }

        private int FindExistingValueIndex(int sourceIndex)
        {
            // Throws if the source index has no entry in the map.
            for (int i = 0; i < _valueToSourceIndex.Count; i++)
            {
                if (_valueToSourceIndex[i] == sourceIndex)
                    return i;
            }
            throw new IndexOutOfRangeException("sourceIndex");
        }

        protected override void Clear()
        {
            _valueToSourceIndex.Clear();
            _keys.Clear();
        }

        protected override void Initialize()
        {
            // Starts from the identity map and all keys, sorts the map, then adds items in sorted
            // order. An empty source gives QuickSort(0, -1), which returns at once.
            _valueToSourceIndex.Capacity = Source.Count;
            _keys.Capacity = Source.Count;
            for (int i = 0; i < Source.Count; i++)
            {
                _valueToSourceIndex.Add(i);
                _keys.Add(_keySelector(Source[i]));
            }

            QuickSort(0, Source.Count - 1);

            foreach (int index in _valueToSourceIndex)
                Add(Source[index]);
        }

        /// <summary>
        /// Recursive quicksort over the map, using the middle element as the pivot.
        /// </summary>
        private void QuickSort(int left, int right)
        {
            if (right <= left)
                return;

            int pivot = left + (right - left)/2;
            int pivotNew = Partition(left, right, pivot);
            QuickSort(left, pivotNew - 1);
            QuickSort(pivotNew + 1, right);
        }

        /// <summary>
        /// Swaps the pivot to the right end and moves every entry that sorts before it, by key then
        /// source index, to the front. It then puts the pivot right after them and returns that
        /// final position.
        /// </summary>
        private int Partition(int left, int right, int pivot)
        {
            int pivotValue = _valueToSourceIndex[pivot];
            var pivotKey = _keys[pivotValue];
            _valueToSourceIndex[pivot] = _valueToSourceIndex[right];
            _valueToSourceIndex[right] = pivotValue;
            int index = left;
            for (int i = left; i < right; i++)
            {
                int value = _valueToSourceIndex[i];
                var key = _keys[value];
                int comparison = _comparer.Compare(key, pivotKey);
                if (comparison < 0 || (comparison == 0 && value < pivotValue))
                {
                    _valueToSourceIndex[i] = _valueToSourceIndex[index];
                    _valueToSourceIndex[index] = value;
                    index++;
                }
            }
            var newPivotValue = _valueToSourceIndex[index];
            _valueToSourceIndex[index] = _valueToSourceIndex[right];
            _valueToSourceIndex[right] = newPivotValue;

            return index;
        }

        /// <summary>
        /// Builds a new ordering over this one's source, not over this sorted list, using a key
        /// that pairs the primary key with the secondary one. A null comparer falls back to the
        /// default, and descending uses a reversed comparer.
        /// </summary>
        public IOrderedObservableEnumerable<T> CreateOrderedEnumerable<TSecondaryKey>(Func<T, TSecondaryKey> secondaryKeySelector,
                                                                                      IComparer<TSecondaryKey> comparer, bool descending)
        {
            if (comparer == null)
                comparer = Comparer<TSecondaryKey>.Default;
            if (descending)
                comparer = comparer.Reverse();

            // The lambda captures this local, so the combined selector holds no reference to this
            // instance.
            var keySelector = _keySelector;

            Func<T, CompositeKey<TKey, TSecondaryKey>> keySelectorComposite =
              value => new CompositeKey<TKey, TSecondaryKey>(keySelector(value), secondaryKeySelector(value));
            var comparerComposite =
              new CompositeKey<TKey, TSecondaryKey>.Comparer(_comparer, comparer);

            return new OrderedObservableEnumerable<T, CompositeKey<TKey, TSecondaryKey>>(
              Source, keySelectorComposite, comparerComposite);
        }

        /// <summary>
        /// Lets LINQ's ThenBy operators on IOrderedEnumerable reach the observable version.
        /// </summary>
        System.Linq.IOrderedEnumerable<T> System.Linq.IOrderedEnumerable<T>.CreateOrderedEnumerable<TSecondaryKey>(Func<T, TSecondaryKey> keySelector,
                                                                                                                   IComparer<TSecondaryKey> comparer, bool descending)
        {
            return CreateOrderedEnumerable<TSecondaryKey>(keySelector, comparer, descending);
        }

        /// <summary>
        /// A pair of keys compared in order by its nested Comparer, where the secondary key decides
        /// only when the primary keys tie.
        /// </summary>
        private struct CompositeKey<TPrimary, TSecondary>
        {
            private readonly TPrimary _primary;
            private readonly TSecondary _secondary;

            internal CompositeKey(TPrimary primary, TSecondary secondary)
            {
                _primary = primary;
                _secondary = secondary;
            }

            internal sealed class Comparer : IComparer<CompositeKey<TPrimary, TSecondary>>
            {
                private readonly IComparer<TPrimary> _primaryComparer;
                private readonly IComparer<TSecondary> _secondaryComparer;

                internal Comparer(IComparer<TPrimary> primaryComparer, IComparer<TSecondary> secondaryComparer)
                {
                    _primaryComparer = primaryComparer;
                    _secondaryComparer = secondaryComparer;
                }

                public int Compare(CompositeKey<TPrimary, TSecondary> x,
                                   CompositeKey<TPrimary, TSecondary> y)
                {
                    int comparison = _primaryComparer.Compare(x._primary, y._primary);
                    return comparison != 0
                             ? comparison
                             : _secondaryComparer.Compare(x._secondary, y._secondary);
                }
            }
        }
    }
}
