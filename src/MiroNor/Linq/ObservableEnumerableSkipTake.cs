/*
 * Shows the part of a source that starts after _skip items and holds at most _take items.
 * Single-item adds, removes and replacements keep that window current by shifting items in or out
 * at its edges. New is the only way to build one, and it merges a skip/take applied over another
 * skip/take into one window on the underlying source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
    internal sealed class ObservableEnumerableSkipTake<T> : ObservableEnumerableBase<T, T>
    {
        private readonly int _skip;
        private readonly int _take;

        private ObservableEnumerableSkipTake(IObservableEnumerable<T> source, int skip, int take)
            : base(source)
        {
            _skip = skip;
            _take = take;
        }

        public static ObservableEnumerableSkipTake<T> New(IObservableEnumerable<T> source, int skip, int take)
        {
            // Caps take so that _skip + _take, used by Count and the handlers, cannot overflow
            // int.
            take = Math.Min(take, Int32.MaxValue - skip);
            var other = source as ObservableEnumerableSkipTake<T>;
            if (other != null)
            {
                // Nested windows combine. Skip(2).Take(5) followed by Skip(1).Take(10) gives take
                // = max(0, min(5 - 1, 10)) = 4 and skip = 2 + 1 = 3.
                take = Math.Max(0, Math.Min(other._take - skip, take));
                skip += other._skip;
                source = other.Source;
            }
            return new ObservableEnumerableSkipTake<T>(source, skip, take);
        }

        internal override void CheckInvariants(Invariant invariant)
        {
            base.CheckInvariants(invariant);

            invariant.Invoke("can't have more Value than _take",
                             this.Count <= _take);
            invariant.Invoke("Values don't equal Source.Skip(_skip).Take(_take)",
                             Source.Skip(_skip).Take(_take).SequenceEqual(this));
        }

        /// <summary>
        /// With skip 2 and take 3, a source of 1 item gives 0, 4 items give 2 and 10 items give 3.
        /// </summary>
        public override int Count
        {
            get
            {
                var count = Source.Count;
                if (count <= _skip)
                    return 0;
                if (count >= _skip + _take)
                    return _take;
                return count - _skip;
            }
        }

        protected override void OnSourceAdd(int sourceIndex, T newValue)
        {
            var index = sourceIndex - _skip;
            if (index >= _take || _take == 0)
                return;
            // An insert before the window pushes one item into its start and, if the window is
            // full, one item out of its end. Source[_skip] is the item now first in the window.
            if (index < 0)
            {
                if (base.Count == _take)
                    RemoveAt(_take - 1);
                if (Source.Count > _skip)
                    Insert(0, Source[_skip]);
                return;
            }
            // In a full window, an insert inside it pushes the last item out. An insert at the
            // last slot is done as a Replace of that slot.
            if (base.Count == _take)
            {
                var lastIndex = _take - 1;
                if (index == lastIndex)
                {
                    Replace(index, newValue);
                    return;
                }
                RemoveAt(lastIndex);
            }
            Insert(index, newValue);
        }

        protected override void OnSourceRemove(int sourceIndex)
        {
            var index = sourceIndex - _skip;
            if (index >= _take || _take == 0)
                return;
            // A removal before the window shifts it by one. Its first item leaves and, if the
            // source is still long enough, the item now in the last slot is appended.
            if (index < 0)
            {
                if (base.Count > 0)
                    RemoveAt(0);
                if (Source.Count >= _skip + _take)
                    Add(Source[_skip + _take - 1]);
                return;
            }
            RemoveAt(index);
            // After a removal inside the window, the last slot is refilled from the source if
            // enough items remain.
            if (Source.Count >= _skip + _take)
                Add(Source[_skip + (_take - 1)]);
        }

        protected override void OnSourceReplace(int sourceIndex, T newValue)
        {
            var index = sourceIndex - _skip;
            // Replacements outside the window change nothing visible.
            if (0 > index || index >= _take)
                return;
            Replace(index, newValue);
        }

        [DebuggerStepThrough]
        protected override void Clear()
        {
        }

        protected override void Initialize()
        {
            AddRange(Source.AsEnumerable().Skip(_skip).Take(_take).ToList());
        }
    }
}
