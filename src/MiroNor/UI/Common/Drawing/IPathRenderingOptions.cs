/*
 * Adds a FillRule, wrapped in Maybe, to the general rendering options.
 */
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
    public interface IPathRenderingOptions : IRenderingOptions
    {
        Maybe<FillRule> FillRule { get; }
    }
}
