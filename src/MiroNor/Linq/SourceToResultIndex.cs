/*
 * Maps each source position to how many result items it yields and to where its block starts in
 * the result sequence, so entries can be inserted, removed or resized in the middle. It is an
 * indexable skip list in which each source entry is a node. Each node's link at a level records
 * the next node on that level, how many entries the link spans counting its own node, and the sum
 * of their result counts. The head spans nothing and the tail stops every search. Mutations first
 * collect the predecessor on every level with GetNodePerLevel, then fix the links that pass over
 * or split at the changed entry.
 */
using System.Collections.Generic;
using System.Linq;
using MiroNor.Test;

namespace MiroNor.Linq
{
	public sealed class SourceToResultIndex : IHasInvariants
	{
		private const int MaxHeight = 16;

		public struct ResultInfo
		{
			public readonly int Count;
			public readonly int Index;

			public ResultInfo(int count, int index)
			{
				Count = count;
				Index = index;
			}
		}

		private static readonly XorshiftRandom Random = new XorshiftRandom();

		private readonly Node _head = new Node(Enumerable.Repeat(Link.ToTail, MaxHeight).ToArray());
		private int _sourceCount;
		private int _height;

		/// <summary>
		/// On every level the spans must add up to _sourceCount, and the result counts must reach
		/// the same total on all levels.
		/// </summary>
		void IHasInvariants.CheckInvariants(Invariant invariant)
		{
			int totalResultCount = int.MinValue;
			for (int level = 0; level < MaxHeight; level++)
			{
				int levelTotalResultCount = 0;
				int levelTotalSourceCount = 0;
				Node current = _head;
				while (current != Node.Tail)
				{
					levelTotalSourceCount += current.Links[level].SourceCount;
					levelTotalResultCount += current.Links[level].ResultCount;
					current = current.Links[level].NextNode;
				}

				invariant("total SourceCount should equal _nodeCount",
					levelTotalSourceCount == _sourceCount);
				if (totalResultCount == int.MinValue)
					totalResultCount = levelTotalResultCount;
				else
					invariant("total ResultCount should be the same on all levels",
						totalResultCount == levelTotalResultCount);
			}
		}

		public ResultInfo this[int sourceIndex]
		{
			get
			{
				// sourceIndex may equal Count: the last link then reaches the tail, whose zero
				// result count gives count 0 and an index equal to the total.
				if (sourceIndex < 0 || _sourceCount < sourceIndex)
					throw new System.ArgumentOutOfRangeException("sourceIndex");

				// GetLinks collects links spanning exactly the first sourceIndex entries; their
				// result counts sum to the start index, and the node the last link reaches is
				// entry sourceIndex itself. E.g. with counts [2,0,3], sourceIndex 2 gives index
				// 2+0=2 and count 3.
				var links = GetLinks(sourceIndex - 1);
				int count = links[links.Count - 1].NextNode.Links[0].ResultCount;
				int index = links.Sum(link => link.ResultCount);
				return new ResultInfo(count, index);
			}
		}

		public int Count { get { return _sourceCount; } }

		public void Set(int sourceIndex, int resultCount)
		{
			if (sourceIndex < 0 || _sourceCount < sourceIndex)
				throw new System.ArgumentOutOfRangeException("sourceIndex");
			if (resultCount < 0)
				throw new System.ArgumentOutOfRangeException("resultCount");

			if (_sourceCount == sourceIndex)
			{
				Insert(sourceIndex, resultCount);
				return;
			}

			var nodes = GetNodePerLevel(sourceIndex);
			// nodes[i] is the node whose level-i link covers the entry, with nodes[0] the entry
			// itself, so all those links change by the same difference.
			var countIncrement = resultCount - nodes[0].Links[0].ResultCount;
			for (int i = 0; i < nodes.Length; i++)
				nodes[i].Links[i].ResultCount += countIncrement;
		}

		public void Add(int resultCount)
		{
			Insert(_sourceCount, resultCount);
		}

		public void Insert(int sourceIndex, int resultCount)
		{
			if (sourceIndex < 0 || _sourceCount < sourceIndex)
				throw new System.ArgumentOutOfRangeException("sourceIndex");
			if (resultCount < 0)
				throw new System.ArgumentOutOfRangeException("resultCount");

			// Predecessors of the new position; for sourceIndex 0 the head is the predecessor on
			// every level.
			var nodesPerLevel = GetNodePerLevel(sourceIndex - 1);

			// increment all upper links
			int level = RandomHeight();
			// Links at or above the new node's height keep passing over it, so they only grow by
			// one entry and its result count.
			for (int i = level; i < nodesPerLevel.Length; i++)
			{
				// Links is an array of structs, so these writes change the stored link in place.
				nodesPerLevel[i].Links[i].SourceCount++;
				nodesPerLevel[i].Links[i].ResultCount += resultCount;
			}

			// create new node
			var links = new Link[level];
			Node newNode = new Node(links);

			// link multi-level
			int totalSourceCount = 0;
			int totalResultCount = 0;
			links[0] = new Link(nodesPerLevel[0].Links[0].NextNode, 1, resultCount);
			nodesPerLevel[0].Links[0].NextNode = newNode;
			// Below the new height each predecessor link is split at the new node. The new link
			// spans the node plus the entries up to the old next node, found by walking the level
			// below. The predecessor keeps the rest. Totals carry over between levels because the
			// entries walked below are already inside the lower link.
			for (int i = 1; i < level; i++)
			{
				Node next = nodesPerLevel[i].Links[i].NextNode;
				Node node = newNode.Links[i - 1].NextNode;
				while (node != next)
				{
					totalSourceCount += node.Links[i - 1].SourceCount;
					totalResultCount += node.Links[i - 1].ResultCount;
					node = node.Links[i - 1].NextNode;
				}

				links[i] = new Link(next, totalSourceCount + 1, totalResultCount + resultCount);
				nodesPerLevel[i].Links[i].NextNode = newNode;
				nodesPerLevel[i].Links[i].SourceCount -= totalSourceCount;
				nodesPerLevel[i].Links[i].ResultCount -= totalResultCount;
			}

			_sourceCount++;
		}

