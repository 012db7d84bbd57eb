/*
 * Models the outcome of validating user input. A result is invalid if it is flagged forbidden,
 * duplicate or incorrect, or if any of its messages has error severity. The generic subclass
 * compares a fixed current value with the latest input. Each SetInput call recomputes NewValue,
 * the messages and HasChanges, then raises property-change notifications and
 * ValidationStateChanged. For builds a result and applies one input in a single call.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.UI.Common.Validation
{
    public class InputValidationResult : IInputValidationResult
    {
        public event Action ValidationStateChanged;

        public string Identifier { get; } = "";

        /// <summary>
        /// Optional message list; HasMessages requires both a present value and at least one entry.
        /// </summary>
        protected Maybe<List<ValidationMessage>> _messages;

        protected InputValidationResult(IEnumerable<ValidationMessage> messages=null)
        {
            _messages = messages.ToListIfNotEmpty();
        }

        public static InputValidationResult Valid()
        {
            return new InputValidationResult();
        }

        public static InputValidationResult ForbiddenInput(IEnumerable<ValidationMessage> messages = null)
        {
            return new InputValidationResult(messages) {IsForbidden = true};
        }

        public static InputValidationResult DuplicateInput(IEnumerable<ValidationMessage> messages=null)
        {
            return new InputValidationResult(messages) { IsDuplicate = true };
        }

        public static InputValidationResult IncorrectInput(IEnumerable<ValidationMessage> messages=null)
        {
            return new InputValidationResult(messages) { IsIncorrect = true };
        }

        /// <summary>
        /// Flags are checked first, then messages. For example, a result with no flags and only a
        /// Warning message is valid, because only Error severity counts against it.
        /// </summary>
        public virtual bool IsValid => !IsForbidden && !IsDuplicate && !IsIncorrect && !_messages.Select(ms => ms.Any(m => m.IsError)).OrElse(false);

        public virtual bool HasMessages => _messages.HasValue && _messages.Value.Count > 0;

        public bool IsForbidden { get; protected set; }
        public bool IsDuplicate { get; protected set; }
        public bool IsIncorrect { get; protected set; }

        public virtual IEnumerable<ValidationMessage> Messages => _messages.GetValueOrDefault();

        /// <summary>
        /// Subclasses call this after a change that listeners of ValidationStateChanged must react
        /// to.
        /// </summary>
        protected void RaiseValidationStateChanged()
        {
            ValidationStateChanged?.Invoke();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public sealed class InputValidationResult<TStorageType> : InputValidationResult, IInputValidationResult<TStorageType>
    {
        private readonly IEqualityComparer<TStorageType> _equalityComparer;
        private bool _hasChanges;
        private TStorageType _newValue;

        /// <summary>
        /// Starts from an empty message sequence; a null comparer makes SetInput fall back to
        /// object.Equals.
        /// </summary>
        public InputValidationResult(TStorageType currentValue, IEqualityComparer<TStorageType> equalityComparer = null) : base(Enumerable.Empty<ValidationMessage>())
        {
            _equalityComparer = equalityComparer;
            CurrentValue = currentValue;
        }
        
        public TStorageType CurrentValue { get; }

        public TStorageType NewValue
        {
            // Until HasChanges is true, this returns CurrentValue, even when SetInput has stored a
            // different _newValue. An invalid input therefore never surfaces here.
            get { return _hasChanges ? _newValue : CurrentValue; }
            private set
            {
                // Updated before the same-reference shortcut, so the flag is refreshed on every
                // assignment. For a non-nullable value type, value == null is always false.
                IsIncorrect = value == null;

                // For value types, ReferenceEquals compares two separate boxes and is false, so
                // the store and notification happen on each assignment.
                if (ReferenceEquals(value, _newValue))
                {
                    return;
                }
                _newValue = value;
                RaisePropertyChanged();
            }
        }

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            private set
            {
                if (value == _hasChanges)
                {
                    return;
                }
                _hasChanges = value;
                RaisePropertyChanged();
            }
        }

        public void SetInput([CanBeNull]TStorageType newValue, [CanBeNull] IEnumerable<ValidationMessage> messages=null)
        {
            // NewValue has to be assigned first: it sets IsIncorrect, and IsValid below reads that
            // flag together with the new messages.
            NewValue = newValue;
            _messages = messages.ToListIfNotEmpty();

            if (IsValid)
            {
                // Example without a comparer: CurrentValue "a" and input "b" give HasChanges true;
                // input "a" again gives false.
                HasChanges = !(_equalityComparer?.Equals(CurrentValue, _newValue) ?? Equals(CurrentValue, _newValue));
            }
            else
            {
                // An invalid input never counts as a change, so NewValue keeps reporting
                // CurrentValue.
                HasChanges = false;
            }

            // These notifications fire on every call, even if nothing changed; HasChanges only
            // notifies through its setter when it flips.
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(IsIncorrect));
            RaisePropertyChanged(nameof(Messages));
            RaisePropertyChanged(nameof(HasMessages));
            RaiseValidationStateChanged();
        }

        /// <summary>
        /// With all defaults and a reference type, newValue is null, so IsIncorrect is set and the
        /// result is invalid. For example, For&lt;string&gt;() gives IsValid false.
        /// </summary>
        public static IInputValidationResult<TStorageType> For(TStorageType previousValue=default(TStorageType), TStorageType newValue=default(TStorageType), IEnumerable<ValidationMessage> messages=null, IEqualityComparer<TStorageType> comparer=null)
        {
            var ivr = new InputValidationResult<TStorageType>(previousValue, comparer);
            ivr.SetInput(newValue, messages);
            return ivr;
        }
    }
}
