/*
 * Turns each collection-change notification from a source into calls on per-item hooks that
 * subclasses implement: add one item at an index, remove one item at an index, and reset. The
 * constructor subscribes to the source through a weak registration. IgnoreChanges is checked first
 * on every event and, when true, stops all hook calls. Multi-item adds, removes, replaces and
 * moves go to virtual batch methods. Their default bodies break each batch into single-item calls
 * in an order that keeps every index valid after each step, so a subclass needs only the three
 * abstract hooks but may override the batch, replace or move methods. Dispose or ClearRegistration
 * drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace MiroNor.Linq
{
    public abstract class CollectionChangedListenerBase<T> : IDisposable
    {
        private readonly IDisposable _collectionChangedRegistration;

        protected abstract void OnSourceAdd(int sourceIndex, T newSourceValue);
        protected abstract void OnSourceRemove(int sourceIndex);
        protected abstract void OnSourceReset();

        /// <summary>
        /// A null source leaves the registration null, so no events arrive and both
        /// ClearRegistration and Dispose do nothing.
        /// </summary>
        protected CollectionChangedListenerBase(INotifyCollectionChanged source)
        {
            if (source != null)
            {
                _collectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(source, OnSourceChanged);
            }
        }

        /// <summary>
        /// Disables all updates.
        /// </summary>
        protected virtual bool IgnoreChanges
        {
            get { return false; }
        }

        protected void ClearRegistration()
        {
            if (_collectionChangedRegistration != null)
                _collectionChangedRegistration.Dispose();
        }

        /// <summary>
        /// Dispatches on the action and the item counts. Add, Remove, Replace or Move events with
        /// no items, and moves to the same index, return without calling any hook. Any action not
        /// matched below, including Reset, goes to OnSourceReset.
        /// </summary>
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IgnoreChanges)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    switch (e.NewItems.Count)
                    {
                        case 0:
                            return;
                        case 1:
                            OnSourceAdd(e.NewStartingIndex, (T)e.NewItems[0]);
                            break;
                        default:
                            OnSourceAdd(e.NewStartingIndex, e.NewItems.Cast<T>(), e.NewItems.Count);
                            break;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    switch (e.OldItems.Count)
                    {
                        case 0:
                            return;
                        case 1:
                            OnSourceRemove(e.OldStartingIndex);
                            break;
                        default:
                            OnSourceRemove(e.OldStartingIndex, e.OldItems.Count);
                            break;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A Replace with unequal counts falls back to other hooks: no new items means
                    // the old ones are removed, no old items means the new ones are added, and
                    // otherwise the batch replace handles the difference.
                    switch (e.NewItems.Count)
                    {
                        case 0:
                            switch (e.OldItems.Count)
                            {
                                case 0:
                                    return;
                                case 1:
                                    OnSourceRemove(e.NewStartingIndex);
                                    break;
                                default:
                                    OnSourceRemove(e.NewStartingIndex, e.OldItems.Count);
                                    break;
                            }
                            break;
                        case 1:
                            switch (e.OldItems.Count)
                            {
                                case 0:
                                    OnSourceAdd(e.NewStartingIndex, (T)e.NewItems[0]);
                                    break;
                                case 1:
                                    OnSourceReplace(e.NewStartingIndex, (T)e.NewItems[0]);
                                    break;
                                default:
                                    OnSourceReplace(e.NewStartingIndex, e.OldItems.Count, e.NewItems.Cast<T>(), e.NewItems.Count);
                                    break;
                            }
                            break;
                        default:
                            if (e.OldItems.Count == 0)
                                OnSourceAdd(e.NewStartingIndex, e.NewItems.Cast<T>(), e.NewItems.Count);
                            else
                                OnSourceReplace(e.NewStartingIndex, e.OldItems.Count, e.NewItems.Cast<T>(), e.NewItems.Count);
                            break;
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (e.NewStartingIndex == e.OldStartingIndex)
                        return;

                    switch (e.NewItems.Count)
                    {
                        case 0:
                            return;
                        case 1:
                            OnSourceMove(e.OldStartingIndex, e.NewStartingIndex, (T)e.NewItems[0]);
                            break;
                        default:
                            OnSourceMove(e.OldStartingIndex, e.NewStartingIndex, e.NewItems.Cast<T>(), e.NewItems.Count);
                            break;
                    }
                    break;
                default:
                    OnSourceReset();
                    break;
            }
        }

        /// <summary>
        /// Adds each item at the next consecutive position, so items x and y at index 2 land at 2
        /// and then 3, which matches their final order.
        /// </summary>
        protected virtual void OnSourceAdd(int sourceIndex, IEnumerable<T> newSourceValues, int count)
        {
            int offset = 0;
            foreach (var item in newSourceValues)
            {
                OnSourceAdd(sourceIndex + offset, item);
                ++offset;
            }
        }

        /// <summary>
        /// Removes at the same index count times, because each removal shifts the next item down
        /// into sourceIndex.
        /// </summary>
        protected virtual void OnSourceRemove(int sourceIndex, int count)
        {
            for (int i = 0; i < count; i++)
                OnSourceRemove(sourceIndex);
        }

        /// <summary>
        /// Pairs the new items with the old slots one by one, adds any extra new items after them,
        /// and then removes the leftover old items at the first index past the new ones. Example: 3
        /// old items and 1 new item at 2 give a replace at 2, then two removals at 3.
        /// </summary>
        protected virtual void OnSourceReplace(int sourceIndex, int oldCount, IEnumerable<T> newSourceValues, int newCount)
        {
            int i = 0;
            foreach (var newSourceValue in newSourceValues)
            {
                if (i < oldCount)
                    OnSourceReplace(sourceIndex + i, newSourceValue);
                else
                    OnSourceAdd(sourceIndex + i, newSourceValue);
                ++i;
            }

            int index = sourceIndex + i;
            for (; i < oldCount; i++)
                OnSourceRemove(index);
        }

        /// <summary>
        /// Overriding this avoids the remove-then-add pair that the abstract hooks alone allow.
        /// </summary>
        protected virtual void OnSourceReplace(int sourceIndex, T newSourceValue)
        {
            OnSourceRemove(sourceIndex);
            OnSourceAdd(sourceIndex, newSourceValue);
        }

        /// <summary>
        /// Moves items one at a time. Moving forward, each item is taken from oldSourceIndex, into
        /// which the next item then shifts, and is put at the block's last target slot. For
        /// example, moving B and C from 1 to 3 turns [a,B,C,d,e] into [a,C,d,e,B] and then
        /// [a,d,e,B,C]. Moving backward, the old and new positions advance together.
        /// </summary>
        protected virtual void OnSourceMove(int oldSourceIndex, int newSourceIndex, IEnumerable<T> values, int count)
        {
            if (newSourceIndex == oldSourceIndex)
                return;

            if (newSourceIndex > oldSourceIndex)
            {
                int insertSourceIndex = newSourceIndex + count - 1;
                foreach (var value in values)
                    OnSourceMove(oldSourceIndex, insertSourceIndex, value);
            }
            else
            {
                int offset = 0;
                foreach (var value in values)
                {
                    OnSourceMove(oldSourceIndex + offset, newSourceIndex + offset, value);
                    ++offset;
                }
            }
        }

        /// <summary>
        /// The new index is applied after the removal, so it is a position in the already shortened
        /// list.
        /// </summary>
        protected virtual void OnSourceMove(int oldSourceIndex, int newSourceIndex, T sourceValue)
        {
            OnSourceRemove(oldSourceIndex);
            OnSourceAdd(newSourceIndex, sourceValue);
        }

        /// <summary>
        /// Releases the same registration that ClearRegistration releases.
        /// </summary>
        public virtual void Dispose()
        {
            if (_collectionChangedRegistration != null)
                _collectionChangedRegistration.Dispose();
        }
    }
}
