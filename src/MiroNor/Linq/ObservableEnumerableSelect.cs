/*
 * Runs each source item through a selector and keeps the resulting list aligned with the source,
 * position for position. Every add, remove, replace or move, single or ranged, is applied at the
 * same index to the projected values. The selector runs only for new or replacing items, and once
 * per item on initialization. Removals and moves reuse the values already stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
    internal sealed class ObservableEnumerableSelect<TSource, TResult> : ObservableEnumerableBase<TSource, TResult>
    {
        /// <summary>
        /// This runs once per item that enters the view and its result is stored. It is not run
        /// again for items already present, even if it would now return something else.
        /// </summary>
        private readonly Func<TSource, TResult> _selector;

        public ObservableEnumerableSelect(IObservableEnumerable<TSource> source,
                                          Func<TSource, TResult> selector)
            : base(source)
        {
            _selector = selector;
        }

        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);

            invariant.Invoke("Source.Count == Count",
                             Source.Count == base.Count);
            // This compares the list against a fresh projection of the source, which calls the
            // selector again for every item.
            invariant.Invoke("Values equals Source.Select(_selector)",
                             Source.Select(_selector).SequenceEqual(this));
        }

        public override int Count
        {
            [DebuggerStepThrough]
            get { return Source.Count; }
        }

        protected override void OnSourceAdd(int index, TSource newSourceValue)
        {
            var value = _selector(newSourceValue);
            Insert(index, value);
        }

        protected override void OnSourceAdd(int sourceIndex, IEnumerable<TSource> newSourceValues,
                                            int count)
        {
            // The projection is built into a list first, so the selector runs once per new item
            // before the range is inserted.
            var values = newSourceValues.Select(_selector).ToList();
            InsertRange(sourceIndex, values);
        }

        [DebuggerStepThrough]
        protected override void OnSourceRemove(int index)
        {
            RemoveAt(index);
        }

        [DebuggerStepThrough]
        protected override void OnSourceRemove(int index, int count)
        {
            RemoveRange(index, count);
        }

        protected override void OnSourceReplace(int index, TSource newSourceValue)
        {
            var value = _selector(newSourceValue);
            Replace(index, value);
        }

        protected override void OnSourceReplace(int sourceIndex, int oldCount,
                                                IEnumerable<TSource> newSourceValues, int newCount)
        {
            var values = newSourceValues.Select(_selector).ToList();
            // The oldCount old values at sourceIndex are swapped for the projected new values.
            // newCount is not passed on because the list carries its own length.
            ReplaceRange(sourceIndex, oldCount, values);
        }

        [DebuggerStepThrough]
        protected override void OnSourceMove(int oldSourceIndex, int newSourceIndex, TSource sourceValue)
        {
            Move(oldSourceIndex, newSourceIndex);
        }

        [DebuggerStepThrough]
        protected override void OnSourceMove(int oldSourceIndex, int newSourceIndex, IEnumerable<TSource> values,
                                             int count)
        {
            // The moved source values are not needed, because the projected values already stored
            // are moved as a block of count items.
            MoveRange(oldSourceIndex, newSourceIndex, count);
        }

        /// <summary>
        /// Nothing to reset, since the base list is the only state.
        /// </summary>
        [DebuggerStepThrough]
        protected override void Clear()
        {
        }

        protected override void Initialize()
        {
            AddRange(Source.AsEnumerable().Select(_selector).ToList());
        }
    }
}
