/*
 * Maintains a live grouping of a source by key, as a list of groupings ordered by each key's first
 * occurrence in the source, with each grouping holding its elements in source order. Three skip
 * lists tie positions together: one node per source item pointing at its grouping, a per-grouping
 * list of those nodes, and a list mirroring this collection's order that gives each grouping's
 * current index. Source inserts and removals update these and move a grouping only when its first
 * occurrence shifts. Groupings stay in the key dictionary when emptied, so references handed out
 * earlier keep receiving later items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Test;

namespace MiroNor.Linq
{
  public sealed class ObservableEnumerableGroupBy<TSource, TKey, TElement> : ObservableEnumerableBase<TSource, IObservableGrouping<TKey, TElement>>, IObservableLookup<TKey, TElement>
  {
    private readonly Func<TSource, TKey> _keySelector;
    private readonly Func<TSource, TElement> _elementSelector;
    private readonly IEqualityComparer<TKey> _comparer;
    /// <summary>
    /// Holds a grouping for every key seen or requested through the key indexer, including empty
    /// ones.
    /// </summary>
    private readonly Dictionary<WrapperStruct<TKey>, Grouping> _valueToGrouping;
    /// <summary>
    /// One node per source item, in source order; a node's GetIndex is that item's current source
    /// index, and its value is the item's grouping.
    /// </summary>
    private readonly SkipList<Grouping> _sourceIndexToGrouping = new SkipList<Grouping>();
    // Must be ordered by the minimum Grouping.SourceIndexNodes value
    private readonly SkipList<Grouping> _valueIndexToGrouping = new SkipList<Grouping>();

    internal ObservableEnumerableGroupBy(IObservableEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer = null)
      : base(source)
    {
      _keySelector = keySelector;
      _elementSelector = elementSelector;
      _comparer = comparer;
      _valueToGrouping = new Dictionary<WrapperStruct<TKey>, Grouping>(new WrapperStructEqualityComparer<TKey>(comparer));
    }

    internal override void CheckInvariants(Invariant invariant)
    {
      base.CheckInvariants(invariant);

      invariant.Invoke(
        "Count == _valueToGrouping.Count",
        Count == _valueToGrouping.Values.Count(v => v.Count > 0));

      invariant.Invoke(
        "Values equals Source.GroupBy(_comparer)",
        Source.GroupBy(_keySelector, _elementSelector, _comparer).SequenceEqual(this, new GroupingEqualityComparer<TKey, TElement>()));

      invariant.Invoke(
        "_sourceIndexToGrouping should not contain an empty list",
        _sourceIndexToGrouping.All(grouping => grouping.SourceIndexNodes.Count != 0));
    }

    protected override void OnSourceAdd(int sourceIndex, TSource newSourceValue)
    {
      // An empty grouping is treated as new, since it must be put back into the collection.
      var kvp = new KeyValuePair<TKey, TElement>(_keySelector(newSourceValue), _elementSelector(newSourceValue));
      Grouping existingGrouping;
      if (_valueToGrouping.TryGetValue(kvp.Key, out existingGrouping)
        && existingGrouping.Count > 0)
      {
        InsertDuplicateValue(sourceIndex, kvp, existingGrouping);
      }
      else
      {
        InsertNewValue(sourceIndex, kvp, existingGrouping);
      }
    }

    private void InsertDuplicateValue(int sourceIndex, KeyValuePair<TKey, TElement> kvp, Grouping grouping)
    {
      var sourceIndexNode = _sourceIndexToGrouping.Insert(sourceIndex, grouping);

      // Appending at the source's end cannot change the grouping's first occurrence, so the
      // element simply goes last.
      if (sourceIndex == Source.Count - 1)
      {
        grouping.SourceIndexNodes.Add(sourceIndexNode);
        grouping.Add(kvp);
      }
      else
      {
        int collectionIndex;
        if (sourceIndex == 0)
        {
          collectionIndex = 0;
          grouping.SourceIndexNodes.Insert(0, sourceIndexNode);
        }
        else
          grouping.SourceIndexNodes.Insert(sourceIndexNode, current => current.GetIndex() - sourceIndex, out collectionIndex);

        grouping.Insert(collectionIndex, kvp);

        // Only an element that became the grouping's first changes its first occurrence and so its
        // place in the collection.
        if (collectionIndex > 0)
          return;

        var groupingOldIndex = grouping.ValueIndexNode.GetIndex();
        if (groupingOldIndex == 0)
          return;

        int groupingNewIndex;
        // Locates the grouping's position among the others by their first source index. Example:
        // groupings [B, A] from keys [B, A]; inserting a key-A item at 0 gives [A, B, A], so A
        // moves from index 1 to 0.
        _valueIndexToGrouping.BinarySearch(current => current.SourceIndexNodes[0].Value.GetIndex() - sourceIndex, out groupingNewIndex);

        if (groupingOldIndex == groupingNewIndex)
          return;

        // The grouping is removed and reinserted in both the index list and this collection so the
        // two keep the same order.
        _valueIndexToGrouping.RemoveAt(groupingOldIndex);
        RemoveAt(groupingOldIndex);

        grouping.ValueIndexNode = _valueIndexToGrouping.Insert(groupingNewIndex, grouping);
        Insert(groupingNewIndex, grouping);
      }
    }

    private void InsertNewValue(int sourceIndex, KeyValuePair<TKey, TElement> kvp, Grouping grouping = null)
    {
      // A null grouping means the key is unseen; otherwise an empty grouping is reused so its
      // existing holders see it fill again.
      if (grouping == null)
      {
        grouping = new Grouping(kvp.Key);
        _valueToGrouping[kvp.Key] = grouping;
      }

      grouping.Add(kvp);

      var sourceIndexNode = _sourceIndexToGrouping.Insert(sourceIndex, grouping);
      grouping.SourceIndexNodes.Add(sourceIndexNode);

      int groupingIndex;
      if (sourceIndex == 0)
      {
        groupingIndex = 0;

        grouping.ValueIndexNode = _valueIndexToGrouping.Insert(0, grouping);
      }
      else if (sourceIndex == Source.Count - 1)
      {
        // An item appended at the source's end whose key has no items is a first occurrence later
        // than all others, so the grouping goes last.
        groupingIndex = Count;

        grouping.ValueIndexNode = _valueIndexToGrouping.Add(grouping);
      }
      else
        grouping.ValueIndexNode = _valueIndexToGrouping.Insert(grouping, current => current.SourceIndexNodes[0].Value.GetIndex() - sourceIndex, out groupingIndex);

      Insert(groupingIndex, grouping);
    }

    protected override void OnSourceRemove(int sourceIndex)
    {
      var sourceIndexNode = _sourceIndexToGrouping.RemoveAt(sourceIndex);

      // If this was the grouping's only item, the grouping leaves the collection; otherwise only
      // its element is removed.
      if (sourceIndexNode.Value.SourceIndexNodes.Count == 1)
      {
        // RemoveValue
        RemoveUniqueValue(sourceIndexNode);
      }
      else
      {
        // RemoveValueKeepKey
        RemoveDuplicateValue(sourceIndex, sourceIndexNode);
      }
    }

    private void RemoveUniqueValue(SkipListNode<Grouping> sourceIndexNode)
    {
      var grouping = sourceIndexNode.Value;
      var groupingOldIndex = grouping.ValueIndexNode.GetIndex();
      _valueIndexToGrouping.RemoveAt(groupingOldIndex);

      // The emptied grouping stays in the key dictionary so it can be refilled.
      grouping.ValueIndexNode = null;
      grouping.SourceIndexNodes.Clear();
      grouping.RemoveAt(0);

      RemoveAt(groupingOldIndex);
    }

    private void RemoveDuplicateValue(int sourceIndex, SkipListNode<Grouping> sourceIndexNode)
    {
      var grouping = sourceIndexNode.Value;

      SkipListNode<Grouping> collectionItemNode;
      int collectionIndex;
      // Matches the removed node by identity and otherwise steers the search by current source
      // index; collectionIndex is the element's position within the grouping.
      grouping.SourceIndexNodes.Remove(current => current == sourceIndexNode ? 0 : current.GetIndex() - sourceIndex, out collectionItemNode, out collectionIndex);

      grouping.RemoveAt(collectionIndex);

      if (collectionIndex > 0)
        return;

      int oldGroupingIndex = grouping.ValueIndexNode.GetIndex();
      // The last grouping could only move later, and there is nothing after it.
      if (oldGroupingIndex == Count - 1)
        return;

      int nextEqualValueSourceIndex = grouping.SourceIndexNodes[0].Value.GetIndex();
      // The removed item was immediately followed by the next one with this key, which now sits at
      // the same index, so no other grouping can fall in between.
      if (nextEqualValueSourceIndex == sourceIndex)
        return;

      _valueIndexToGrouping.RemoveAt(oldGroupingIndex);
      int newGroupingIndex;
      // Example: keys [A, B, A]; removing index 0 leaves [B, A], A's next index is 1, and A moves
      // after B.
      _valueIndexToGrouping.BinarySearch(current => current.SourceIndexNodes[0].Value.GetIndex() - nextEqualValueSourceIndex, out newGroupingIndex);
      grouping.ValueIndexNode = _valueIndexToGrouping.Insert(newGroupingIndex, grouping);

      if (oldGroupingIndex == newGroupingIndex)
        return;
      
      RemoveAt(oldGroupingIndex);
      Insert(newGroupingIndex, grouping);
    }

    protected override void Clear()
    {
      // Groupings are emptied rather than dropped, so references obtained earlier remain valid
      // across a source reset.
      foreach (var grouping in _valueToGrouping.Values)
        grouping.Clear();

      _sourceIndexToGrouping.Clear();
      _valueIndexToGrouping.Clear();
    }

    protected override void Initialize()
    {
      foreach (var value in Source)
      {
        var key = _keySelector(value);
        var element = _elementSelector(value);

        // Add new grouping if key not already used
        Grouping grouping;
        if (!_valueToGrouping.TryGetValue(key, out grouping))
        {
          grouping = new Grouping(key);
          _valueToGrouping[key] = grouping;

          // Walking the source from the start appends groupings in order of their key's first
          // occurrence; Add raises no events here since the build is in progress.
          grouping.ValueIndexNode = _valueIndexToGrouping.Add(grouping);
          Add(grouping);
        }
        else if (grouping.Count == 0)
        {
          // An existing but empty grouping, left by Clear or created by the key indexer, rejoins
          // the list the same way.
          grouping.ValueIndexNode = _valueIndexToGrouping.Add(grouping);
          Add(grouping);
        }

        grouping.Add(new KeyValuePair<TKey, TElement>(key, element));

        // add grouping to list of groupings for sourceIndex
        var sourceIndexNode = _sourceIndexToGrouping.Add(grouping);
        grouping.SourceIndexNodes.Add(sourceIndexNode);
      }
    }

    public IObservableGrouping<TKey, TElement> this[TKey key]
    {
      get
      {
        TryInitialize();

        // Create grouping if not already seen
        Grouping grouping;
        // A missing key gets an empty grouping that is not added to the collection; it joins once
        // a source item with that key arrives.
        if (!_valueToGrouping.TryGetValue(key, out grouping))
        {
          grouping = new Grouping(key);
          _valueToGrouping[key] = grouping;
        }

        return grouping;
      }
    }

    public bool Contains(TKey key)
    {
      TryInitialize();

      Grouping grouping;
      return _valueToGrouping.TryGetValue(key, out grouping)  // seen if there is an associated grouping 
        && grouping.Count > 0;                                // and there are one or more elements in grouping
    }

    public bool TryGet(TKey key, out IObservableGrouping<TKey, TElement> grouping)
    {
      TryInitialize();

      Grouping value;
      // Unlike Contains, this reports true for an empty grouping still held in the dictionary.
      bool contains = _valueToGrouping.TryGetValue(key, out value);
      grouping = value;
      return contains;
    }

    #region Explicit Interfaces

    IEnumerable<TElement> ILookup<TKey, TElement>.this[TKey key]
    {
      get { return this[key]; }
    }

    IEnumerator<IGrouping<TKey, TElement>> IEnumerable<IGrouping<TKey, TElement>>.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Exposes one key's elements as an observable sequence projected from stored key/element
    /// pairs; its Key follows the key of its first pair, which can differ from the first key under
    /// a custom comparer.
    /// </summary>
    public sealed class Grouping : IObservableGrouping<TKey, TElement>
    {
      internal readonly SkipList<SkipListNode<Grouping>> SourceIndexNodes = new SkipList<SkipListNode<Grouping>>();
      internal SkipListNode<Grouping> ValueIndexNode;

      private readonly IObservableEnumerable<TElement> _elements;
      private readonly ObservableCollection<KeyValuePair<TKey,TElement>> _kvps = new ObservableCollection<KeyValuePair<TKey, TElement>>();
      private TKey _key;

      internal Grouping(TKey key)
      {
        _key = key;
        _elements = _kvps.AsObservableEnumerable().Select(kvp => kvp.Value);
        // Forwards the projection's change events with this grouping as sender.
        _elements.CollectionChanged += (s, e) => NotifyCollectionChangedEventHandler.Raise(CollectionChanged, this, e);
      }

      public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
      public event PropertyChangedEventHandler PropertyChanged;
      private void RaisePropertyChanged(string propertyName)
      {
        var handler = PropertyChanged;
        if (handler != null)
          handler(this, new PropertyChangedEventArgs(propertyName));
      }

      public TElement this[int index]
      {
        [DebuggerStepThrough]
        get { return _elements[index]; }
      }

      public TKey Key
      {
        get { return _key; }
        private set
        {
          _key = value;
          RaisePropertyChanged("Key");
        }
      }

      public int Count
      {
        [DebuggerStepThrough]
        get { return _elements.Count; }
      }

      internal void Add(KeyValuePair<TKey, TElement> kvp)
      {
        _kvps.Add(kvp);

        RaisePropertyChanged("Count");
      }

      internal void Insert(int index, KeyValuePair<TKey, TElement> kvp)
      {
        _kvps.Insert(index, kvp);

        RaisePropertyChanged("Count");

        // A new first pair makes its key the grouping's Key.
        if (index == 0)
          Key = _kvps[0].Key;
      }

      internal void RemoveAt(int index)
      {
        _kvps.RemoveAt(index);

        RaisePropertyChanged("Count");

        // Removing the last remaining pair keeps the old Key.
        if (index == 0 && _kvps.Count != 0)
          Key = _kvps[0].Key;
      }

      [DebuggerStepThrough]
      public IEnumerator<TElement> GetEnumerator()
      {
        return _elements.GetEnumerator();
      }

      [DebuggerStepThrough]
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return _elements.GetEnumerator();
      }

      internal void Clear()
      {
        _kvps.Clear();

        // Dropping the index nodes detaches the grouping from the skip lists, which the outer
        // Clear empties as well.
        ValueIndexNode = null;
        SourceIndexNodes.Clear();
      }
    }

    #endregion
  }
}
