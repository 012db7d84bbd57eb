/*
 * Read-only drawing settings: pen, fill, background, stretch and foreground color. Each one is
 * wrapped in Maybe.
 */
using System.Drawing;
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
    public interface IRenderingOptions
    {
        Maybe<Pen> Pen { get; }

        Maybe<Brush> Fill { get; }

        Maybe<Brush> Background { get; }

        Maybe<Stretch> Stretch { get; }

        Maybe<Color> ForegroundColor { get; }
    }
}
