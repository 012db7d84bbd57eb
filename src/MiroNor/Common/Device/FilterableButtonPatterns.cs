using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Device
{
    /// <summary>
    /// A class that will filter availble patterns according to the applied key.
    /// </summary>
    public sealed class FilterableButtonPatterns : IFilterableButtonPatterns
    {
        /// <summary>
        /// This callback function is to provide the available patterns. The first time
        /// and the first time after resetting the pattern will be executed once.
        /// </summary>
        private readonly Func<IEnumerable<IButtonPattern>> _getPatterns;

        /// <summary>
        /// The current available patterns.
        /// </summary>
        private IEnumerable<IButtonPattern> _currentPatterns;

        /// <summary>
        /// The sequence length that has been applied.
        /// </summary>
        private int _sequenceLength;

        /// <summary>
        /// Need to reset the available patterns or not.
        /// </summary>
        private bool _patternsNeedReset;

        private readonly Action<string> _logAction;

        public FilterableButtonPatterns(Func<IEnumerable<IButtonPattern>> getPatterns, Action<string> logAction, TimeSpan longPressInterval = default)
        {
            // Zero, negative or omitted values fall back to 1500 ms.
            LongPressInterval = longPressInterval > TimeSpan.Zero ? longPressInterval : TimeSpan.FromMilliseconds(1500);
            _getPatterns = getPatterns;
            _logAction = logAction;
            // Reset calls getPatterns, so the callback already runs during construction.
            Reset();
        }

        /// <inheritdoc />
        public int Count { get; private set; }

        /// <summary>
        /// The hold duration that will be recognized as a LongPress action.
        /// </summary>
        public TimeSpan LongPressInterval { get; }

        /// <inheritdoc />
        public void Apply(ButtonType button, TimeSpan holdingTime)
        {
            // At the default interval, a hold of 1500 ms is a LongPress and 1499 ms is a Press.
            var action = holdingTime >= LongPressInterval ? ButtonActionType.LongPress : ButtonActionType.Press;
            Log($"Handling `{button}`({(int)holdingTime.TotalMilliseconds} ms). The action is: `{action}`.");
            Apply(() =>
            {
                // The position is the length before the increment, so the first action gets 0.
                return new ButtonPatternAction(button, _sequenceLength++, action);
            });
        }

        /// <inheritdoc />
        public void Apply(IButtonAction action)
        {
            Apply(() =>
            {
                // Outside actions also advance the sequence, so pattern lengths count them.
                _sequenceLength++;
                return action;
            });
        }

        /// <inheritdoc />
        public bool? TryGet(out IButtonPattern pattern)
        {
            pattern = null;
            List<IButtonPattern> listAvailable = _currentPatterns.ToList();
            if (!listAvailable.Any())
            {
                Log("Did not find matched patterns.");
                return null;
            }

            // Exactly one pattern of the current length is needed. For example, with two patterns
            // of length 1 left, this returns false and sets no pattern.
            var matchedTargets = listAvailable.Where(p => p.Length == _sequenceLength).ToList();
            if (matchedTargets.Count != 1)
            {
                return false;
            }

            pattern = matchedTargets.Single();
            // True only when that pattern is the sole candidate; false when longer patterns may
            // still follow.
            var result = listAvailable.Count == 1;
            Log("Found matching pattern.");
            return result;
        }

        /// <inheritdoc />
        public void Reset()
        {
            _patternsNeedReset = false;
            _sequenceLength = 0;

            //(re)return all availible options
            _currentPatterns = _getPatterns() ?? Enumerable.Empty<IButtonPattern>();
            // The filter is lazy, so until the first Apply the callback's sequence is enumerated
            // again by each Count and ToList.
            _currentPatterns = _currentPatterns.Where(p=>p != null);
            Count = _currentPatterns.Count();
        }

        public void NeedReset()
        {
            // Deferred: TryGet still sees the old state until the next Apply resets it.
            _patternsNeedReset = true;
        }

        private void Apply(Func<IButtonAction> getAction)
        {
            // Starts afresh for a new sequence, after NeedReset, or after a dead end.
            if (_patternsNeedReset || _sequenceLength == 0 || Count == 0)
            {
                Reset();
            }

            // With no patterns, getAction is not run, so the sequence length does not advance.
            if (Count <= 0)
            {
                return;
            }

            var matches = _currentPatterns.ToList();
            // getAction advances _sequenceLength, so it must run after any reset.
            var action = getAction();
            _currentPatterns = matches.Where(p =>
                p.Button == action.Button && p.IsMatch(action)
            ).ToList();
            Count = _currentPatterns.Count();
        }


        private void Log(string logMessage)
        {
            _logAction?.Invoke("[FilterableButtonPatterns] " + logMessage);
        }
    }
}
