/*
 * Joins a geometry and modifiable rendering options into one interface.
 */
namespace MiroNor.UI.Common.Drawing
{
    public interface IGeometryWithModifiableRenderingOptions : IGeometry, IModifiableRenderingOptions
    {
    }
}
