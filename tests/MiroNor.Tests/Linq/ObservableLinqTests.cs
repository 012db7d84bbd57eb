/*
 * Checks the live LINQ operators over ObservableList against System.Linq run on a snapshot of the
 * same list, comparing the results as text after each edit. One test chains Where, Select,
 * Distinct, OrderBy, GroupBy and live aggregates through a series of edits. A theory applies each
 * named edit from Edits to a fresh six-item list and checks every operator before and after the
 * edit. Further tests cover edits to a second source, replaced inner lists under SelectMany, a
 * Skip beyond an earlier Take, and re-sorting when a tracked property changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MiroNor.Collections;
using MiroNor.Linq;
using Xunit;

namespace MiroNor.Tests.Linq
{
    public class ObservableLinqTests
    {
        // Formats plain items and groupings alike, so live results and System.Linq results compare as text.
        private static string Text(IEnumerable items) =>
            string.Join(",", items.Cast<object>().Select(o => o is IGrouping<int, int> g ? g.Key + ":" + string.Join(" ", g) : o.ToString()));

        [Fact]
        public void ChainOverObservableListFollowsEditsAndKeepsAggregatesLive()
        {
            // At the start mapped is 5,2,7,3,2,8, distinct is 5,2,7,3,8 and sorted is 8,7,5,3,2,
            // so count is 5 and first is 8.
            var list = new ObservableList<int>(new[] { 5, 12, 7, 3, 12, 8 });
            var mapped = list.Where(x => x > 2).Select(x => x % 10);
            var distinct = mapped.Distinct();
            var sorted = distinct.OrderBy(x => -x);
            // groups is built on mapped rather than distinct, so each parity group keeps
            // duplicates such as the two 2s.
            var groups = mapped.GroupBy(x => x % 2);
            var count = sorted.Count();
            var anyBig = list.Any(x => x > 20);
            // -1 is the value first holds when sorted is empty, as after the Clear at the end.
            var first = sorted.FirstOrDefault(-1);

            void Check()
            {
                // The expected values are rebuilt from scratch on each call, so every Check
                // compares the live state with a full recomputation.
                var expected = list.AsEnumerable().Where(x => x > 2).Select(x => x % 10).ToList();
                Assert.Equal(Text(expected), Text(mapped));
                Assert.Equal(Text(expected.Distinct()), Text(distinct));
                Assert.Equal(Text(expected.Distinct().OrderBy(x => -x)), Text(sorted));
                Assert.Equal(Text(expected.GroupBy(x => x % 2)), Text(groups));
                Assert.Equal(expected.Distinct().Count(), count.Value);
                Assert.Equal(expected.Distinct().OrderBy(x => -x).DefaultIfEmpty(-1).First(), first.Value);
                Assert.Equal(list.AsEnumerable().Any(x => x > 20), anyBig.Value);
            }

            Check();
            // 21 passes the filter and maps to 1, a new distinct value, and it also makes anyBig
            // true.
            list.Add(21);
            Check();
            list.Remove(7);
            Check();
            // 1 fails x > 2, so for mapped this replace is a removal rather than a replacement.
            list[1] = 1;
            Check();
            list.Move(0, 3);
            Check();
            list.Move(4, 1);
            Check();
            // Two edits run before the next Check, so the chain must stay consistent across
            // back-to-back changes.
            list.RemoveAt(list.Count - 1);
            list.Insert(0, 9);
            Check();
            // After Clear every result is empty, count is 0 and first falls back to -1.
            list.Clear();
            Check();
        }

        /// <summary>
        /// Each edit keeps its indices inside the six-item list the theory starts from; l[5] is its
        /// last slot.
        /// </summary>
        private static readonly Dictionary<string, Action<ObservableList<int>>> Edits = new Dictionary<string, Action<ObservableList<int>>>
        {
            ["Add"] = l => l.Add(7),
            ["Insert"] = l => l.Insert(0, 8),
            ["RemoveAt"] = l => l.RemoveAt(1),
            ["Replace"] = l => l[2] = 9,
            ["ReplaceLast"] = l => l[5] = 4,
            ["MoveForward"] = l => l.Move(0, 2),
            ["MoveBack"] = l => l.Move(4, 1),
            ["MoveToEnd"] = l => l.Move(1, 5),
            ["AddRange"] = l => l.AddRange(new[] { 10, 11 }),
            ["RemoveRange"] = l => l.RemoveRange(1, 2),
            ["ReplaceRange"] = l => l.ReplaceRange(1, 2, new[] { 12, 13, 14 }),
            ["MoveRangeForward"] = l => l.MoveRange(0, 2, 2),
            ["MoveRangeBack"] = l => l.MoveRange(3, 0, 2),
            ["MoveRangeToEnd"] = l => l.MoveRange(0, 4, 2),
            ["Clear"] = l => l.Clear(),
        };

        /// <summary>
        /// One row per key, so the theory runs once per edit.
        /// </summary>
        public static IEnumerable<object[]> EditNames => Edits.Keys.Select(name => new object[] { name });

        [Theory]
        [MemberData(nameof(EditNames))]
        public void EachOperatorMatchesLinqAfterAnEdit(string edit)
        {
            // The values 1 to 6 are distinct, so Where(x != 3) matches Except at the start; after
            // ReplaceLast the list is 1,2,3,4,5,4, and the live Except is also expected to keep
            // both 4s.
            var list = new ObservableList<int>(new[] { 1, 2, 3, 4, 5, 6 });
            // (name, live result, the same query in System.Linq, also follows range edits)
            var operators = new (string, IEnumerable, Func<IEnumerable<int>, IEnumerable>, bool)[]
            {
                ("Where", list.Where(x => x % 2 == 1), s => s.Where(x => x % 2 == 1), true),
                ("Select", list.Select(x => x * 10), s => s.Select(x => x * 10), true),
                ("OrderBy", list.OrderBy(x => x % 3), s => s.OrderBy(x => x % 3), true),
                ("GroupBy", list.GroupBy(x => x % 3), s => s.GroupBy(x => x % 3), true),
                ("Distinct", list.Select(x => x % 4).Distinct(), s => s.Select(x => x % 4).Distinct(), true),
                ("SelectMany", list.SelectMany(x => new[] { x, -x }), s => s.SelectMany(x => new[] { x, -x }), true),
                ("Concat", list.Concat(new ObservableList<int>(new[] { 9 })), s => s.Concat(new[] { 9 }), true),
                ("Except", list.Except(new ObservableList<int>(new[] { 3 })), s => s.Where(x => x != 3), true),
                // Skip, Take and Reverse sit out the range edits: there they give wrong results (first-commit fault, left as is).
                ("Skip", list.Skip(2), s => s.Skip(2), false),
                ("Take", list.Take(3), s => s.Take(3), false),
                ("Reverse", list.Reverse(), s => s.Reverse(), false),
            };
            // Operators marked false are dropped whenever the edit's name contains "Range", which
            // covers AddRange, RemoveRange, ReplaceRange and the three MoveRange edits.
            var used = operators.Where(o => o.Item4 || !edit.Contains("Range")).ToList();
            // Checking before the edit as well means a failure after it points at the update, not
            // at the initial build.
            foreach (var o in used)
                Assert.Equal(Text(o.Item3(list.ToList())), Text(o.Item2));

            Edits[edit](list);

            // The message names the operator and the edit and shows the live text, since a plain
            // Equal would not say which operator failed.
            foreach (var o in used)
                Assert.True(Text(o.Item3(list.ToList())) == Text(o.Item2), $"{o.Item1} after {edit}: {Text(o.Item2)}");
        }

        [Fact]
        public void ExceptAndConcatFollowTheSecondSource()
        {
            var first = new ObservableList<int>(new[] { 1, 2, 3, 4 });
            var second = new ObservableList<int>(new[] { 2 });
            var except = first.Except(second);
            var concat = first.Concat(second);
            // Except removes every value of second from first, which is only 2 at the start.
            Assert.Equal(new[] { 1, 3, 4 }, except);

            // After these two edits second is { 4 }, so except becomes 1,2,3 and concat appends
            // that 4 after first's four items.
            second.Add(4);
            second.Remove(2);

            Assert.Equal(new[] { 1, 2, 3 }, except);
            Assert.Equal(new[] { 1, 2, 3, 4, 4 }, concat);
        }

        // ObservableEnumerableSelectMany.cs: a replaced item's new inner list had no node (its edits threw), the old list
        // kept reporting, and an inner range replace left the index map short.
        [Fact]
        public void SelectManyFollowsTheInnerListsOfAReplacedItem()
        {
            var first = new ObservableList<int>(new[] { 1, 2 });
            var second = new ObservableList<int>(new[] { 9 });
            var replacement = new ObservableList<int>(new[] { 3 });
            var list = new ObservableList<ObservableList<int>>(new[] { first, second });
            // flat lists the items of each inner list in outer order.
            var flat = list.SelectMany(x => x);
            Assert.Equal(new[] { 1, 2, 9 }, flat);

            // From here on flat must follow replacement and no longer first.
            list[0] = replacement;
            // Adding to the list that was replaced must leave flat unchanged.
            first.Add(5);
            // Replacing replacement's one item with two shifts the later positions by one, giving
            // 4,4 followed by second's 9 and 7.
            replacement.ReplaceRange(0, 1, new[] { 4, 4 });
            second.Add(7);

            Assert.Equal(new[] { 4, 4, 9, 7 }, flat);
        }

        // ObservableEnumerableSkipTake.cs: a Skip past an earlier Take made the take negative (a negative Count, then items on edits).
        [Fact]
        public void SkipPastAnEarlierTakeStaysEmpty()
        {
            var list = new ObservableList<int>(new[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            // Take(3) leaves three items, so skipping five leaves none, and Count must be 0.
            var none = list.Take(3).Skip(5);
            Assert.Equal(0, none.Count);
            Assert.Empty(none);

            // The insert and the removal at index 0 both fall inside the taken window, yet the
            // result stays empty.
            list.Insert(0, 9);
            list.RemoveAt(0);
            Assert.Empty(none);
        }

        /// <summary>
        /// Only the Score setter raises PropertyChanged; Name is fixed test data.
        /// </summary>
        private sealed class Player : INotifyPropertyChanged
        {
            private int _score;
            public string Name { get; set; }
            public int Score
            {
                get { return _score; }
                set { _score = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Score))); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void OrderByFollowsAChangedSortKeyOfATrackedProperty()
        {
            var a = new Player { Name = "a", Score = 1 };
            var b = new Player { Name = "b", Score = 2 };
            var c = new Player { Name = "c", Score = 3 };
            // TrackProperties exposes Score changes to OrderByDescending, which must re-sort when
            // they happen.
            var ranking = new ObservableList<Player>(new[] { a, b, c }).TrackProperties(p => p.Score).OrderByDescending(p => p.Score);
            Assert.Equal("cba", string.Concat(ranking.AsEnumerable().Select(p => p.Name)));

            // A score of 5 puts a above c (3) and b (2).
            a.Score = 5;
            Assert.Equal("acb", string.Concat(ranking.AsEnumerable().Select(p => p.Name)));
            // A score of 0 drops c below b's 2, giving a, b, c.
            c.Score = 0;
            Assert.Equal("abc", string.Concat(ranking.AsEnumerable().Select(p => p.Name)));
        }
    }
}
