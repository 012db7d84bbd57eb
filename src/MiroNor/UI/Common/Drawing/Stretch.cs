/*
 * default(Stretch) is None, because None has the value 0.
 */
namespace MiroNor.UI.Common.Drawing
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }
}
