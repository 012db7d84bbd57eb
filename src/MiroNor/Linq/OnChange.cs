/*
 * Forwards an observable source's changes to caller-supplied callbacks for added items, removed
 * items and resets, and stops forwarding on Dispose. Replacements are delivered as a removal of
 * the old items followed by an addition of the new ones, and moves are ignored. Each batch goes to
 * the single-item or the many-item callback, whichever is supplied and fits the count best.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MiroNor.Collections;

namespace MiroNor.Linq
{
  internal sealed class OnChange<T> : IDisposable
  {
    private readonly IObservableEnumerable<T> _source;
    private readonly Action<T> _onAdd;
    private readonly Action<IEnumerable<T>> _onAdds;
    private readonly Action<T> _onRemove;
    private readonly Action<IEnumerable<T>> _onRemoves;
    private readonly Action _onReset;
    private readonly IDisposable _collectionChangedRegistration;

    public OnChange(IObservableEnumerable<T> source, Action<T> onAdd, Action<IEnumerable<T>> onAdds, Action<T> onRemove, Action<IEnumerable<T>> onRemoves, Action onReset, bool invokeNow )
    {
      _source = source;
      _onAdd = onAdd;
      _onAdds = onAdds;
      _onRemove = onRemove;
      _onRemoves = onRemoves;
      _onReset = onReset;
      _collectionChangedRegistration = source.RegisterCollectionChangedWeak(OnSourceChanged);

      // Runs the reset path once at construction, so existing items can be delivered before any
      // change.
      if (invokeNow)
        OnReset();
    }

    private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          OnAdd(e.NewItems);
          break;
        case NotifyCollectionChangedAction.Remove:
          OnRemove(e.OldItems);
          break;
        case NotifyCollectionChangedAction.Replace:
          OnRemove(e.OldItems);
          OnAdd(e.NewItems);
          break;
        case NotifyCollectionChangedAction.Reset:
          OnReset();
          break;
        case NotifyCollectionChangedAction.Move:
          break;
      }
    }

    private void OnAdd(System.Collections.IList newItems)
    {
      Invoke(newItems.Cast<T>(), newItems.Count, _onAdd, _onAdds);
    }

    private void OnRemove(System.Collections.IList oldItems)
    {
      Invoke(oldItems.Cast<T>(), oldItems.Count, _onRemove, _onRemoves);
    }

    private void OnReset()
    {
      if (_onReset != null)
        _onReset();
      else
        Invoke(_source, _source.Count, _onAdd, _onAdds);
    }

    private static void Invoke(IEnumerable<T> items, int count, Action<T> onSingle, Action<IEnumerable<T>> onMultiple)
    {
      switch (count)
      {
        case 0:
          break;
        // One item prefers the single callback and falls back to the many-item one.
        case 1:
          if (onSingle != null)
            onSingle(items.Single());
          else if (onMultiple != null)
            onMultiple(items);
          break;
        default:
          // Two or more items prefer the many-item callback and otherwise call the single one per
          // item; a count of 0 calls nothing.
          if (onMultiple != null)
            onMultiple(items);
          else if (onSingle != null)
            foreach (var item in items)
              onSingle(item);
          break;
      }
    }

    public void Dispose()
    {
      _collectionChangedRegistration.Dispose();
    }
  }
}
