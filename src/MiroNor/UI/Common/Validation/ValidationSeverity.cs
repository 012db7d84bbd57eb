/*
 * The values are 0, 1 and 2 in rising order, so Error compares as the highest.
 */
namespace MiroNor.UI.Common.Validation
{
    public enum ValidationSeverity
    {
        Informational,

        Warning,

        Error
    }
}
