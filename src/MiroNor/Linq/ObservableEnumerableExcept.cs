/*
 * Maintains, as an observable list, the items of a source sequence whose value, under an optional
 * equality comparer, does not occur in a second observable sequence. Source order is kept.
 * ValueNodes groups each distinct value with its positions in the source and its occurrence count
 * in the second sequence. Skip lists map each source and second position back to that group.
 * SourceToResultIndex records for each source position whether the item is currently visible, and
 * where it sits in the result. The base class drives source changes through
 * OnSourceAdd/OnSourceRemove and Initialize/Clear. Changes to the second sequence are handled here
 * by hiding or republishing every source item of the affected value.
 */
namespace MiroNor.Linq
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using MiroNor.Collections;
    using MiroNor.Test;

    internal sealed class ObservableEnumerableExcept<T> : ObservableEnumerableBase<T, T>
    {
        private readonly IObservableEnumerable<T> _second;

        private readonly IEqualityComparer<T> _comparer;

        /// <summary>
        /// One entry per distinct value seen in either sequence. Keys are wrapped so the comparer
        /// passed to the constructor decides equality.
        /// </summary>
        private readonly Dictionary<WrapperStruct<T>, ValueNodes> _valueToNodes;
        /// <summary>
        /// One node per source item in source order, pointing to that item's value group. A node's
        /// live position follows later inserts and removals.
        /// </summary>
        private readonly SkipList<ValueNodes> _sourceIndexToNodes = new SkipList<ValueNodes>();
        /// <summary>
        /// One node per item of the second sequence in its order, used to find which value group a
        /// removal or move at a given index affects.
        /// </summary>
        private readonly SkipList<ValueNodes> _secondIndexToNodes = new SkipList<ValueNodes>();
        /// <summary>
        /// Per source position, a flag of 1 when the item is visible in the result and 0 when it is
        /// hidden. The indexer yields that flag as Count, together with an Index used as the item's
        /// result position.
        /// </summary>
        private readonly SourceToResultIndex _sourceToResultIndex = new SourceToResultIndex();

        private readonly IDisposable _secondChangedRegistration;

        public ObservableEnumerableExcept(IObservableEnumerable<T> source, IObservableEnumerable<T> second, IEqualityComparer<T> comparer = null)
            : base(source)
        {
            _second = second;
            _comparer = comparer;
            _valueToNodes = new Dictionary<WrapperStruct<T>, ValueNodes>(new WrapperStructEqualityComparer<T>(comparer));
            _secondChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(_second, OnSecondChanged);
        }

        /// <summary>
        /// Diagnostic consistency checks over the index structures and the resulting sequence.
        /// </summary>
        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);
            invariant.Invoke(
                "Count == _valueToNodes.Count",
                Count == _valueToNodes.Count);

            invariant.Invoke(
                "Values equals Source.Except(_second, _comparer)",
                Source.Except(_second, _comparer).SequenceEqual(this));

            invariant.Invoke(
                "_sourceIndexToNodes should not contain an empty list",
                _sourceIndexToNodes.All(valueNodes => valueNodes.SourceNodes.Count > 0));

            invariant.Invoke(
                "_valueToNodes should contain as many second occurences as _second.Count",
                _valueToNodes.Values.Select(nodes => nodes.SecondOccurences).Sum() == _second.Count);
        }

        /// <summary>
        /// Registers the new source item with its value group, keeping the group's SourceNodes
        /// ordered by source position. It then records the item as visible or hidden.
        /// </summary>
        protected override void OnSourceAdd(int sourceIndex, T newValue)
        {
            ValueNodes valueNodes;
            int resultIndex;
            if (_valueToNodes.TryGetValue(newValue, out valueNodes))
            {
                // The skip list insert happens first, so later source nodes already report shifted
                // indices. The comparator then places the new node among them by position.
                var sourceNode = new SourceNode(newValue, _sourceIndexToNodes.Insert(sourceIndex, valueNodes));
                int _;
                valueNodes.SourceNodes.Insert(
                    sourceNode,
                    current => current.GetIndex() - sourceIndex,
                    out _);
                // The value occurs in the second sequence, so the item is recorded as hidden and
                // nothing is published.
                if (valueNodes.SecondOccurences != 0)
                {
                    _sourceToResultIndex.Insert(sourceIndex, 0);
                    return;
                }
            }
            else
            {
                valueNodes = new ValueNodes(newValue);
                _valueToNodes.Add(newValue, valueNodes);

                var sourceNode = new SourceNode(newValue, _sourceIndexToNodes.Insert(sourceIndex, valueNodes));
                valueNodes.SourceNodes.Add(sourceNode);
            }

            _sourceToResultIndex.Insert(sourceIndex, 1);
            // An item appended at the end of the source goes to the end of the result. For any
            // other position, the index map gives the slot.
            resultIndex = sourceIndex == Source.Count - 1
                ? Count
                : _sourceToResultIndex[sourceIndex].Index;
            Insert(resultIndex, newValue);
        }

        /// <summary>
        /// Removes the source item at sourceIndex from its value group and the index map, and
        /// removes it from the result only if it was visible.
        /// </summary>
        protected override void OnSourceRemove(int sourceIndex)
        {
            var sourceIndexNode = _sourceIndexToNodes.RemoveAt(sourceIndex);
            var valueNodes = sourceIndexNode.Value;
            if (valueNodes.SourceNodes.Count == 1)
            {
                // The group's last source item is gone. The group is dropped entirely unless the
                // second sequence still holds the value, in which case it keeps its occurrence
                // count with an empty SourceNodes.
                if (valueNodes.SecondOccurences == 0)
                {
                    _valueToNodes.Remove(valueNodes.Key);
                }
                else
                {
                    valueNodes.SourceNodes.RemoveAt(0);
                }
            }
            else
            {
                SourceNode _;
                int __;
                // The removed node is matched by reference to its skip-list node, and the other
                // nodes are compared by position to guide the search.
                valueNodes.SourceNodes.Remove(
                    node => ReferenceEquals(node.SourceIndexNode, sourceIndexNode) ? 0 : node.GetIndex() - sourceIndex,
                    out _,
                    out __);
            }

            // The flag is read before removal, because afterwards the position belongs to the next
            // item.
            var resultInfo = _sourceToResultIndex[sourceIndex];
            _sourceToResultIndex.Remove(sourceIndex);
            if (resultInfo.Count == 1)
            {
                RemoveAt(resultInfo.Index);
            }
        }

        /// <summary>
        /// Changes to the second sequence are ignored until the base has initialized, because
        /// Initialize reads the second sequence in full.
        /// </summary>
        private void OnSecondChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnSecondAdd(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnSecondRemove(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replace is handled as a removal of the old run followed by an add of the
                    // new run at the same start.
                    OnSecondRemove(e.NewStartingIndex, e.OldItems.Count);
                    OnSecondAdd(e.NewStartingIndex, e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move only reorders the second sequence; occurrence counts stay the same,
                    // so the result is untouched and only _secondIndexToNodes is rearranged.
                    var movedValues = new List<ValueNodes>(e.NewItems.Count);
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        movedValues.Add((ValueNodes)_secondIndexToNodes.RemoveAt(e.OldStartingIndex));
                    }

                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        _secondIndexToNodes.Insert(e.NewStartingIndex + i, movedValues[i]);
                    }

                    break;
                default:
                    OnSecondReset();
                    break;
            }
        }

        /// <summary>
        /// Each added item bumps its value's occurrence count. The first occurrence of a value
        /// (count going from 0 to 1) hides all its source items; further duplicates change nothing
        /// visible.
        /// </summary>
        private void OnSecondAdd(int index, IList items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var item = (T)items[i];
                ValueNodes valueNodes;
                if (!_valueToNodes.TryGetValue(item, out valueNodes))
                {
                    valueNodes = new ValueNodes(item);
                    _valueToNodes.Add(item, valueNodes);
                }

                _secondIndexToNodes.Insert(index + i, valueNodes);
                valueNodes.SecondOccurences++;
                if (valueNodes.SecondOccurences == 1)
                {
                    HideValues(valueNodes);
                }
            }
        }

        /// <summary>
        /// Walks the group's source items in source order, marks each one hidden, and removes it
        /// from the result at the index that the map reports for it.
        /// </summary>
        private void HideValues(ValueNodes valueNodes)
        {
            foreach (var sourceNode in valueNodes.SourceNodes)
            {
                var sourceIndex = sourceNode.GetIndex();
                _sourceToResultIndex.Set(sourceIndex, 0);
                SourceToResultIndex.ResultInfo resultIndex = _sourceToResultIndex[sourceIndex];
                RemoveAt(resultIndex.Index);
            }
        }

        /// <summary>
        /// Removes count entries from the second sequence at index, which shift down each time.
        /// When a value's count reaches 0, the value is either forgotten, if no source item has it,
        /// or republished.
        /// </summary>
        private void OnSecondRemove(int index, int count)
        {
            for (var i = 0; i < count; i++)
            {
                var valueNodes = (ValueNodes)_secondIndexToNodes.RemoveAt(index);
                valueNodes.SecondOccurences--;
                if (valueNodes.SecondOccurences == 0)
                {
                    if (valueNodes.SourceNodes.Count == 0)
                    {
                        _valueToNodes.Remove(valueNodes.Key);
                    }
                    else
                    {
                        PublishValues(valueNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Marks each source item of the value visible in source order and inserts it at the result
        /// index the map gives. Walking in order means earlier insertions are already counted when
        /// later positions are computed.
        /// </summary>
        private void PublishValues(ValueNodes valueNodes)
        {
            foreach (var sourceNode in valueNodes.SourceNodes)
            {
                var key = sourceNode.GetIndex();
                _sourceToResultIndex.Set(key, 1);
                var resultIndex = _sourceToResultIndex[key];
                Insert(resultIndex.Index, sourceNode.Value);
            }
        }

        /// <summary>
        /// Rebuilds the second-sequence counts from scratch, then flips visibility only for source
        /// items whose state no longer matches their value's new count.
        /// </summary>
        private void OnSecondReset()
        {
            _secondIndexToNodes.Clear();
            foreach (var valueNodes in _valueToNodes.Values)
            {
                valueNodes.SecondOccurences = 0;
            }

            InitializeSecond();

            // Values that appear in neither sequence are collected and removed after the loop,
            // because the dictionary cannot be modified while it is enumerated.
            var deadKeys = new List<T>();
            foreach (var pair in _valueToNodes)
            {
                var valueNodes = pair.Value;
                var sourceNodes = valueNodes.SourceNodes;
                if (sourceNodes.Count == 0)
                {
                    if (valueNodes.SecondOccurences == 0)
                    {
                        deadKeys.Add((T)pair.Key);
                    }
                }
                else
                {
                    // True when the value's items should now be visible. For example, a value
                    // whose count drops to 0 flips its hidden items to visible, and one that gains
                    // an occurrence flips its visible items to hidden.
                    var expectedCount = valueNodes.SecondOccurences == 0;
                    foreach (var sourceNode in sourceNodes)
                    {
                        var sourceIndex = sourceNode.GetIndex();
                        var resultIndex = _sourceToResultIndex[sourceIndex];
                        if ((resultIndex.Count == 1) == expectedCount)
                        {
                            break;
                        }

                        if (expectedCount)
                        {
                            _sourceToResultIndex.Set(sourceIndex, 1);
                            Insert(resultIndex.Index, sourceNode.Value);
                        }
                        else
                        {
                            _sourceToResultIndex.Set(sourceIndex, 0);
                            RemoveAt(resultIndex.Index);
                        }
                    }
                }
            }

            foreach (var deadKey in deadKeys)
            {
                _valueToNodes.Remove(deadKey);
            }
        }

        /// <summary>
        /// Empties all four index structures.
        /// </summary>
        protected override void Clear()
        {
            _valueToNodes.Clear();
            _sourceIndexToNodes.Clear();
            _secondIndexToNodes.Clear();
            _sourceToResultIndex.Clear();
        }

        /// <summary>
        /// The second sequence is loaded first, so every value's occurrence count is known while
        /// the source is scanned. For example, a source of [a, b, a] with a second sequence of [b]
        /// gives flags 1, 0, 1 and a result of [a, a].
        /// </summary>
        protected override void Initialize()
        {
            InitializeSecond();
            foreach (var item in Source)
            {
                ValueNodes valueNodes;
                if (!_valueToNodes.TryGetValue(item, out valueNodes))
                {
                    valueNodes = new ValueNodes(item);
                    _valueToNodes.Add(item, valueNodes);
                }

                valueNodes.SourceNodes.Add(new SourceNode(item, _sourceIndexToNodes.Add(valueNodes)));
                if (valueNodes.SecondOccurences == 0)
                {
                    _sourceToResultIndex.Add(1);
                    Add(item);
                }
                else
                {
                    _sourceToResultIndex.Add(0);
                }
            }
        }

        /// <summary>
        /// Appends every item of the second sequence to the position map and counts its value's
        /// occurrences, creating value groups as needed.
        /// </summary>
        private void InitializeSecond()
        {
            foreach (T item in _second)
            {
                ValueNodes valueNodes;
                if (!_valueToNodes.TryGetValue(item, out valueNodes))
                {
                    valueNodes = new ValueNodes(item);
                    _valueToNodes.Add(item, valueNodes);
                }

                _secondIndexToNodes.Add(valueNodes);
                valueNodes.SecondOccurences++;
            }
        }

        /// <summary>
        /// Ends the second-sequence subscription before the base tears down its own state.
        /// </summary>
        public override void Dispose()
        {
            _secondChangedRegistration.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Shared record for one distinct value: its source items in source order, and how many
        /// times it occurs in the second sequence. The value is visible only while SecondOccurences
        /// is 0.
        /// </summary>
        private sealed class ValueNodes
        {
            public readonly T Key;
            public readonly SkipList<SourceNode> SourceNodes = new SkipList<SourceNode>();
            public int SecondOccurences;

            public ValueNodes(T key)
            {
                Key = key;
            }
        }

        /// <summary>
        /// A source item's value paired with its node in _sourceIndexToNodes, so its current source
        /// position can be read at any time despite earlier inserts and removals.
        /// </summary>
        private sealed class SourceNode
        {
            public readonly T Value;
            public readonly SkipListNode<ValueNodes> SourceIndexNode;

            public SourceNode(T value, SkipListNode<ValueNodes> sourceIndexNode)
            {
                Value = value;
                SourceIndexNode = sourceIndexNode;
            }

            public int GetIndex()
            {
                return SourceIndexNode.GetIndex();
            }
        }
    }
}
