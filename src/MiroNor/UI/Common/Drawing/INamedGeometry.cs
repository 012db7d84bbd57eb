/*
 * A geometry that is referred to by a string GeometryId.
 */
namespace MiroNor.UI.Common.Drawing
{
    public interface INamedGeometry : IGeometry
    {
        string GeometryId { get; }
    }
}
