// Stand-in for Android.Content.Res (Mono.Android): Resources and themes over AN2's ResourceTable (the app's values
// read from its res folders), colour state lists, typed arrays that give the defaults asked for, and the assets
// folder the device names (AndroidRuntime.AssetsFolder).
using System;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>Access to the app's resources.</summary>
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }

        /// <summary>The screen of the stand-in phone: 720x1280 at 320 dpi (density 2).</summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public float GetDimension(int id) => ResourceTable.GetDimension(id, DisplayMetrics.Density, DisplayMetrics.ScaledDensity);

        public Color GetColor(int id) => new Color(ResourceTable.GetColor(id));

        public int GetColor(int id, Theme theme) => ResourceTable.GetColor(id);

        public string GetString(int id) => ResourceTable.GetString(id);

        public Theme NewTheme() => new Theme();

        /// <summary>Thrown for a resource id that does not exist.</summary>
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }

            public NotFoundException(string name) : base(name) { }
        }

        /// <summary>The values of theme attributes: a style applied on the app's resources.</summary>
        public sealed class Theme : Java.Lang.Object
        {
            internal Theme() { }

            /// <summary>The last style applied (0 when none).</summary>
            public int StyleResId { get; private set; }

            public void ApplyStyle(int resId, bool force) => StyleResId = resId;

            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) =>
                ResourceTable.ResolveThemeAttribute(StyleResId, resid, outValue);
        }
    }

    /// <summary>Colours for view states; the stand-in keeps one colour.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int color) => DefaultColor = color;

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color.ToArgb());

        public static ColorStateList ValueOf(int color) => new ColorStateList(color);
    }

    /// <summary>Values of styled attributes; the stand-in gives the defaults asked for.</summary>
    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray(int length) => Length = length;

        public int Length { get; }

        public int GetColor(int index, int defValue) => defValue;

        public void Recycle() { }
    }

    /// <summary>The app's assets: files under the device's assets folder.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }

        public string[] List(string path)
        {
            var folder = FullPath(path);
            return Directory.Exists(folder)
                ? Directory.EnumerateFileSystemEntries(folder).Select(System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                : Array.Empty<string>();
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = FullPath(fileName);
            return File.Exists(path) ? new AssetFileDescriptor(path) : throw new Java.IO.FileNotFoundException(fileName);
        }

        private static string FullPath(string path) => System.IO.Path.Combine(App.AndroidRuntime.AssetsFolder ?? string.Empty, path ?? string.Empty);
    }

    /// <summary>An asset opened for reading: its file and the part of it that is the asset.</summary>
    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset => 0;

        public long Length { get; }

        public void Close() { }
    }
}
