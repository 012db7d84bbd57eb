using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace MiroNor.Common.Mvvm
{
    /// <summary>
    /// An observable collection whose whole content can be replaced with one change notification.
    /// </summary>
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Replaces the items by the given ones and raises one <see cref="NotifyCollectionChangedAction.Reset"/>.
        /// </summary>
        public void Set(IEnumerable<T> items)
        {
            // This throws when called from a CollectionChanged handler while more than one handler
            // is attached.
            CheckReentrancy();
            // Copying first keeps a lazy query over this same collection valid after Clear. Null
            // gives an empty collection.
            var newItems = items?.ToList() ?? new List<T>();

            // Changing Items directly raises nothing per item. The three notifications below
            // replace those events; "Item[]" is the indexer name bindings watch.
            Items.Clear();
            foreach (var item in newItems)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
