/*
 * Wraps a List<T> and reports each mutation through CollectionChanged as an add, remove, move,
 * replace or reset, plus a PropertyChanged for the count when the number of items changes.
 * Mutating methods change the inner list first and raise the collection event afterwards, then the
 * count event, so handlers observe the updated list. Range methods turn their input into a
 * collection once through ToCollection. A lazy sequence is therefore enumerated a single time, and
 * an empty one returns before any change or event. Reads, enumeration and GetRange go straight to
 * the inner list and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;

namespace MiroNor.Collections
{
  /// <summary>
  /// A List w/ ObservableCollection functionality.
  /// </summary>
  public class ObservableList<T> : 
    IObservableList<T> // this is responsible for proper IObservableEnumerable behavior
  {
    /// <summary>
    /// Backing store; each public constructor builds a new List here, so a caller's list is never
    /// shared with it.
    /// </summary>
    private readonly List<T> _items;

    #region Ctor
    public ObservableList()
      : this(new List<T>())
    {
    }

    public ObservableList(int capacity)
      : this(new List<T>(capacity))
    {
    }

    public ObservableList(IEnumerable<T> collection)
      : this(new List<T>(collection))
    {
    }

    private ObservableList(List<T> items)
    {
      _items = items;
    }
    #endregion Ctor

    #region Observable
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Sends the count event args shared from Linq.ObservableEnumerable; the handler is read into a
    /// local so an unsubscribe between the null check and the call cannot leave a null delegate.
    /// </summary>
    private void RaiseCountChanged()
    {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, Linq.ObservableEnumerable.CountPropertyEventArgs);
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    #endregion Observable

    #region List<T>
    public T this[int index]
    {
      get { return _items[index]; }
      set
      {
        // The old value is read first so the replace event can carry both values; a bad index
        // throws here before anything changes. There is no count event, since Count is unchanged.
        T oldValue = _items[index];
        _items[index] = value;
        Linq.NotifyCollectionChangedEventHandler.RaiseReplace(CollectionChanged, this, value, oldValue, index);
      }
    }

    public int Count { get { return _items.Count; } }
    
    public bool Contains(T item)
    {
      return _items.Contains(item);
    }

    public int IndexOf(T item)
    {
      return _items.IndexOf(item);
    }

    // View into List.  No change events
    public List<T> GetRange(int index, int count)
    {
      return _items.GetRange(index, count);
    }
    #endregion List<T>

    #region List<T>.Manipulation
    // Standard void return methods, just fire change events.
    public void Clear()
    {
      // No events are raised when an empty list is cleared
      if (_items.Count == 0)
        return;

      _items.Clear();
      Linq.NotifyCollectionChangedEventHandler.RaiseReset(CollectionChanged, this);
      RaiseCountChanged();
    }

    public void Add(T item)
    {
      // Captured before Add, the old Count is the new item's index: with 3 items the new one lands
      // at index 3.
      int dstIndex = _items.Count;
      _items.Add(item);
      Linq.NotifyCollectionChangedEventHandler.RaiseAdd(CollectionChanged, this, item, dstIndex);
      RaiseCountChanged();
    }

    public void AddRange(IEnumerable<T> items)
    {
      if (items == null)
        throw new ArgumentNullException("items");

      var colItems = ToCollection(items);
      if (colItems.Count <= 0)
        return;

      int index = _items.Count;
      _items.AddRange(colItems);
      Linq.NotifyCollectionChangedEventHandler.RaiseAdd(CollectionChanged, this, colItems, index);
      RaiseCountChanged();
    }

    public void Insert(int index, T item)
    {
      _items.Insert(index, item);
      Linq.NotifyCollectionChangedEventHandler.RaiseAdd(
        CollectionChanged, this, item, index);
      RaiseCountChanged();
    }

    public void InsertRange(int index, IEnumerable<T> items)
    {
      if (items == null)
        throw new ArgumentNullException("items");

      var colItems = ToCollection(items);
      if (colItems.Count <= 0)
        return;

      _items.InsertRange(index, colItems);
      Linq.NotifyCollectionChangedEventHandler.RaiseAdd(
        CollectionChanged, this, colItems, index);
      RaiseCountChanged();
    }

    public void Move(int oldIndex, int newIndex)
    {
      // Moving to the same index returns at once, without validation or events.
      if (oldIndex == newIndex)
        return;
      if (newIndex < 0)
        throw new ArgumentOutOfRangeException("newIndex", "newIndex can not be less than 0");
      // Count is also the bound after the remove-and-reinsert, because the intermediate list holds
      // Count - 1 items and Insert accepts indexes up to that; oldIndex is checked only by the
      // indexer below.
      if (newIndex >= _items.Count)
        throw new ArgumentOutOfRangeException(
          "newIndex",
          "newIndex must be a valid index in the intermediate collection (less than current Count).");

      // Removal happens before insertion, so newIndex is the final position: moving index 1 to 3
      // in [a,b,c,d,e] gives [a,c,d,e] and then [a,c,d,b,e].
      var item = _items[oldIndex];
      _items.RemoveAt(oldIndex);
      _items.Insert(newIndex, item);
      // A move leaves Count unchanged, so only the collection event is raised.
      Linq.NotifyCollectionChangedEventHandler.RaiseMove(
        CollectionChanged, this, item, newIndex, oldIndex);
    }

    public void MoveRange(int oldIndex, int newIndex, int count)
    {
      if (oldIndex == newIndex || count == 0)
        return;
      if (newIndex < 0)
        throw new ArgumentOutOfRangeException("newIndex", "newIndex can not be less than 0");
      // The block must fit at newIndex once it is reinserted: with Count 10 and count 3, newIndex
      // can be at most 7.
      if (newIndex + count > _items.Count)
        throw new ArgumentException(
          "newIndex must be a valid index in the intermediate collection (less than current Count).",
          "newIndex");

      // The moved items are copied before removal so they can be reinserted and reported.
      var items = _items.GetRange(oldIndex, count);
      _items.RemoveRange(oldIndex, count);
      _items.InsertRange(newIndex, items);
      Linq.NotifyCollectionChangedEventHandler.RaiseMove(
        CollectionChanged, this, items, newIndex, oldIndex);
    }

    public bool Remove(T item)
    {
      // Only the first item equal by the list's default equality is removed; returns false with no
      // events if none matches.
      var index = _items.IndexOf(item);
      if (index == -1)
        return false;
      _items.RemoveAt(index);
      Linq.NotifyCollectionChangedEventHandler.RaiseRemove(CollectionChanged, this, item, index);
      RaiseCountChanged();
      return true;
    }

    public void RemoveAt(int index)
    {
      var item = _items[index];
      _items.RemoveAt(index);
      Linq.NotifyCollectionChangedEventHandler.RaiseRemove(
        CollectionChanged, this, item, index);
      RaiseCountChanged();
    }

    public void RemoveRange(int index, int count)
    {
      if (count == 0)
        return;
      // The removed items are copied only when someone listens, since the event is their only use;
      // the count event is raised either way.
      bool raiseChanged = this.CollectionChanged != null;

      var items = (raiseChanged) ? _items.GetRange(index, count) : null;
      _items.RemoveRange(index, count);

      if (raiseChanged)
      {
        Linq.NotifyCollectionChangedEventHandler. RaiseRemove(
          CollectionChanged, this, items, index);
      }
      RaiseCountChanged();
    }

    public void ReplaceRange(int index, int count, IEnumerable<T> items)
    {
      if (items == null)
        throw new ArgumentNullException("items");
      // A zero-count replace is a pure insert and an empty replacement a pure removal, so these
      // delegate and raise add or remove events instead of a replace.
      if (count == 0)
      {
        InsertRange(index, items);
        return;
      }

      var colItems = ToCollection(items);
      if (colItems.Count <= 0)
      {
        RemoveRange(index, count);
        return;
      }

      bool raiseChanged = this.CollectionChanged != null;

      var oldItems = (raiseChanged) ? _items.GetRange(index, count) : null;

      _items.RemoveRange(index, count);
      _items.InsertRange(index, colItems);

      if (raiseChanged)
      {
        Linq.NotifyCollectionChangedEventHandler.RaiseReplace(
          CollectionChanged, this, colItems, oldItems, index);
      }
      // Count changes only when the sizes differ: replacing 2 items with 3 raises the count event,
      // replacing 2 with 2 does not.
      if (count != colItems.Count)
        RaiseCountChanged();
    }
    #endregion List<T>.Manip

    #region IList<T>
    public void CopyTo(T[] array, int arrayIndex)
    {
      _items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
      return _items.GetEnumerator();
    }
    #endregion IList<T>

    #region Observable
    // Static methods
    private static ICollection<T> ToCollection(IEnumerable<T> items)
    {
      // Reuses the argument when it already is an ICollection<T>, otherwise copies it once into a
      // List.
      return (items as ICollection<T>) ?? new List<T>(items);
    }
    #endregion Observable

    #region Explicit ICollection<T>
    bool ICollection<T>.IsReadOnly { get { return false; } }
    #endregion Explicit ICollection<T>

    #region Explicit IEnumerable
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion Explicit IEnumerable
  }
}
