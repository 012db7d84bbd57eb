/*
 * Tests ButtonActionHandler with patterns filtered by FilterableButtonPatterns and a TestClock
 * whose FastForward stands for time passing between button events; every PatternMatched result is
 * collected in _matched. The first test shows that a press matching a short pattern is held back
 * while a longer one could still match, and is reported when the clock moves on. The second wraps
 * the patterns in RecordingPatterns to show that an up for a button other than the one held
 * reaches the patterns only as NeedReset.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Device;
using MiroNor.Common.Test;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class ButtonActionHandlerTests
    {
        /// <summary>
        /// Single is a prefix of Double, which makes the handler wait after one green press; Hold
        /// is a red long press.
        /// </summary>
        private static readonly IButtonPattern Single = new ButtonPattern(ButtonType.Green, ButtonActionType.Press);
        private static readonly IButtonPattern Double = new ButtonPattern(ButtonType.Green, ButtonActionType.Press, ButtonActionType.Press);
        private static readonly IButtonPattern Hold = new ButtonPattern(ButtonType.Red, ButtonActionType.LongPress);

        private readonly TestClock _clock = new TestClock();
        private readonly List<IButtonPattern> _matched = new List<IButtonPattern>();

        /// <summary>
        /// Every FilterableButtonPatterns here gets one second; the tests advance the clock one
        /// second to end a pending sequence and hold two seconds for a long press.
        /// </summary>
        private ButtonActionHandler NewHandler(params IButtonPattern[] patterns)
        {
            var handler = new ButtonActionHandler(
                new FilterableButtonPatterns(() => patterns, null, TimeSpan.FromSeconds(1)), _clock, null);
            handler.PatternMatched += _matched.Add;
            return handler;
        }

        /// <summary>
        /// Down, an optional hold on the clock, then up; the default zero hold makes a short press.
        /// </summary>
        private void Press(ButtonActionHandler handler, ButtonType button, TimeSpan hold = default)
        {
            handler.OnDown(button);
            _clock.FastForward(hold);
            handler.OnUp(button);
        }

        [Fact]
        public void APressMatchesAtOnceOrWhenTheLongerPatternTimesOut()
        {
            var handler = NewHandler(Single, Double, Hold);

            Press(handler, ButtonType.Green);
            Assert.Empty(_matched); // Double may still follow
            _clock.FastForward(TimeSpan.FromSeconds(1));
            Assert.Equal(new[] { Single }, _matched);

            // Two quick presses complete Double at once, as no longer green pattern remains to
            // wait for.
            Press(handler, ButtonType.Green);
            Press(handler, ButtonType.Green);
            Assert.Equal(new[] { Single, Double }, _matched);

            // Held two seconds and matched as soon as it is released.
            Press(handler, ButtonType.Red, TimeSpan.FromSeconds(2));
            Assert.Equal(new[] { Single, Double, Hold }, _matched);
        }

        /// <summary>Passes everything on to the real patterns and records which calls were made.</summary>
        private sealed class RecordingPatterns : IFilterableButtonPatterns
        {
            private readonly IFilterableButtonPatterns _inner;
            public readonly List<string> Calls = new List<string>();

            public RecordingPatterns(IFilterableButtonPatterns inner) => _inner = inner;

            public int Count => _inner.Count;
            public TimeSpan LongPressInterval => _inner.LongPressInterval;
            public void Apply(ButtonType button, TimeSpan holdingTime) => _inner.Apply(button, holdingTime);
            public bool? TryGet(out IButtonPattern pattern) => _inner.TryGet(out pattern);
            public void Reset() => _inner.Reset();

            /// <summary>
            /// Only Apply(action) and NeedReset are recorded; every other member passes straight
            /// through.
            /// </summary>
            public void Apply(IButtonAction action)
            {
                Calls.Add("Apply(action)");
                _inner.Apply(action);
            }

            public void NeedReset()
            {
                Calls.Add("NeedReset");
                _inner.NeedReset();
            }
        }

        // OnUp without its OnDown called the ambiguous OnAction(null); (Action)null drops the sequence at once.
        [Fact]
        public void AnUpWithoutItsDownDropsThePendingSequence()
        {
            // The same green patterns without Hold, wrapped so calls can be checked; the first
            // press leaves Single pending, then Calls is cleared to see only what follows.
            var patterns = new RecordingPatterns(new FilterableButtonPatterns(() => new[] { Single, Double }, null, TimeSpan.FromSeconds(1)));
            var handler = new ButtonActionHandler(patterns, _clock, null);
            handler.PatternMatched += _matched.Add;
            Press(handler, ButtonType.Green);
            patterns.Calls.Clear();

            handler.OnDown(ButtonType.Red);
            // Up for green while red is held: only NeedReset reaches the patterns, with no
            // Apply(action).
            handler.OnUp(ButtonType.Green);

            Assert.Equal(new[] { "NeedReset" }, patterns.Calls);
            // A second later the pending Single is not reported because the sequence was dropped,
            // yet a fresh press afterwards still matches.
            _clock.FastForward(TimeSpan.FromSeconds(1));
            Assert.Empty(_matched);
            Press(handler, ButtonType.Green);
            _clock.FastForward(TimeSpan.FromSeconds(1));
            Assert.Equal(new[] { Single }, _matched);
        }
    }
}
