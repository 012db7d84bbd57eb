/*
 * default(FillRule) is EvenOdd (0), not NotSet, because NotSet is -1.
 */
namespace MiroNor.UI.Common.Drawing
{
    public enum FillRule
    {
        NotSet = -1,
        EvenOdd = 0,
        NonZero = 1
    }
}
