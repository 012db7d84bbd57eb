/*
 * Exposes the last item of an observable source as an observable value, or a supplied default when
 * the source is empty. It subscribes to the source's changes and recomputes through ResetValue
 * only when a change can touch the final position. Dispose ends that subscription.
 */
using System;
using System.Collections.Specialized;
using MiroNor.Collections;

namespace MiroNor.Linq
{
  internal sealed class LastOrDefault<T> : ObservableValueBase<T>, IDisposable
  {
    private readonly IObservableEnumerable<T> _source;
    private readonly T _defaultValue;
    private readonly IDisposable _collectionChangedRegistration;

    public LastOrDefault(IObservableEnumerable<T> source, T defaultValue)
      : base(null)
    {
      _source = source;
      _defaultValue = defaultValue;
      _collectionChangedRegistration = source.RegisterCollectionChangedWeak(OnSourceChanged);
      // Sets the starting value, so Value is correct before any change arrives.
      ResetValue();
    }

    private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          // A block added at the tail ends exactly at the new count: 3 items plus 2 appended at
          // index 3 gives 3 + 2 = 5.
          if (_source.Count == e.NewStartingIndex + e.NewItems.Count)
          {
            ResetValue();
            return;
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          // After removing 2 items at index 3 from 5, the count is 3, equal to the start index, so
          // the removed block was the tail.
          if (_source.Count == e.OldStartingIndex)
          {
            ResetValue();
            return;
          }
          break;
        case NotifyCollectionChangedAction.Replace:
          if (_source.Count == e.NewStartingIndex + e.NewItems.Count)
          {
            ResetValue();
            return;
          }
          break;
        case NotifyCollectionChangedAction.Move:
          var sourceCount = _source.Count;
          var numberMoved = e.NewItems.Count;

          if (sourceCount == e.NewStartingIndex + numberMoved)
          {
            ResetValue();
            return;
          }
          // Also recompute when the moved block came from the tail, since a different item now
          // sits last.
          if (sourceCount == e.OldStartingIndex + numberMoved)
          {
            ResetValue();
            return;
          }
          break;
        default:
          // Reset and any other action always recompute.
          ResetValue();
          break;
      }
    }

    private void ResetValue()
    {
      var count = _source.Count;

      Value = count == 0
        ? _defaultValue
        : _source[count - 1];
    }

    public void Dispose()
    {
      _collectionChangedRegistration.Dispose();
    }
  }
}
