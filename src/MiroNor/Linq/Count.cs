/*
 * Exposes the source's item count as an observable value. The count is read once at construction
 * and read again whenever the source raises a property change named Count. The source is
 * subscribed weakly, and Dispose ends the subscription.
 */
using System;
using System.ComponentModel;

namespace MiroNor.Linq
{
    internal sealed class Count<T> : ObservableValueBase<int>, IDisposable
    {
        private readonly Collections.IObservableEnumerable<T> _source;
        private readonly IDisposable _propertyChangedRegistration;

        public Count(Collections.IObservableEnumerable<T> source)
            : base(null)
        {
            _source = source;
            _propertyChangedRegistration = NotifyPropertyChanged.RegisterPropertyChangedWeak(source, OnSourceChanged);

            Value = _source.Count;
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count")
                Value = _source.Count;
        }

        public void Dispose()
        {
            _propertyChangedRegistration.Dispose();
        }
    }
}
