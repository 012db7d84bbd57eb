/*
 * Keeps live boolean aggregates over an observable sequence. All keeps a running count of true
 * items and compares it with the total; Any recomputes from the source's Count. Both register
 * weakly with the source in the constructor, compute a first value right away, and release the
 * registration in Dispose.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using MiroNor.Collections;

namespace MiroNor.Linq
{
    internal sealed class All : ObservableValueBase<bool>, IDisposable
    {
        private readonly IObservableEnumerable<bool> _source;
        private readonly IDisposable _collectionChangedRegistration;
        /// <summary>
        /// Number of true elements in the source, kept in step incrementally by OnSourceChanged.
        /// </summary>
        private int _trueCount;

        public All(IObservableEnumerable<bool> source) : base(null)
        {
            _source = source;
            _collectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(source, OnSourceChanged);
            // The starting count is taken after the handler is registered; ResetValue then sets
            // the first Value.
            _trueCount = source.AsEnumerable().Count(IsTrue);
            ResetValue();
        }

        /// <summary>
        /// Adjusts the true count from the changed items instead of recounting: Add adds the new
        /// trues, Remove subtracts the old ones, and Replace does both. Move changes no values, so
        /// it returns without touching Value. Any other action recounts the whole source. Example:
        /// with [true,false] the count is 1; replacing false with true adds 1 and subtracts 0,
        /// giving 2.
        /// </summary>
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _trueCount += e.NewItems.Cast<bool>().Count(IsTrue);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _trueCount -= e.OldItems.Cast<bool>().Count(IsTrue);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    _trueCount += e.NewItems.Cast<bool>().Count(IsTrue);
                    _trueCount -= e.OldItems.Cast<bool>().Count(IsTrue);
                    break;
                case NotifyCollectionChangedAction.Move:
                    return;
                default:
                    _trueCount = _source.AsEnumerable().Count(IsTrue);
                    break;
            }
            ResetValue();
        }

        private void ResetValue()
        {
            // An empty source gives 0 == 0, so the result is true.
            Value = _source.Count == _trueCount;
        }

        private static bool IsTrue(bool b) => b;

        public void Dispose()
        {
            _collectionChangedRegistration.Dispose();
        }
    }

    internal sealed class Any<T> : ObservableValueBase<bool>, IDisposable
    {
        private readonly IObservableEnumerable<T> _source;
        private readonly IDisposable _propertyChangedRegistration;

        public Any(IObservableEnumerable<T> source) : base(null)
        {
            _source = source;
            _propertyChangedRegistration = NotifyPropertyChanged.RegisterPropertyChangedWeak(source, OnSourceChanged);
            ResetValue();
        }

        /// <summary>
        /// Only Count notifications matter, since emptiness is all Any reports; other property
        /// changes are ignored.
        /// </summary>
        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ObservableEnumerable.CountPropertyName)
                ResetValue();
        }

        private void ResetValue()
        {
            Value = _source.Count != 0;
        }

        public void Dispose()
        {
            _propertyChangedRegistration.Dispose();
        }
    }
}
