/*
 * Base for derived observable sequences that build their result list lazily from a source. The
 * first read of Count, the indexer or the enumerator, or the first subscription to either event,
 * runs the subclass's Initialize. Initialize fills the list through the protected mutators without
 * raising events. After that, source changes arrive through the listener base, and the insert,
 * remove and replace mutators update the list, then raise CollectionChanged and, when the size
 * changes, a Count PropertyChanged. A source reset clears everything and returns to the unbuilt
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
  public abstract class ObservableEnumerableBase<TSource, TResult>
    : CollectionChangedListenerBase<TSource>, IObservableEnumerable<TResult>, IHasInvariants
  {
    private readonly List<TResult> _values = new List<TResult>();
    internal readonly IObservableEnumerable<TSource> Source;
    /// <summary>
    /// True only while Initialize runs; mutators use it to suppress events, and TryInitialize uses
    /// it to stop reentry when Initialize reads this object.
    /// </summary>
    private bool _isInitializing;

    protected ObservableEnumerableBase(IObservableEnumerable<TSource> source)
      : base(source)
    {
      Source = source;
    }

    internal virtual void CheckInvariants(Invariant invariant)
    {
      invariant.Invoke("shouldn't still be marked as initializing", !_isInitializing);
    }

    public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged
    {
      add
      {
        TryInitialize();
        // The lock guards only the handler fields during subscription; list mutations are not done
        // under it.
        lock (_values)
          _collectionChanged += value;
      }
      remove
      {
        lock (_values)
          _collectionChanged -= value;
      }
    }
    private System.Collections.Specialized.NotifyCollectionChangedEventHandler _collectionChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        TryInitialize();
        lock (_values)
          _propertyChanged += value;
      }
      remove
      {
        lock (_values)
          _propertyChanged -= value;
      }
    }
    private PropertyChangedEventHandler _propertyChanged;

    private void RaiseCountChanged()
    {
      var handler = _propertyChanged;
      if (handler != null)
        handler(this, ObservableEnumerable.CountPropertyEventArgs);
    }

    public TResult this[int index]
    {
      get
      {
        TryInitialize();
        return _values[index];
      }
    }

    public virtual int Count
    {
      get
      {
        TryInitialize();
        return _values.Count;
      }
    }

    protected bool IsInitialized { get; private set; }

    protected sealed override bool IgnoreChanges
    {
      // Until the first build, source changes are reported as ignorable, since Initialize reads
      // the full source anyway.
      get { return !IsInitialized; }
    }

    protected sealed override void OnSourceReset()
    {
      _values.Clear();

      Clear();

      // With no subscribers, rebuilding is deferred to the next read; with subscribers, it happens
      // now so they receive a reset describing the rebuilt contents.
      IsInitialized = false;

      if (_collectionChanged == null && _propertyChanged == null)
        return;

      // raise the reset right away
      TryInitialize();

      _collectionChanged.RaiseReset(this);
      RaiseCountChanged();
    }

    protected abstract void Clear();
    protected abstract void Initialize();

    /// <summary>
    /// Returns at once if already built or mid-build, so reads inside Initialize see the partial
    /// list instead of recursing.
    /// </summary>
    protected void TryInitialize()
    {
      if (IsInitialized || _isInitializing)
        return;

      _isInitializing = true;

      Initialize();

      _isInitializing = false;
      IsInitialized = true;
    }

    protected void Add(TResult value)
    {
      Insert(_values.Count, value);
    }

    protected void AddRange(List<TResult> newValues)
    {
      InsertRange(_values.Count, newValues);
    }

    protected void Insert(int index, TResult newValue)
    {
      _values.Insert(index, newValue);

      // Items added during Initialize are part of the initial state, so no per-item events are
      // raised for them.
      if (_isInitializing)
        return;

      _collectionChanged.RaiseAdd(this, newValue, index);
      RaiseCountChanged();
    }

    protected void InsertRange(int index, List<TResult> newValues)
    {
      if (newValues.Count == 0)
        return;

      _values.InsertRange(index, newValues);

      if (_isInitializing)
        return;

      _collectionChanged.RaiseAdd(this, newValues, index);
      RaiseCountChanged();
    }

    protected void RemoveAt(int index)
    {
      var oldValue = _values[index];
      _values.RemoveAt(index);

      if (_isInitializing)
        return;

      _collectionChanged.RaiseRemove(this, oldValue, index);
      RaiseCountChanged();
    }

    protected void RemoveRange(int startIndex, int count)
    {
      if (count == 0)
        return;

      var oldValues = _values.GetRange(startIndex, count);
      _values.RemoveRange(startIndex, count);

      if (_isInitializing)
        return;

      _collectionChanged.RaiseRemove(this, oldValues, startIndex);
      RaiseCountChanged();
    }

    protected void Replace(int index, TResult newValue)
    {
      var oldValue = _values[index];
      _values[index] = newValue;

      if (_isInitializing)
        return;

      _collectionChanged.RaiseReplace(this, newValue, oldValue, index);
    }

    protected void ReplaceRange(int startIndex, int count, List<TResult> newValues)
    {
      if (count == 0 && newValues.Count == 0)
        return;

      var oldValues = _values.GetRange(startIndex, count);

      _values.RemoveRange(startIndex, count);
      _values.InsertRange(startIndex, newValues);

      if (_isInitializing)
        return;

      _collectionChanged.RaiseReplace(this, newValues, oldValues, startIndex);
      
      // Count changes only when the sizes differ: replacing 2 items with 3 raises it, replacing 2
      // with 2 does not.
      if (count != newValues.Count)
        RaiseCountChanged();
    }

    protected void Move(int oldIndex, int newIndex)
    {
      if (oldIndex == newIndex)
        return;

      var value = _values[oldIndex];
      _values.RemoveAt(oldIndex);
      // Inserting at newIndex after the removal leaves the item at newIndex in the final list.
      _values.Insert(newIndex, value);

      _collectionChanged.RaiseMove(this, value, newIndex, oldIndex);
    }

    protected void MoveRange(int oldIndex, int newIndex, int count)
    {
      // A zero-length move or one to the same index changes nothing and raises no event.
      if (count == 0 || oldIndex == newIndex)
        return;

      var values = _values.GetRange(oldIndex, count);

      _values.RemoveRange(oldIndex, count);
      _values.InsertRange(newIndex, values);

      _collectionChanged.RaiseMove(this, values, newIndex, oldIndex);
    }

    public IEnumerator<TResult> GetEnumerator()
    {
      TryInitialize();
      return _values.GetEnumerator();
    }

    #region Explicit Interfaces

    [DebuggerStepThrough]
    void IHasInvariants.CheckInvariants(Invariant invariant)
    {
      // Invariants are checked only once built, since an unbuilt instance holds no values to
      // compare.
      if (IsInitialized)
        CheckInvariants(invariant);
    }

    [DebuggerStepThrough]
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion
  }
}
