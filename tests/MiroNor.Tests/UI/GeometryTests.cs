/*
 * Checks that predefined icons are frozen shared instances whose clones can be restyled, and tests
 * the string helpers that classify geometry text. Also checks that PathGeometry clones keep path
 * data, size and fill rule but are not frozen.
 */
using System;
using System.Drawing;
using MiroNor.UI.Common.Drawing;
using Xunit;

namespace MiroNor.Tests.UI
{
    // Only colours and fill rules: Brush/Pen (System.Drawing.Common) throw on Linux.
    public class GeometryTests
    {
        [Fact]
        public void PredefinedIconsAreFrozenAndTheirClonesCanBeStyled()
        {
            IGeometryWithModifiableRenderingOptions icon = PredefinedGeometry.Alarm;
            // Setting a colour on a frozen geometry must throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => icon.ForegroundColor = Color.Red);

            var clone = (IGeometryWithModifiableRenderingOptions)icon.Clone();
            clone.ForegroundColor = Color.Red;

            // The clone keeps the predefined id "alarm" and a width of 16.
            Assert.Equal(("alarm", 16d), (((INamedGeometry)clone).GeometryId, clone.Width.Value));
            // Styling the clone leaves the shared original without a colour.
            Assert.False(icon.ForegroundColor.HasValue);
            Assert.True("Alarm".IsPredefinedGeometry());
            Assert.True("M0 0 L8 8".IsPathGeometry());
            // A predefined name is expected to be reported by IsPredefinedGeometry but not by
            // IsNamedGeometry.
            Assert.False("Alarm".IsNamedGeometry());
        }

        // PathGeometry.cs: Clone cast the sizes with (double), which throws when the geometry has no size.
        [Fact]
        public void PathGeometryClonesWithOrWithoutSizeAndKeepsItsOptions()
        {
            var path = new PathGeometry("M0 0 L16 16");
            IModifiablePathRenderingOptions options = path;
            options.FillRule = FillRule.NonZero;
            options.Freeze();
            Assert.ThrowsAny<Exception>(() => options.ForegroundColor = Color.Blue);

            var clone = (PathGeometry)path.Clone();
            // The sized constructor takes width 24 and height 12, and the clone must keep both.
            var sized = (PathGeometry)new PathGeometry("M0 0", 24, 12).Clone();

            // A path built without a size keeps a null Width and Height after cloning.
            Assert.Equal(("M0 0 L16 16", false, false, FillRule.NonZero), (clone.PathData, clone.Width.HasValue, clone.Height.HasValue, clone.FillRule.Value));
            Assert.Equal((24d, 12d), (sized.Width.Value, sized.Height.Value));
            ((IModifiablePathRenderingOptions)clone).ForegroundColor = Color.Blue; // a clone is not frozen
            Assert.Equal(Color.Blue, clone.ForegroundColor.Value);
        }
    }
}
