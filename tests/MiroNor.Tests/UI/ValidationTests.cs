/*
 * Checks how InputValidationResult derives IsValid, HasChanges and NewValue from an old value, a
 * new value, optional messages and an optional comparer. Warnings keep input valid. An error makes
 * it invalid, and NewValue falls back to the old value.
 */
using System;
using MiroNor.UI.Common.Validation;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class ValidationTests
    {
        [Fact]
        public void InputIsValidUnlessFlaggedOrCarryingAnError()
        {
            Assert.True(InputValidationResult.Valid().IsValid);
            Assert.False(InputValidationResult.DuplicateInput().IsValid);

            // A warning alone still counts as valid and takes the new value.
            var warned = InputValidationResult<string>.For("old", "new", new[] { ValidationMessage.Warning("long") });
            Assert.Equal((true, true, true, "new"), (warned.IsValid, warned.HasMessages, warned.HasChanges, warned.NewValue));

            var failed = InputValidationResult<string>.For("old", "new", new[] { ValidationMessage.Error("taken") });
            Assert.Equal((false, false, "old"), (failed.IsValid, failed.HasChanges, failed.NewValue)); // invalid input changes nothing

            // With the case-insensitive comparer "OLD" equals "old", so the input is valid but
            // changes nothing.
            var same = InputValidationResult<string>.For("old", "OLD", comparer: StringComparer.OrdinalIgnoreCase);
            Assert.Equal((true, false), (same.IsValid, same.HasChanges));
            // A null new value is flagged IsIncorrect.
            Assert.True(InputValidationResult<string>.For("old", null).IsIncorrect); // no input at all
        }

        // InputValidationResult.cs: a new value equal to default(T) was marked incorrect, so 0 or false could never be entered.
        [Fact]
        public void ZeroAndFalseAreCorrectInput()
        {
            // Both false and 0 equal default(T), yet each must count as valid and as a change.
            var off = InputValidationResult<bool>.For(true, false);
            var zero = InputValidationResult<int>.For(5, 0);

            Assert.Equal((true, true, false), (off.IsValid, off.HasChanges, off.NewValue));
            Assert.Equal((true, true, 0), (zero.IsValid, zero.HasChanges, zero.NewValue));
        }
    }
}
