/*
 * Shows a source sequence in reverse order and keeps it reversed as the source changes. Each
 * source index i maps to Count - 1 - i for inserts, replacements and moves. Initialization fills
 * the list from a reversed copy of the source.
 */
using System.Diagnostics;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
    internal sealed class ObservableEnumerableReverse<T> : ObservableEnumerableBase<T, T>
    {
        [DebuggerStepThrough]
        public ObservableEnumerableReverse(IObservableEnumerable<T> source)
            : base(source)
        {
        }

        /// <summary>
        /// Besides the base checks, the length must match the source and every item must match the
        /// reversed source.
        /// </summary>
        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);

            invariant.Invoke("Values has as many items as Source",
                             Source.Count == base.Count);
            invariant.Invoke("Values equals Source.Reverse()",
                             Source.Reverse().SequenceEqual(this));
        }

        public override int Count
        {
            [DebuggerStepThrough]
            get { return Source.Count; }
        }

        private int MaxIndex
        {
            get { return Count - 1; }
        }

        protected override void OnSourceAdd(int sourceIndex, T newValue)
        {
            // Count already counts the new item, so with 5 items after the insert, source index 1
            // goes to 5 - 1 - 1 = 3.
            var index = MaxIndex - sourceIndex;
            Insert(index, newValue);
        }

        protected override void OnSourceRemove(int sourceIndex)
        {
            // This uses Count rather than MaxIndex because Count, read from the source, no longer
            // counts the removed item. Going from 5 to 4 items, removing source index 1 removes
            // position 4 - 1 = 3, the same as the old 5 - 1 - 1.
            var index = Count - sourceIndex;
            RemoveAt(index);
        }

        protected override void OnSourceReplace(int sourceIndex, T newValue)
        {
            var index = MaxIndex - sourceIndex;
            Replace(index, newValue);
        }

        protected override void OnSourceMove(int oldSourceIndex, int newSourceIndex, T sourceValue)
        {
            var oldIndex = MaxIndex - oldSourceIndex;
            var newIndex = MaxIndex - newSourceIndex;
            Move(oldIndex, newIndex);
        }

        /// <summary>
        /// There is nothing to reset, since the reversed list in the base is the only state.
        /// </summary>
        [DebuggerStepThrough]
        protected override void Clear()
        {
        }

        protected override void Initialize()
        {
            // The reversed copy is built in full before AddRange gets it.
            AddRange(Source.AsEnumerable().Reverse().ToList());
        }
    }
}
