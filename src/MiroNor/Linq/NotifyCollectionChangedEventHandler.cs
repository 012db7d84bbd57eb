using System.Collections;
using System.Collections.Specialized;
using System.Linq;

namespace MiroNor.Linq
{
	/// <summary>
	///     Raises <see cref="System.Collections.Specialized.NotifyCollectionChangedEventHandler" /> events with the
	///     matching event args. A null handler is ignored.
	/// </summary>
	public static class NotifyCollectionChangedEventHandler
	{
		/// <summary>
		///     Raises <paramref name="e" /> with <paramref name="sender" /> as sender.
		/// </summary>
		public static void Raise(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, NotifyCollectionChangedEventArgs e)
		{
			// A null handler means nothing is raised. The handler is a parameter, so unsubscribing
			// from the event during the call does not null it here.
			handler?.Invoke(sender, e);
		}

		/// <summary>
		///     Raises an Add of one item at <paramref name="index" />.
		/// </summary>
		public static void RaiseAdd(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, object newItem, int index)
		{
			// Overloads are picked by static type. An argument typed as IEnumerable, a string
			// included, binds to the several-items overload and is split into elements.
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, index));
		}

		/// <summary>
		///     Raises an Add of several items starting at <paramref name="index" />.
		/// </summary>
		public static void RaiseAdd(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, IEnumerable newItems, int index)
		{
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ToList(newItems), index));
		}

		/// <summary>
		///     Raises a Remove of one item that was at <paramref name="index" />.
		/// </summary>
		public static void RaiseRemove(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, object oldItem, int index)
		{
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, index));
		}

		/// <summary>
		///     Raises a Remove of several items that started at <paramref name="index" />.
		/// </summary>
		public static void RaiseRemove(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, IEnumerable oldItems, int index)
		{
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, ToList(oldItems), index));
		}

		/// <summary>
		///     Raises a Replace of one item at <paramref name="index" />.
		/// </summary>
		public static void RaiseReplace(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, object newItem, object oldItem, int index)
		{
			// Replace args take the new item before the old, in the same order as this method's
			// parameters.
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
		}

		/// <summary>
		///     Raises a Replace of several items starting at <paramref name="index" />.
		/// </summary>
		public static void RaiseReplace(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, IEnumerable newItems, IEnumerable oldItems, int index)
		{
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, ToList(newItems), ToList(oldItems), index));
		}

		/// <summary>
		///     Raises a Move of one item from <paramref name="oldIndex" /> to <paramref name="newIndex" />.
		/// </summary>
		public static void RaiseMove(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, object item, int newIndex, int oldIndex)
		{
			// newIndex comes before oldIndex, as in the NotifyCollectionChangedEventArgs
			// constructor. Swapping them reports the move backwards.
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
		}

		/// <summary>
		///     Raises a Move of several items from <paramref name="oldIndex" /> to <paramref name="newIndex" />.
		/// </summary>
		public static void RaiseMove(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender, IEnumerable items, int newIndex, int oldIndex)
		{
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, ToList(items), newIndex, oldIndex));
		}

		/// <summary>
		///     Raises a Reset.
		/// </summary>
		public static void RaiseReset(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler, object sender)
		{
			// Reset carries no items and no index, so handlers have to read the whole collection
			// again.
			handler?.Invoke(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// An IList is passed on as it is. Any other sequence is copied once into a
		/// List&lt;object&gt;, so the args hold a snapshot and the sequence is enumerated only
		/// once. A null sequence throws in Cast.
		/// </summary>
		private static IList ToList(IEnumerable items)
		{
			return items as IList ?? items.Cast<object>().ToList();
		}
	}
}
