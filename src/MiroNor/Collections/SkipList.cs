/*
 * Keeps a sequence in a skip list whose links record how many positions they skip, so items can be
 * reached by index or through a caller-supplied ordering delegate. Both searches descend from the
 * top level and record, for each level, the last node before the target. InsertAfter and Remove
 * then splice using that array and fix the distances. Nodes can report their own index by
 * following their highest links to the shared Tail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MiroNor.Test;

namespace MiroNor.Collections {
	public sealed class SkipList<T>: IEnumerable<T>, IHasInvariants {
		#region Fields

		private static readonly XorshiftRandom Random = new XorshiftRandom();
		internal const int MaxHeight = 16;
		private readonly SkipListNode<T> _head;
		private int _count;
		private int _height;

		#endregion

		public SkipList() {
			_head = SkipListNode<T>.CreateHead(this);
		}

		/// <summary>
		/// The head counts as position -1, so the distances along any level from head to Tail,
		/// minus one, must equal the count. For example, an empty list has one head-to-Tail link of
		/// distance 1.
		/// </summary>
		void IHasInvariants.CheckInvariants(Invariant invariant) {
			for (var i = 0; i < MaxHeight; i++) {
				var count = -1;
				var node = _head;
				while (node != SkipListNode<T>.Tail) {
					count += node.Links[i].Distance;
					node = node.Links[i].NextNode;
				}
				invariant("total Distance equals Count", count == _count);
			}
		}

		public SkipListNode<T> this[int index] {
			get {
				if (index < 0 || _count <= index) {
					throw new ArgumentOutOfRangeException(nameof(index));
				}
				return GetNodePerLevel(index)[0];
			}
		}

		public int Count => _count;

		/// <summary>
		/// Recurses along the node's top link to Tail, which is at position _count, and subtracts
		/// each distance on the way back. For example, with 7 items, a top link to Tail of distance
		/// 2 gives 7 - 2 = 5.
		/// </summary>
		internal int GetIndex(SkipListNode<T> node) {
			if (node == SkipListNode<T>.Tail) {
				return _count;
			}
			var links = node.Links;
			var link = links[links.Length - 1];
			return GetIndex(link.NextNode) - link.Distance;
		}

		#region Public methods
		/// <summary>
		/// The finder must return a negative value for values before the target, zero on a match
		/// and a positive value after it, consistent with the list's order. index receives the
		/// position of the first value not before the target.
		/// </summary>
		public SkipListNode<T> BinarySearch(Finder finder, out int index) {
			if (finder == null) {
				throw new ArgumentNullException(nameof(finder));
			}

			bool foundExactMatch;
			var nodes = GetNodePerLevel(finder, out index, out foundExactMatch);
			if (!foundExactMatch) {
				return null;
			}
			return nodes[0].Next;
		}

		public SkipListNode<T> Add(T value) {
			return Insert(_count, value);
		}
		public SkipListNode<T> Insert(int index, T value) {
			if (index < 0 || _count < index) {
				throw new ArgumentOutOfRangeException(nameof(index));
			}


			// nodes[0] is the item just before the new position, or the head when index is 0.
			var nodes = GetNodePerLevel(index - 1);
			return InsertAfter(nodes, value);
		}
		/// <summary>
		/// Inserts ahead of the first value not before the target, so the new value precedes
		/// existing equal values.
		/// </summary>
		public SkipListNode<T> Insert(T value, Finder finder, out int index) {
			bool foundExactMatch;
			var nodes = GetNodePerLevel(finder, out index, out foundExactMatch);
			return InsertAfter(nodes, value);
		}
		private SkipListNode<T> InsertAfter(SkipListNode<T>[] nodes, T value) {
			var height = RandomHeight();
			// Links above the new node's height now span one more item.
			for (var i = height; i < nodes.Length; i++) {
				nodes[i].Links[i].Distance++;
			}
			var links = new Link[height];
			var newNode = new SkipListNode<T>(this, links, value);
			// sumDist carries over between levels. At level i it holds the distance from the new
			// node to that level's next node, minus one, and it grows by adding the level i-1 hops
			// from where the previous level stopped.
			var sumDist = 0;
			links[0] = new Link(nodes[0].Next, 1);
			nodes[0].Links[0].NextNode = newNode;
			for (var i = 1; i < height; i++) {
				var nextNode = nodes[i].Links[i].NextNode;
				var newN = newNode.Links[i - 1].NextNode;
				while (newN != nextNode) {
					sumDist += newN.Links[i - 1].Distance;
					newN = newN.Links[i - 1].NextNode;
				}
				links[i] = new Link(nextNode, sumDist + 1);
				nodes[i].Links[i].NextNode = newNode;
				// The old span plus one, minus the new node's span of sumDist + 1. For example, a
				// span of 3 with sumDist 1 leaves 2 here and 2 on the new link, for a total of 4.
				nodes[i].Links[i].Distance -= sumDist;
			}
			_count++;
			return newNode;
		}

		public SkipListNode<T> RemoveAt(int index) {
			if (index < 0 || _count <= index) {
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			var nodes = GetNodePerLevel(index - 1);
			return Remove(nodes);
		}
		public bool Remove(Finder finder, out T value, out int index) {

			bool foundExactMatch;
			var nodes = GetNodePerLevel(finder, out index, out foundExactMatch);
			if (foundExactMatch) {
				value = Remove(nodes);
				return true;
			} else {
				value = default(T);
				return false;
			}
		}
		/// <summary>
		/// Levels above the removed node's height lose one item. At each level it reaches, the
		/// predecessor takes over its outgoing link, and the two distances are merged less one.
		/// </summary>
		private SkipListNode<T> Remove(SkipListNode<T>[] nodes) {
			var removedNode = nodes[0].Next;
			var height = removedNode.Links.Length;
			for (var i = height; i < nodes.Length; i++) {
				nodes[i].Links[i].Distance--;
			}
			for (var i = 0; i < height; i++) {
				nodes[i].Links[i].NextNode = removedNode.Links[i].NextNode;
				nodes[i].Links[i].Distance += removedNode.Links[i].Distance - 1;
			}
			_count--;
			removedNode.MarkRemoved();
			return removedNode;
		}

		public void Clear() {
			var links = _head.Links;
			for (var i = 0; i < links.Length; i++) {
				links[i] = Link.ToTail;
			}
			_count = 0;
			_height = 0;
		}
		#endregion

		/// <summary>
		/// The height is one plus the count of consecutive low-order one bits of a random number. A
		/// result above the current maximum is cut to one more than that maximum, and a result of
		/// MaxHeight or more returns MaxHeight.
		/// </summary>
		private int RandomHeight() {
			var random = Random.Next();
			var height = 1;
			for (; ; random >>= 1) {
				if ((random & 1) == 1) {
					height++;
				} else break;
			}
			if (height <= _height) {
				return height;
			} else if (height >= MaxHeight) {
				return MaxHeight;
			}
			_height++;
			return _height;
		}

		#region 探索
		/// <summary>
		/// Turns the index into a distance from the head, then at each level advances while the
		/// next link does not overshoot. Tail's int.MaxValue distance stops the walk before it. For
		/// example, index 0 becomes 1, the head's level-0 link of distance 1 is taken, and so
		/// nodes[0] is the first item.
		/// </summary>
		private SkipListNode<T>[] GetNodePerLevel(int index) {
			index++;
			var nodes = new SkipListNode<T>[MaxHeight];
			var node = _head;
			for (var i = 15; i >= 0;) {
				var link = node.Links[i];
				if (link.Distance > index) {
					nodes[i] = node;
					i--;
				} else {
					index -= link.Distance;
					node = link.NextNode;
				}
			}
			return nodes;
		}
		/// <summary>
		/// Advances while the finder puts the next value before the target, treating Tail as after
		/// everything. index adds up the distances taken and ends at the position of nodes[0].Next,
		/// which is the node the final level-0 comparison checked.
		/// </summary>
		private SkipListNode<T>[] GetNodePerLevel(Finder finder, out int index, out bool foundExactMatch) {
			var nodes = new SkipListNode<T>[MaxHeight];
			var node = _head;
			index = 0;
			var result = 1;
			for (var i = 15; i >= 0;) {
				var next = node.Links[i].NextNode;
				result = next == SkipListNode<T>.Tail ? 1 : finder(next.Value);
				if (result >= 0) {
					nodes[i] = node;
					i--;
				} else {
					index += node.Links[i].Distance;
					node = next;
				}
			}
			foundExactMatch = result == 0;
			return nodes;
		}
		#endregion

		public IEnumerator<T> GetEnumerator() {
			for (var node = _head.Next; node != SkipListNode<T>.Tail; node = node.Next) {
				yield return node.Value;
			}

		}

		#region
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public delegate int Finder(T value);

		/// <summary>
		/// A Link is a struct, so distance edits go through the Links array element in place; a
		/// local copy would change nothing.
		/// </summary>
		internal struct Link {
			public SkipListNode<T> NextNode;
			public int Distance;
			public Link(SkipListNode<T> nextNode, int distance) {
				NextNode = nextNode;
				Distance = distance;
			}

			public static Link ToTail => new Link(SkipListNode<T>.Tail, 1);
		}
		#endregion

	}
	public sealed class SkipListNode<T> {
		#region Fields
		internal readonly SkipList<T>.Link[] Links;
		private SkipList<T> _list;
		private T _value;
		#endregion

		private SkipListNode(SkipList<T>.Link[] links) {
			if (links == null) {
				throw new ArgumentNullException(nameof(links));
			}
			Links = links;
		}

		internal SkipListNode(SkipList<T> list, SkipList<T>.Link[] links, T value) {
			if (list == null) {
				throw new ArgumentNullException(nameof(list));
			}
			if (links == null) {
				throw new ArgumentNullException(nameof(links));
			}
			_list = list;
			Links = links;
			_value = value;
		}

		public T Value {
			get { return _value; }
			set { _value = value; }
		}

		public int GetIndex() {
			if (this == Tail) {
				throw new InvalidOperationException("can't calculate index of Tail node. ");
			}
			if (_list == null) {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}
				throw new InvalidOperationException("can't calculate index of removed node.");
			}
			return _list.GetIndex(this);
		}

		internal SkipListNode<T> Next => Links[0].NextNode;

		internal void MarkRemoved() {
			_list = null;
		}

		public static implicit operator T(SkipListNode<T> node) {
			return node._value;
		}
		/// <summary>
		/// Every list with the same T shares this one sentinel. Its int.MaxValue distances keep
		/// index searches from stepping past it.
		/// </summary>
		internal static readonly SkipListNode<T> Tail =
			new SkipListNode<T>(Enumerable.Repeat(new SkipList<T>.Link(null, int.MaxValue), SkipList<T>.MaxHeight).ToArray());
		internal static SkipListNode<T> CreateHead(SkipList<T> list) {
			return new SkipListNode<T>(list, Enumerable.Repeat(SkipList<T>.Link.ToTail, SkipList<T>.MaxHeight).ToArray(), default(T));
		}
	}
}
