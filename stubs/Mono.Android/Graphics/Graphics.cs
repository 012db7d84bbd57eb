// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): Color (an ARGB value), PorterDuff modes,
// Typeface, and drawables made from the app's drawable resources (shape XML -> GradientDrawable, layer-list ->
// LayerDrawable, colour -> ColorDrawable, image file -> BitmapDrawable); they keep their colours, strokes and layers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Views;

namespace Android.Graphics
{
    /// <summary>A colour as 32-bit ARGB.</summary>
    public struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb) => _argb = argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public static Color ParseColor(string colorString)
        {
            if (colorString == null) throw new ArgumentNullException(nameof(colorString));
            // Any string without a leading # throws here, unlike Android, which also accepts
            // colour names such as red, blue or gray.
            return colorString.StartsWith("#") ? new Color(ResourceTable.ParseColor(colorString)) : throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static readonly Color Transparent = new Color(0);
        public static readonly Color Black = new Color(unchecked((int)0xFF000000));
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));
        public static readonly Color OrangeRed = new Color(unchecked((int)0xFFFF4500));

        public bool Equals(Color other) => _argb == other._argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => _argb;

        public static bool operator ==(Color a, Color b) => a._argb == b._argb;

        public static bool operator !=(Color a, Color b) => a._argb != b._argb;

        public override string ToString() => "#" + ((uint)_argb).ToString("x8", CultureInfo.InvariantCulture);
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay,
        }
    }

    [Flags]
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    /// <summary>A font face.</summary>
    public class Typeface : Java.Lang.Object
    {
        internal Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        public string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);

        public override string ToString() => FamilyName + (Style != TypefaceStyle.Normal ? " " + Style : string.Empty);
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn; made from a resource by <see cref="Create"/>.</summary>
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource it was made from, 0 if none.</summary>
        public int ResourceId { get; internal set; }

        public Color? ColorFilter { get; private set; }

        public virtual Drawable Mutate() => this;

        /// <summary>
        /// The mode is ignored and only the colour is kept, where Android blends with the given
        /// PorterDuff mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

        /// <summary>The drawable a colour or drawable resource stands for (Context.GetDrawable, Resources.GetDrawable).</summary>
        public static Drawable Create(Context context, int id)
        {
            var entry = ResourceTable.Lookup(id);
            if (entry?.Type == "color" || id == Android.Resource.Color.Transparent || id == Android.Resource.Color.White || id == Android.Resource.Color.Black)
                return new ColorDrawable(new Color(ResourceTable.GetColor(id))) { ResourceId = id };

            var xml = ResourceTable.GetXml(id);
            if (xml != null) return FromXml(context, xml.Root, id);
            if (ResourceTable.HasFile(id)) return new BitmapDrawable { ResourceId = id };
            throw new Resources.NotFoundException($"Resource ID #0x{id:x} is not a drawable");
        }

        private static Drawable FromXml(Context context, XElement element, int id)
        {
            string Attr(XElement e, string name) => (string)e.Attribute(XName.Get(name, LayoutInflater.AndroidNamespace));
            switch (element.Name.LocalName)
            {
                case "shape":
                    var shape = new GradientDrawable { ResourceId = id, Shape = Attr(element, "shape") ?? "rectangle" };
                    if (element.Element("solid") is { } solid && Attr(solid, "color") is { } fill) shape.SetColor(ColorOf(fill));
                    if (element.Element("stroke") is { } stroke)
                        shape.SetStroke((int)ResourceTable.ResolveDimension(Attr(stroke, "width") ?? "0", context), new Color(ColorOf(Attr(stroke, "color") ?? "#0000")));
                    if (element.Element("corners") is { } corners && Attr(corners, "radius") is { } radius) shape.SetCornerRadius(ResourceTable.ResolveDimension(radius, context));
                    return shape;
                case "layer-list":
                    // Only each item's drawable is kept. Item attributes such as left, top, right,
                    // bottom and id, which Android uses to inset and name layers, are ignored.
                    var layers = element.Elements("item").Select(item =>
                    {
                        return Attr(item, "drawable") is { } reference
                            ? Create(context, ResourceTable.ResolveReference(reference, "drawable"))
                            : item.Elements().Select(e => FromXml(context, e, 0)).FirstOrDefault() ?? new Drawable();
                    });
                    return new LayerDrawable(layers.ToArray()) { ResourceId = id };
                // Other root tags, such as selector or vector, give a plain Drawable here, where
                // Android inflates the matching subclass, such as StateListDrawable or
                // VectorDrawable.
                default:
                    return new Drawable { ResourceId = id };
            }
        }

        private static int ColorOf(string value) => value.StartsWith("@") ? ResourceTable.GetColor(ResourceTable.ResolveReference(value, "color")) : ResourceTable.ParseColor(value);

        public override string ToString() => ResourceTable.GetEntryName(ResourceId) ?? GetType().Name;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public string Shape { get; set; } = "rectangle";

        /// <summary>The fill colour (ARGB), if set.</summary>
        public int? FillColor { get; private set; }

        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public float CornerRadius { get; private set; }

        public void SetColor(int argb) => FillColor = argb;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;

        public LayerDrawable(Drawable[] layers) => _layers = layers ?? Array.Empty<Drawable>();

        public Drawable GetDrawable(int index) => _layers[index];
    }

    /// <summary>An icon for a shortcut or notification, from a drawable resource.</summary>
    public sealed class Icon : Java.Lang.Object
    {
        private Icon(int resId) => ResId = resId;

        public int ResId { get; }

        /// <summary>
        /// The context is ignored; Android takes its package name to find the resource.
        /// </summary>
        public static Icon CreateWithResource(Context context, int resId) => new Icon(resId);
    }
}
