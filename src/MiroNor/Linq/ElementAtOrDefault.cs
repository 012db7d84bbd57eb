/*
 * Tracks the element at a fixed index of a source as an observable value, and falls back to a
 * default when the index is past the end. Each change event is checked for whether it could affect
 * that position, and only then is the value read again through ResetValue.
 */
using System;
using System.Collections.Specialized;

namespace MiroNor.Linq
{
    internal sealed class ElementAtOrDefault<T> : ObservableValueBase<T>, IDisposable
    {
        private readonly Collections.IObservableEnumerable<T> _source;
        private readonly int _index;
        private readonly T _defaultValue;
        private readonly IDisposable _collectionChangedRegistration;

        public ElementAtOrDefault(Collections.IObservableEnumerable<T> source, int index, T defaultValue)
            : base(null)
        {
            _source = source;
            _index = index;
            _defaultValue = defaultValue;
            _collectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(source, OnSourceChanged);

            ResetValue();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewStartingIndex <= _index)
                        ResetValue();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.NewStartingIndex <= _index)
                        ResetValue();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewStartingIndex <= _index && e.NewStartingIndex + e.NewItems.Count >= _index)
                        ResetValue();
                    break;
                // Moves that both start and end past _index cannot touch it. Otherwise the value
                // is read again if either moved block reaches _index, or if the block crosses it,
                // because the items in between then shift by one. Example: with _index 5 and one
                // item moved from 2 to 8, 2+1 is below 5 and 8 is above 5, so only the crossing
                // test fires.
                case NotifyCollectionChangedAction.Move:
                    if (e.OldStartingIndex > _index && e.NewStartingIndex > _index)
                        break;

                    bool oldIndexAfterMove = e.OldStartingIndex <= _index;
                    bool newIndexAfterMove = e.NewStartingIndex <= _index;
                    if ((oldIndexAfterMove && e.OldStartingIndex + e.OldItems.Count >= _index) ||
                        (newIndexAfterMove && e.NewStartingIndex + e.NewItems.Count >= _index))
                    {
                        ResetValue();
                        break;
                    }

                    if (oldIndexAfterMove ^ newIndexAfterMove)
                        ResetValue();
                    break;
                default:
                    ResetValue();
                    break;
            }

        }

        /// <summary>
        /// Any index at or beyond Count gives _defaultValue, so a source shrinking below _index + 1
        /// switches the value to the default.
        /// </summary>
        private void ResetValue()
        {
            Value = _index < _source.Count ? _source[_index] : _defaultValue;
        }

        public void Dispose()
        {
            _collectionChangedRegistration.Dispose();
        }
    }
}
