/*
 * Tests SkipList<int> in two modes: positional inserts and removals checked step by step against a
 * List<int> mirror, and ordered inserts through a comparison function, with BinarySearch returning
 * the node and its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Collections;
using Xunit;

namespace MiroNor.Tests.Linq
{
    public class SkipListTests
    {
        [Fact]
        public void KeepsOrderAndIndexThroughInsertsAndRemoves()
        {
            var skipList = new SkipList<int>();
            var mirror = new List<int>();
            var nodes = new List<SkipListNode<int>>();
            // The fixed seed makes the 400 steps the same sequence on every run.
            var random = new Random(7);
            for (var step = 0; step < 400; step++)
            {
                // About one step in three removes an item, and only when the list is not empty;
                // the other steps insert.
                if (mirror.Count > 0 && random.Next(3) == 0)
                {
                    var index = random.Next(mirror.Count);
                    Assert.Equal(mirror[index], skipList.RemoveAt(index).Value);
                    mirror.RemoveAt(index);
                    nodes.RemoveAt(index);
                }
                else
                {
                    // Count + 1 choices let an insert land after the last item.
                    var index = random.Next(mirror.Count + 1);
                    // Node handles are kept in the same order as the mirror, so GetIndex can be
                    // checked after later inserts and removals have shifted them.
                    nodes.Insert(index, skipList.Insert(index, step));
                    mirror.Insert(index, step);
                }
            }

            Assert.Equal(mirror, skipList);
            Assert.Equal(mirror.Count, skipList.Count);
            for (var i = 0; i < mirror.Count; i++)
            {
                Assert.Equal(i, nodes[i].GetIndex());
                Assert.Equal(mirror[i], skipList[i].Value);
            }
        }

        [Fact]
        public void FinderInsertKeepsSortedOrderAndBinarySearchFindsTheIndex()
        {
            var skipList = new SkipList<int>();
            foreach (var value in new[] { 50, 10, 40, 20, 30 })
                skipList.Insert(value, current => current - value, out _);

            Assert.Equal(new[] { 10, 20, 30, 40, 50 }, skipList);
            Assert.Equal(40, skipList.BinarySearch(current => current - 40, out var index).Value);
            Assert.Equal(3, index);
            // 35 falls between 30 and 40, so the search finds no zero and returns null.
            Assert.Null(skipList.BinarySearch(current => current - 35, out _));
        }
    }
}
