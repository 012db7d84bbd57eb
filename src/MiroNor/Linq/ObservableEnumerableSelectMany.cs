/*
 * Flattens a source into one list by expanding each item through a selector into a sub-sequence.
 * It keeps that flat list current when either the outer source or any inner sub-sequence changes.
 * _sourceToResultIndex records, for each source position, how many results it gave and where they
 * start. _chunks holds one listener per source item in the same order. Outer changes update both
 * structures and then edit the flat list. Inner changes arrive at a Chunk, which finds its source
 * position through its skip list node and offsets its local indexes by the start of its span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
    internal sealed partial class ObservableEnumerableSelectMany<TSource, TResult> : ObservableEnumerableBase<TSource, TResult>
    {
        /// <summary>
        /// Gives the inner sequence for a source item. Each result is turned into a list once and
        /// also kept by a Chunk for later notifications and resets.
        /// </summary>
        private readonly Func<TSource, IEnumerable<TResult>> _selector;
        /// <summary>
        /// Holds one entry per source item with its result count. The Index for a position is where
        /// that item's span starts in the flat list, so counts [2, 3, 1] give starts 0, 2, 5.
        /// </summary>
        private readonly SourceToResultIndex _sourceToResultIndex = new SourceToResultIndex();
        /// <summary>
        /// Runs parallel to _sourceToResultIndex in source order, so a Chunk's node index is also
        /// its source index.
        /// </summary>
        private readonly SkipList<Chunk> _chunks = new SkipList<Chunk>();

        public ObservableEnumerableSelectMany(IObservableEnumerable<TSource> source,
                                              Func<TSource, IEnumerable<TResult>> selector)
            : base(source)
        {
            _selector = selector;
        }

        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);

            Invariants.Check(_sourceToResultIndex, invariant);
            invariant.Invoke("_sourceToResultIndex.Count == Source.Count",
                             this._sourceToResultIndex.Count == Source.Count);
            // The flat list must equal a fresh SelectMany of the source, which runs the selector
            // again for every item.
            invariant.Invoke("Values equals Source.SelectMany(_selector)",
                             Source.SelectMany(_selector).SequenceEqual(this));
        }

        protected override void OnSourceAdd(int sourceIndex, TSource newSourceValue)
        {
            // This is read before the new entry is inserted. It is therefore the start of the item
            // now at sourceIndex, which is where the new span goes.
            var resultIndex = GetResultIndex(sourceIndex);
            var newResultEnumerable = _selector(newSourceValue);
            var newResult = newResultEnumerable.ToList();
            _sourceToResultIndex.Insert(sourceIndex, newResult.Count);
            // The chunk keeps the original enumerable, not the list, so it can listen to it and
            // enumerate it again on reset.
            var chunk = new Chunk(this, newResultEnumerable);
            chunk.Node = _chunks.Insert(sourceIndex, chunk);
            InsertRange(resultIndex, newResult);
        }

        protected override void OnSourceRemove(int sourceIndex)
        {
            // Read before removal, because afterwards this position belongs to the next item.
            SourceToResultIndex.ResultInfo resultInfo = _sourceToResultIndex[sourceIndex];
            _sourceToResultIndex.Remove(sourceIndex);
            // Disposing the chunk clears its registration, so the removed item's inner sequence
            // stops feeding the flat list.
            _chunks.RemoveAt(sourceIndex).Value.Dispose();
            RemoveRange(resultInfo.Index, resultInfo.Count);
        }

        protected override void OnSourceReplace(int sourceIndex, TSource newSourceValue)
        {
            SourceToResultIndex.ResultInfo resultInfo = _sourceToResultIndex[sourceIndex];
            var newResultEnumerable = _selector(newSourceValue);
            var newResult = newResultEnumerable.ToList();
            _sourceToResultIndex.Set(sourceIndex, newResult.Count);
            // The old chunk is detached before the new one takes the same node, so only the new
            // inner sequence is listened to.
            _chunks[sourceIndex].Value.Dispose();
            var chunk = new Chunk(this, newResultEnumerable);
            // The existing node is reused, so the skip list keeps its shape and the new chunk
            // reports the same position.
            chunk.Node = _chunks[sourceIndex];
            _chunks[sourceIndex].Value = chunk;
            ReplaceRange(resultInfo.Index, resultInfo.Count, newResult);
        }

        protected override void OnSourceMove(int oldSourceIndex, int newSourceIndex, TSource sourceValue)
        {
            SourceToResultIndex.ResultInfo resultInfo = _sourceToResultIndex[oldSourceIndex];
            _sourceToResultIndex.Remove(oldSourceIndex);
            Chunk chunk = _chunks.RemoveAt(oldSourceIndex).Value;
            // After removal the map is one entry shorter. A move to its end puts the block after
            // all other results, at Count minus the block size, because the flat list still holds
            // the block. For example, 10 results with a 3-item block land at 7. GetResultIndex
            // would return the full Count here, which is why this case is separate.
            var index = newSourceIndex == _sourceToResultIndex.Count ? Count - resultInfo.Count : GetResultIndex(newSourceIndex);
            _sourceToResultIndex.Insert(newSourceIndex, resultInfo.Count);
            chunk.Node = _chunks.Insert(newSourceIndex, chunk);
            MoveRange(resultInfo.Index, index, resultInfo.Count);
        }

        /// <summary>
        /// Detaches every chunk from its inner sequence before dropping them.
        /// </summary>
        protected override void Clear()
        {
            _sourceToResultIndex.Clear();
            foreach (var chunk in _chunks)
                chunk.Dispose();
            _chunks.Clear();
        }

        protected override void Initialize()
        {
            // Items are handled in order, adding a map entry, a chunk and the results for each, so
            // all three stay aligned.
            foreach (var item in Source)
            {
                var resultEnumerable = _selector(item);
                var result = resultEnumerable.ToList();
                _sourceToResultIndex.Add(result.Count);
                var chunk = new Chunk(this, resultEnumerable);
                chunk.Node = _chunks.Add(chunk);
                AddRange(result);
            }
        }

        /// <summary>
        /// Maps a source insert position to a flat list position. It returns 0 at the front and
        /// Count when adding past the last item. Otherwise it returns the start of the item now at
        /// that position.
        /// </summary>
        private int GetResultIndex(int sourceIndex)
        {
            if (sourceIndex == 0)
                return 0;
            if (sourceIndex == _sourceToResultIndex.Count)
                return Count;
            return _sourceToResultIndex[sourceIndex].Index;
        }

        private sealed partial class Chunk : CollectionChangedListenerBase<TResult>
        {
            /// <summary>
            /// The owning flattened list, whose map and contents this chunk edits.
            /// </summary>
            private readonly ObservableEnumerableSelectMany<TSource, TResult> _this;
            /// <summary>
            /// The inner sequence for this chunk's source item, enumerated again on reset.
            /// </summary>
            private readonly IEnumerable<TResult> _result;
            /// <summary>
            /// Set right after insertion into the skip list. GetIndex on it gives the chunk's
            /// current source position, which shifts as other items are added or removed.
            /// </summary>
            public SkipListNode<Chunk> Node;

            /// <summary>
            /// Local indexes are offset by the chunk's start. With counts [2, 3, 1], an add at
            /// local index 1 of the second chunk inserts at 2 + 1 = 3 and raises that chunk's count
            /// to 4.
            /// </summary>
            protected override void OnSourceAdd(int newChunkIndex, TResult newChunkValue)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this._sourceToResultIndex.Increment(chunkIndex, 1);
                _this.Insert(resultIndex + newChunkIndex, newChunkValue);
            }

            protected override void OnSourceAdd(int newChunkIndex, IEnumerable<TResult> newChunkValues, int count)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this._sourceToResultIndex.Increment(chunkIndex, count);
                _this.InsertRange(resultIndex + newChunkIndex, newChunkValues.ToList());
            }

            /// <summary>
            /// Mirrors the add: the flat index is the chunk start plus the local index, and the
            /// chunk's count drops by one.
            /// </summary>
            protected override void OnSourceRemove(int oldChunkIndex)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this._sourceToResultIndex.Increment(chunkIndex, -1);
                _this.RemoveAt(resultIndex + oldChunkIndex);
            }

            protected override void OnSourceRemove(int oldChunkIndex, int count)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this._sourceToResultIndex.Increment(chunkIndex, -count);
                _this.RemoveRange(resultIndex + oldChunkIndex, count);
            }

            /// <summary>
            /// A single replacement keeps the chunk's length, so only the value at the offset index
            /// changes and the count map stays as it is.
            /// </summary>
            protected override void OnSourceReplace(int resultChangeIndex, TResult newChunkValue)
            {
                var index = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[index].Index;
                _this.Replace(resultIndex + resultChangeIndex, newChunkValue);
            }

            protected override void OnSourceReplace(int chunkIndex, int oldCount,
                                                    IEnumerable<TResult> newChunkValues, int newCount)
            {
                var index = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[index].Index;
                // The count changes by the net size difference, so replacing 2 items with 5 adds
                // 3.
                _this._sourceToResultIndex.Increment(index, newCount - oldCount);
                _this.ReplaceRange(resultIndex + chunkIndex, oldCount, newChunkValues.ToList());
            }

            /// <summary>
            /// A move inside one chunk changes neither its count nor its start.
            /// </summary>
            protected override void OnSourceMove(int oldChunkIndex, int newChunkIndex, TResult sourceValue)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this.Move(
                  resultIndex + oldChunkIndex,
                  resultIndex + newChunkIndex);
            }

            protected override void OnSourceMove(int oldChunkIndex, int newChunkIndex, IEnumerable<TResult> values,
                                                 int count)
            {
                var chunkIndex = Node.GetIndex();
                var resultIndex = _this._sourceToResultIndex[chunkIndex].Index;
                _this.MoveRange(
                  resultIndex + oldChunkIndex,
                  resultIndex + newChunkIndex,
                  count);
            }

            /// <summary>
            /// Rebuilds this chunk's whole span from a fresh enumeration of its inner sequence. The
            /// old number of results is replaced by however many the sequence now yields.
            /// </summary>
            protected override void OnSourceReset()
            {
                var chunkIndex = Node.GetIndex();
                var resultInfo = _this._sourceToResultIndex[chunkIndex];
                var resultIndex = resultInfo.Index;
                var newResult = _result.ToList();
                _this._sourceToResultIndex.Set(Node.GetIndex(), newResult.Count);
                _this.ReplaceRange(resultIndex, resultInfo.Count, newResult);
            }

            /// <summary>
            /// Stops listening to the inner sequence. Called when the source item leaves or the
            /// list is cleared.
            /// </summary>
            public void Dispose()
            {
                ClearRegistration();
            }
        }
    }
}
