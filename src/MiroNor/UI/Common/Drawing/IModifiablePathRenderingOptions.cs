/*
 * Redeclares FillRule with a setter by using new, alongside the settable base options.
 */
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
    public interface IModifiablePathRenderingOptions : IPathRenderingOptions, IModifiableRenderingOptions
    {
        new Maybe<FillRule> FillRule { get; set; }
    }
}
