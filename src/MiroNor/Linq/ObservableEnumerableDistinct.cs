/*
 * Maintains the distinct values of a source in order of first occurrence, and updates that output
 * item by item as the source changes. A dictionary maps each value to a ValueNodes record.
 * _sourceIndexToNodes holds one entry per source position pointing at that position's record, and
 * _valueIndexToNodes holds one entry per output position. Each record keeps its occurrences in
 * source order, and the first occurrence decides both where the value sits in the output and which
 * instance is shown. Each add or remove first adjusts these structures, then applies the matching
 * Insert, RemoveAt or Replace to the output.
 */
using MiroNor.Collections;
using MiroNor.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Linq
{
    internal sealed class ObservableEnumerableDistinct<T> : ObservableEnumerableBase<T, T>
    {
        private sealed class ValueNodes
        {
            public SkipListNode<ValueNodes> ValueIndexNode;
            public readonly SkipList<SourceNode> SourceNodes = new SkipList<SourceNode>();
        }

        /// <summary>
        /// One occurrence of a value. It holds its entry in _sourceIndexToNodes, so its source
        /// position is read through GetIndex rather than stored.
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

        private readonly IEqualityComparer<T> _comparer;

        /// <summary>Maps each value to a list of all of its index in the source.</summary>
        private readonly Dictionary<WrapperStruct<T>, ValueNodes> _valueToNodes;

        private readonly SkipList<ValueNodes> _sourceIndexToNodes = new SkipList<ValueNodes>();

        private readonly SkipList<ValueNodes> _valueIndexToNodes = new SkipList<ValueNodes>();

        public ObservableEnumerableDistinct(IObservableEnumerable<T> source, IEqualityComparer<T> comparer = null)
            : base(source)
        {
            _comparer = comparer;
            _valueToNodes = new Dictionary<WrapperStruct<T>, ValueNodes>(new WrapperStructEqualityComparer<T>(comparer));
        }

        /// <summary>
        /// Checks that the output count equals the number of dictionary keys, that the output
        /// equals LINQ Distinct with the same comparer, and that no source entry points at a record
        /// without occurrences.
        /// </summary>
        internal override void CheckInvariants(Test.Invariant invariant)
        {
            base.CheckInvariants(invariant);

            invariant.Invoke("Count == _valueToNodes.Count", Count == _valueToNodes.Count);
            invariant.Invoke("Values equals Source.Distinct(_comparer)", Source.Distinct(_comparer).SequenceEqual(this));
            invariant.Invoke("_sourceIndexToNodes should not contain an empty list", _sourceIndexToNodes.All(valueNodes => valueNodes.SourceNodes.Count != 0));
        }

        protected override void OnSourceAdd(int sourceIndex, T newValue)
        {
            ValueNodes valueNodes;
            if (_valueToNodes.TryGetValue((WrapperStruct<T>)newValue, out valueNodes))
                InsertDuplicateValue(sourceIndex, newValue, valueNodes);
            else
                InsertNewValue(sourceIndex, newValue);
        }

        /// <summary>
        /// An extra occurrence changes the output only when it becomes the value's first
        /// occurrence. When appended at the end it is the last occurrence, and a non-zero mapIndex
        /// means an earlier occurrence still leads; in both cases the output is left alone.
        /// </summary>
        private void InsertDuplicateValue(int sourceIndex, T newValue, ValueNodes valueNodes)
        {
            var newSourceNode = new SourceNode(newValue, _sourceIndexToNodes.Insert(sourceIndex, valueNodes));
            if (sourceIndex == Source.Count - 1)
            {
                valueNodes.SourceNodes.Add(newSourceNode);
                return;
            }

            int mapIndex;
            if (sourceIndex == 0)
            {
                mapIndex = 0;
                valueNodes.SourceNodes.Insert(0, newSourceNode);
            }
            else
            {
                valueNodes.SourceNodes.Insert(newSourceNode, current => current.GetIndex() - sourceIndex, out mapIndex);
            }

            if (mapIndex > 0)
                return;

            //We are now the new first
            int oldItemsIndex = valueNodes.ValueIndexNode.GetIndex();
            // The value is shown again with the new instance, because the comparer may treat
            // distinct objects as equal. At output 0 nothing can precede the value. Otherwise its
            // slot is searched again by first-occurrence positions, and the value is either
            // replaced in place or removed and reinserted. Example: source [a,b,c] gaining b at 0
            // moves b from output 1 to 0, giving [b,a,c].
            if (oldItemsIndex == 0)
            {
                Replace(0, newValue);
            }
            else
            {
                int nextSourceIndex;
                _valueIndexToNodes.BinarySearch(node => node.SourceNodes[0].Value.GetIndex() - sourceIndex, out nextSourceIndex);

                if (oldItemsIndex == nextSourceIndex)
                {
                    //Since it already is in the correct spot in _items, we can just replace
                    Replace(oldItemsIndex, newValue);
                }
                else
                {
                    _valueIndexToNodes.RemoveAt(oldItemsIndex);
                    RemoveAt(oldItemsIndex);

                    valueNodes.ValueIndexNode = _valueIndexToNodes.Insert(nextSourceIndex, valueNodes);
                    Insert(nextSourceIndex, newValue);
                }
            }
        }

        /// <summary>
        /// A value not seen before gets a new record with a single occurrence. Its output slot is 0
        /// at the source start, the end when the item was appended, and otherwise found by
        /// comparing each output entry's first occurrence with sourceIndex.
        /// </summary>
        private void InsertNewValue(int sourceIndex, T newValue)
        {
            var newValueNodes = new ValueNodes();
            _valueToNodes[(WrapperStruct<T>)newValue] = newValueNodes;

            var newSourceNode = new SourceNode(newValue, _sourceIndexToNodes.Insert(sourceIndex, newValueNodes));
            newValueNodes.SourceNodes.Add(newSourceNode);

            int newValueIndex;
            if (sourceIndex == 0)
            {
                newValueIndex = 0;
                newValueNodes.ValueIndexNode = _valueIndexToNodes.Insert(0, newValueNodes);
            }
            else if (sourceIndex == Source.Count - 1)
            {
                // There won't be duplicates elsewhere in the source, so we can aggressively insert at the end
                newValueIndex = Count;
                newValueNodes.ValueIndexNode = _valueIndexToNodes.Add(newValueNodes);
            }
            else
            {
                //Find the index of the next item in the _items if there are any
                newValueNodes.ValueIndexNode = _valueIndexToNodes.Insert(newValueNodes, current => current.SourceNodes[0].Value.GetIndex() - sourceIndex, out newValueIndex);
            }

            Insert(newValueIndex, newValue);
        }

        protected override void OnSourceRemove(int sourceIndex)
        {
            var sourceIndexNode = _sourceIndexToNodes.RemoveAt(sourceIndex);
            if (sourceIndexNode.Value.SourceNodes.Count == 1)
                RemoveUniqueValue(sourceIndexNode);
            else
                RemoveDuplicateValue(sourceIndex, sourceIndexNode);
        }

        /// <summary>
        /// The value is read from the output before RemoveAt, so the dictionary key is removed with
        /// an instance that the comparer matches.
        /// </summary>
        private void RemoveUniqueValue(SkipListNode<ValueNodes> sourceIndexNode)
        {
            int valueIndex = sourceIndexNode.Value.ValueIndexNode.GetIndex();
            _valueIndexToNodes.RemoveAt(valueIndex);

            T value = this[valueIndex];
            _valueToNodes.Remove((WrapperStruct<T>)value);
            RemoveAt(valueIndex);
        }

        /// <summary>
        /// The removed occurrence is matched by reference because its node is already out of
        /// _sourceIndexToNodes; the other occurrences compare by source position. A non-zero
        /// sourceNodeIndex means a later occurrence was removed, which leaves the output unchanged.
        /// </summary>
        private void RemoveDuplicateValue(int sourceIndex, SkipListNode<ValueNodes> sourceIndexNode)
        {
            var valueNodes = sourceIndexNode.Value;

            SourceNode nodeWithSourceIndex;
            int sourceNodeIndex;
            valueNodes.SourceNodes.Remove(
                node => node.SourceIndexNode == sourceIndexNode ? 0 : (node.GetIndex() - sourceIndex),
                out nodeWithSourceIndex,
                out sourceNodeIndex);
            if (sourceNodeIndex > 0)
                return;

            SourceNode newFirstNode = valueNodes.SourceNodes[0].Value; //the next one in the sourceindex is now the first in the list
            T valueAfterRemoved = newFirstNode.Value;
            //we need to update the _items with the valueAfterRemoved since the old first one is being removed
            int valueIndex = valueNodes.ValueIndexNode.GetIndex();

            // The last output entry cannot move later. A new first occurrence now at sourceIndex
            // sat directly after the removed item, so its order relative to the other values is
            // unchanged. In both cases only the shown instance changes.
            if (valueIndex == Count - 1)
            {
                Replace(valueIndex, valueAfterRemoved);
                return;
            }

            int nextSourceIndex = newFirstNode.GetIndex();
            if (nextSourceIndex == sourceIndex)
            {
                Replace(valueIndex, valueAfterRemoved);
                return;
            }

            // Otherwise the record is taken out of _valueIndexToNodes and reinserted where its new
            // first occurrence belongs. Example: source [b,a,b,c] losing index 0 becomes [a,b,c];
            // b now first occurs at 1, after a at 0, so the output [b,a,c] becomes [a,b,c].
            _valueIndexToNodes.RemoveAt(valueIndex);
            int newValueIndex;
            _valueIndexToNodes.BinarySearch(node => node.SourceNodes[0].Value.GetIndex() - nextSourceIndex, out newValueIndex);
            valueNodes.ValueIndexNode = _valueIndexToNodes.Insert(newValueIndex, valueNodes);

            if (valueIndex == newValueIndex)
            {
                Replace(valueIndex, valueAfterRemoved);     // new first is now used
                return;
            }

            RemoveAt(valueIndex);
            Insert(newValueIndex, valueAfterRemoved);
        }

        protected override void Clear()
        {
            _valueToNodes.Clear();
            _sourceIndexToNodes.Clear();
            _valueIndexToNodes.Clear();
        }

        /// <summary>
        /// Walks the source once. The first sighting of a value creates its record and appends the
        /// value to the output and to _valueIndexToNodes. Every item, first or not, appends a
        /// source entry and an occurrence, so each SourceNodes list ends up in source order.
        /// </summary>
        protected override void Initialize()
        {
            foreach (var value in Source)
            {
                ValueNodes valueNodes;
                if (!_valueToNodes.TryGetValue((WrapperStruct<T>)value, out valueNodes))
                {
                    valueNodes = new ValueNodes();
                    _valueToNodes[(WrapperStruct<T>)value] = valueNodes;

                    valueNodes.ValueIndexNode = _valueIndexToNodes.Add(valueNodes);
                    Add(value);
                }
                var newSourceIndexNode = _sourceIndexToNodes.Add(valueNodes);

                var newSourceNode = new SourceNode(value, newSourceIndexNode);
                valueNodes.SourceNodes.Add(newSourceNode);
            }
        }
    }
}
