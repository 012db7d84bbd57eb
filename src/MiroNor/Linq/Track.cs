/*
 * Passes a source sequence through unchanged while keeping one helper per item, in source order,
 * in a skip list. A value change on any item's wrapper is then raised as a Replace at that item's
 * current index. Source collection changes first bring the helper list into line and are then
 * raised again as they came. Only Count property changes are passed on. The constructor runs
 * Initialize to build the helpers before subscribing to the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using MiroNor.Collections;

namespace MiroNor.Linq
{
	/// <summary>
	/// Wraps each item in this enumerable with another, observable value. If any of
	/// those values' value changes, this enumerable fires a Replace event.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	/// <typeparam name="TWrapper">The tracking wrapper type.</typeparam>
	public sealed partial class Track<T, TWrapper> : IObservableEnumerable<T>, IDisposable
		where TWrapper : IObservableValue
	{
		private readonly IObservableEnumerable<T> _source;
		private readonly Func<T, TWrapper> _selector;
		/// <summary>
		/// One helper per source item in the same order, so a node's index is the item's index.
		/// </summary>
		private readonly SkipList<WrapperHelper> _wrappers = new SkipList<WrapperHelper>();
		private readonly IDisposable _collectionChangedRegistration;
		private readonly IDisposable _propertyChangedRegistration;

		public Track(IObservableEnumerable<T> source, Func<T, TWrapper> selector)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (selector == null)
				throw new ArgumentNullException("selector");

			_source = source;
			_selector = selector;
			// The helpers are built before subscribing, so no source change is handled against a
			// partly built list.
			Initialize();

			_collectionChangedRegistration = _source.RegisterCollectionChangedWeak(OnCollectionChanged);
			_propertyChangedRegistration = _source.RegisterPropertyChangedWeak(OnPropertyChanged);
		}

		public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		
		public T this[int index]
		{
			get { return _source[index]; }
		}

		public int Count
		{
			get { return _source.Count; }
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Count changes are passed on; other property names are dropped.
			if (e.PropertyName != "Count") return;
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					OnSourceAdd(e.NewStartingIndex, e.NewItems);
					break;
				case NotifyCollectionChangedAction.Remove:
					OnSourceRemove(e.OldStartingIndex, e.OldItems);
					break;
				case NotifyCollectionChangedAction.Replace:
					// A replacement is treated as removing the old items and adding the new ones
					// at the same start index.
					OnSourceRemove(e.NewStartingIndex, e.OldItems);
					OnSourceAdd(e.NewStartingIndex, e.NewItems);
					break;
				// Other actions, such as Move and Reset, detach the old helpers and rebuild them
				// all from the source.
				default:
					foreach (var wrapper in _wrappers)
						wrapper.Deregister();
					_wrappers.Clear();
					Initialize();
					break;
			}
			// Raised only after the helper list matches the source again.
			CollectionChanged.Raise(this, e);
		}

		private void OnSourceAdd(int index, IEnumerable newItems)
		{
			foreach (T item in newItems)
			{
				CreateWrapper(index, item);
				++index;
			}
		}

		private void OnSourceRemove(int index, ICollection oldItems)
		{
			// Removes as many helpers as there are old items, all at the same index, because the
			// list closes up after each removal.
			for (int i = 0; i < oldItems.Count; i++)
				_wrappers.RemoveAt(index).Value.Deregister();
		}

		private void Initialize()
		{
			int index = 0;
			foreach (T item in _source)
			{
				CreateWrapper(index, item);
				++index;
			}
		}

		private void CreateWrapper(int index, T item)
		{
			var wrapperHelper = new WrapperHelper(this, item, _selector(item));
			// Node is stored after insertion so the helper can look up its own index later.
			wrapperHelper.Node = _wrappers.Insert(index, wrapperHelper);
		}

		private sealed partial class WrapperHelper
		{
			private readonly Track<T, TWrapper> _this;
			private readonly T _item;
			private readonly TWrapper _wrapper;
			public SkipListNode<WrapperHelper> Node;

			private void OnValueChanged(object sender, ValueChangedEventArgs valueChangedEventArgs)
			{
				// Node is null until CreateWrapper has stored it. The item is reported as both old
				// and new value, since only its wrapper's value changed.
				if (Node != null)
					_this.CollectionChanged.RaiseReplace(_this, _item, _item, Node.GetIndex());
			}

			public void Deregister()
			{
				// Detaches this helper from its wrapper's ValueChanged event.
				_wrapper.ValueChanged -= OnValueChanged;
			}
		}

		/// <summary>
		/// Enumeration, indexing and Count all read the source directly. The helpers serve only
		/// change notifications.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return _source.GetEnumerator();
		}

		[DebuggerStepThrough]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Dispose()
		{
			// Releases both source registrations made in the constructor.
			_collectionChangedRegistration.Dispose();
			_propertyChangedRegistration.Dispose();
		}
	}
}
