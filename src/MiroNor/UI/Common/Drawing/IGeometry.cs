/*
 * Shapes that can be cloned and have sizes wrapped in Maybe<double>.
 */
using MiroNor.Common;

namespace MiroNor.UI.Common.Drawing
{
    public interface IGeometry
    {
        IGeometry Clone();

        Maybe<double> Height { get; }

        Maybe<double> Width { get; }
    }
}
