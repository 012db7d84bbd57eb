/*
 * Provides one shared, always-empty observable sequence per element type. Instance creates it on
 * first read and returns the same object afterwards. Event subscriptions are accepted and
 * discarded because the contents never change; Count is zero, enumeration yields nothing, and the
 * indexer throws for every index.
 */
using MiroNor.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MiroNor.Linq
{
    public sealed class EmptyObservableEnumerable<T> : IObservableEnumerable<T>
    {
        private static IObservableEnumerable<T> _instance;
        public static IObservableEnumerable<T> Instance
        {
            get { return _instance ?? (_instance = new EmptyObservableEnumerable<T>()); }
        }

        event System.Collections.Specialized.NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add { }
            remove { }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { }
            remove { }
        }

        public T this[int index]
        {
            get { throw new ArgumentOutOfRangeException("index"); }
        }

        public int Count { get { return 0; } }

        public IEnumerator<T> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }
    }
}
