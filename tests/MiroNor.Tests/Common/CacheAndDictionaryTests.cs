/*
 * Tests three collections: a Cache that evicts entries not read within its timeout on a TestClock
 * and calls OnTimedout on them, a BidirectionalDictionary that keeps keys and values unique and
 * looks up either way, and a WeakReferenceDictionary that loses entries whose values the garbage
 * collector has reclaimed.
 */
using System;
using System.Runtime.CompilerServices;
using MiroNor.Common.Collections;
using MiroNor.Common.Test;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class CacheAndDictionaryTests
    {
        private sealed class Entry : ICacheEntry
        {
            /// <summary>
            /// Set by OnTimedout so the test can see which entries the cache evicted.
            /// </summary>
            public bool TimedOut;
            public void OnTimedout() => TimedOut = true;
        }

        [Fact]
        public void CacheDropsEntriesNotUsedWithinTheTimeout()
        {
            var clock = new TestClock();
            using var cache = new Cache<string, Entry>(TimeSpan.FromSeconds(10), clock);
            var unused = new Entry();
            var used = new Entry();
            cache["unused"] = unused;
            Assert.Same(used, cache.GetOrAdd("used", used));

            // Both entries were written at 0 s with a 10 s timeout; the read at 6 s extends only
            // "used".
            clock.FastForward(TimeSpan.FromSeconds(6));
            Assert.True(cache.TryGetValue("used", out _)); // touched: expires at 16 s
            clock.FastForward(TimeSpan.FromSeconds(6)); // collected at 10 s

            Assert.False(cache.TryGetValue("unused", out _));
            Assert.True(unused.TimedOut);
            Assert.False(used.TimedOut);

            clock.FastForward(TimeSpan.FromSeconds(10)); // collected at 20 s
            Assert.True(used.TimedOut);
            // The constructor refuses a zero timeout.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Cache<string, Entry>(TimeSpan.Zero, clock));
        }

        [Fact]
        public void BidirectionalDictionaryLooksUpBothWaysAndKeepsBothUnique()
        {
            var map = new BidirectionalDictionary<string, int>();
            map.Add("one", 1);
            map.Add("two", 2);

            Assert.Equal(2, map["two"]);
            Assert.Equal("one", map[1]);
            // Adding an existing value under a new key throws and leaves no trace of the new key.
            Assert.Throws<ArgumentException>(() => map.Add("uno", 1));
            Assert.False(map.Contains("uno"));

            // Removing by value drops the pair from both sides, so 2 can then be paired with
            // another key.
            Assert.True(map.Remove(2));
            Assert.False(map.Contains("two"));
            Assert.False(map.TryGet("two", out int _));
            map.Add("deux", 2);
            Assert.Equal("deux", map[2]);
        }

        /// <summary>
        /// NoInlining keeps the new object out of the test method's locals, so only the
        /// dictionary's weak reference points to it when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddGarbage(WeakReferenceDictionary<string, object> dictionary, string key)
        {
            dictionary.Add(key, new object());
        }

        [Fact]
        public void WeakReferenceDictionaryForgetsCollectedValues()
        {
            var dictionary = new WeakReferenceDictionary<string, object>();
            var kept = new object();
            dictionary.Add("kept", kept);
            AddGarbage(dictionary, "lost");

            // Collect, wait for finalizers, collect again, so objects freed only after their
            // finalizers ran are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.Equal(1, dictionary.Count);
            Assert.True(dictionary.TryGetValue("kept", out var found));
            Assert.Same(kept, found);
            Assert.False(dictionary.ContainsKey("lost"));
            // The lost key is absent, so the factory runs and its object is stored.
            var recreated = dictionary.GetOrAddValue("lost", () => new object());
            Assert.Same(recreated, dictionary["lost"]);
            // Keeps kept reachable up to here, so the JIT cannot treat it as dead before the
            // collections.
            GC.KeepAlive(kept);
        }
    }
}