		public void Increment(int sourceIndex, int resultCountIncrement)
		{
			if (sourceIndex < 0 || _sourceCount <= sourceIndex)
				throw new System.ArgumentOutOfRangeException("sourceIndex");

			var nodes = GetNodePerLevel(sourceIndex);
			// The entry's own count is nodes[0]'s level-0 result count; the change is refused if
			// it would make that count negative.
			if (nodes[0].Links[0].ResultCount + resultCountIncrement < 0)
				throw new System.ArgumentOutOfRangeException("resultCountIncrement");

			for (int i = 0; i < nodes.Length; i++)
				nodes[i].Links[i].ResultCount += resultCountIncrement;
		}

		public void Remove(int sourceIndex)
		{
			if (sourceIndex < 0 || _sourceCount <= sourceIndex)
				throw new System.ArgumentOutOfRangeException("sourceIndex");

			var nodes = GetNodePerLevel(sourceIndex - 1);
			var removed = nodes[0].Links[0].NextNode;
			int height = removed.Links.Length;
			int removedResultCount = removed.Links[0].ResultCount;

			// decrement all upper links
			for (int i = height; i < nodes.Length; i++)
			{
				// Links above the removed node's height passed over it, so they shrink by one
				// entry and its result count.
				nodes[i].Links[i].SourceCount--;
				nodes[i].Links[i].ResultCount -= removedResultCount;
			}

			// unlink multi-level
			for (int i = 0; i < height; i++)
			{
				// Below its height the predecessor takes over the removed node's link, minus the
				// removed node's own entry and result count.
				nodes[i].Links[i].NextNode = removed.Links[i].NextNode;
				nodes[i].Links[i].SourceCount += removed.Links[i].SourceCount - 1;
				nodes[i].Links[i].ResultCount += removed.Links[i].ResultCount - removedResultCount;
			}

			_sourceCount--;
		}

		public void Clear()
		{
			var links = _head.Links;
			for (int i = 0; i < links.Length; i++)
				links[i] = Link.ToTail;

			_sourceCount = 0;
			_height = 0;
		}

		private int RandomHeight()
		{
			// The height is 1 plus the number of low-order 1 bits, so 0b0111 gives 4. It is capped
			// at MaxHeight, and a height above _height raises _height by only one: 4 with _height
			// 2 yields 3.
			int randomValue = Random.Next();
			int level = 1;
			while ((randomValue & 1) == (1))
			{
				level++;
				randomValue >>= 1;
			}

			if (level <= _height)
				return level;

			if (level >= MaxHeight)
				return MaxHeight;

			_height++;
			return _height;
		}

		private List<Link> GetLinks(int sourceIndex)
		{
			sourceIndex++;

			var links = new List<Link>();
			var current = _head;
			int level = _height - 1;
			while (level >= 0)
			{
				var link = current.Links[level];
				if (link.SourceCount > sourceIndex)
				{
					level--;
					continue;
				}

				links.Add(link);
				if (link.SourceCount == sourceIndex)
				{
					return links;
				}
				sourceIndex -= link.SourceCount;
				current = link.NextNode;
			}

			return links;
		}

		private Node[] GetNodePerLevel(int sourceIndex)
		{
			var previousPerLevel = new Node[MaxHeight];
			var current = _head;
			int level = MaxHeight - 1;
			while (level >= 0)
			{
				var link = current.Links[level];
				if (link.SourceCount > sourceIndex)
				{
					previousPerLevel[level] = current;
					level--;
				}
				else
				{
					sourceIndex -= link.SourceCount;
					current = link.NextNode;
				}
			}

			return previousPerLevel;
		}

		private sealed class Node
		{
			/// <summary>
			/// Tail spans int.MaxValue, so every search drops a level there instead of stepping
			/// past it; its zero result count backs the indexer's end case.
			/// </summary>
			public static readonly Node Tail = new Node(
				Enumerable.Repeat(new Link(null, int.MaxValue, 0), MaxHeight).ToArray());

			public readonly Link[] Links;

			public Node(params Link[] links)
			{
				Links = links;
			}
		}

		private struct Link
		{
			public static readonly Link ToTail = new Link(Node.Tail, 0, 0);

			public Node NextNode;
			public int SourceCount;
			public int ResultCount;

			public Link(Node nextNode, int sourceCount, int resultCount)
			{
				NextNode = nextNode;
				SourceCount = sourceCount;
				ResultCount = resultCount;
			}
		}
	}
}
