/*
 * A geometry described by a PathData string.
 */
namespace MiroNor.UI.Common.Drawing
{
    public interface IPathGeometry : IGeometry
    {
        string PathData { get; }
    }
}
