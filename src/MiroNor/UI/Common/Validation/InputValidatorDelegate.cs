/*
 * Has the same shape as Func<string, IInputValidationResult>, but the two delegate types do not
 * convert to each other implicitly.
 */
namespace MiroNor.UI.Common.Validation
{
    public delegate IInputValidationResult InputValidatorDelegate(string value);
}
