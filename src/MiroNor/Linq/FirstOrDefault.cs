/*
 * Holds the first item of an observable sequence, or a supplied default when the sequence is
 * empty. It recomputes that value whenever a change event touches index 0 or resets the sequence.
 */
namespace MiroNor.Linq
{
    using System;
    using System.Collections.Specialized;
    using MiroNor.Collections;

    internal sealed class FirstOrDefault<T>
        : ObservableValueBase<T>, IDisposable
    {
        private readonly IObservableEnumerable<T> _source;
        private readonly T _defaultValue;
        private readonly IDisposable _collectionChangedRegistration;

        public FirstOrDefault(IObservableEnumerable<T> source, T defaultValue)
            : base(null)
        {
            _source = source;
            _defaultValue = defaultValue;
            // The subscription is made before the first ResetValue, so the initial value and later
            // updates come from the same source.
            _collectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(source, OnSourceChanged);
            ResetValue();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a reset or a change starting at index 0 can alter the first item. Add events
            // carry an OldStartingIndex of -1 and Remove events a NewStartingIndex of -1, so an
            // insert at index 3 is ignored while a removal at index 0 recomputes.
            if (e.Action == NotifyCollectionChangedAction.Reset || e.NewStartingIndex == 0 || e.OldStartingIndex == 0)
            {
                ResetValue();
            }
        }

        private void ResetValue()
        {
            // Reads the current first item straight from the source. Count 0 yields the default
            // value.
            Value = _source.Count == 0 ? _defaultValue : _source[0];
        }

        public void Dispose()
        {
            _collectionChangedRegistration.Dispose();
        }
    }
}
