/*
 * Presents a source as itself when it has items, and as a one-item sequence holding the default
 * value when it is empty. Count, the indexer and enumeration each check the source's count on
 * every call. Change events from the source are translated so that listeners see a view consistent
 * with that rule.
 */
using MiroNor.Collections;
using MiroNor.Test;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MiroNor.Linq
{
    /// <summary>
    /// Optimized implementation of IObservableEnumerable.DefaultIfEmpty.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal sealed class DefaultIfEmptyObservableEnumerable<T> : IObservableEnumerable<T>, IHasInvariants, IDisposable
    {
        private readonly IObservableEnumerable<T> _source;
        private readonly IList<T> _defaultValues;
        private IDisposable _sourceCollectionChangedRegistration;

        public DefaultIfEmptyObservableEnumerable(IObservableEnumerable<T> source, T defaultValue)
        {
            _source = source;
            _defaultValues = new[] { defaultValue };

            _sourceCollectionChangedRegistration = NotifyCollectionChanged.RegisterCollectionChangedWeak(_source, OnSourceChanged);
        }

        /// <summary>
        /// The default item appears or disappears when the source is empty, or when the change's
        /// new items make up the whole source, as when items arrive into an empty source. In those
        /// cases a Reset is raised, because the source's indices would not match this view.
        /// Otherwise both views share indices and the args are forwarded unchanged. Count is
        /// announced after every change.
        /// </summary>
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (_source.Count == 0)
            {
                NotifyCollectionChangedEventHandler.RaiseReset(CollectionChanged, this);
                RaiseCountChanged();
            }
            else if (args.NewItems != null && args.NewItems.Count == _source.Count)
            {
                NotifyCollectionChangedEventHandler.RaiseReset(CollectionChanged, this);
                RaiseCountChanged();
            }
            else
            {
                NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, args);
                RaiseCountChanged();
            }
        }

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaiseCountChanged()
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, ObservableEnumerable.CountPropertyEventArgs);
        }

        /// <summary>
        /// With an empty source only index 0 is valid, and it reads from the one-element default
        /// array.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (_source.Count == 0)
                    return _defaultValues[index];
                return _source[index];
            }
        }

        public int Count
        {
            get { return Math.Max(1, _source.Count); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (_source.Count == 0)
                return _defaultValues.GetEnumerator();
            return _source.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IHasInvariants.CheckInvariants(Invariant invariant)
        {
        }

        public void Dispose()
        {
            _sourceCollectionChangedRegistration.Dispose();
        }
    }
}
