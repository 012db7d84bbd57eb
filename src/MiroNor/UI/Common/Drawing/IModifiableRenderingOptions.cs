/*
 * Hides each read-only IRenderingOptions member with a settable one by using new. It also brings
 * in IFreezable, so these options can be frozen.
 */
using System.Drawing;
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
    public interface IModifiableRenderingOptions : IRenderingOptions, IFreezable
    {
        new Maybe<Pen> Pen { get; set; }

        new Maybe<Brush> Fill { get; set; }

        new Maybe<Brush> Background { get; set; }

        new Maybe<Stretch> Stretch { get; set; }

        new Maybe<Color> ForegroundColor { get; set; }
    }
}
