// Stand-in for Android.Util (Mono.Android): the logcat (kept in memory, the last 2000 lines, for the device program:
// AndroidRuntime.Logcat), typed values and dimension units, display metrics, and the attribute set of an inflated view.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    /// <summary>Writes to the logcat.</summary>
    public static class Log
    {
        private const int Capacity = 2000;
        private static readonly Queue<string> Lines = new Queue<string>();

        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);

        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);

        public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);

        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {"VDIWEA"[(int)priority - 2]}/{tag}: {msg}";
            lock (Lines)
            {
                Lines.Enqueue(line);
                while (Lines.Count > Capacity) Lines.Dequeue();
            }

            return line.Length;
        }

        internal static string[] Snapshot()
        {
            lock (Lines) return Lines.ToArray();
        }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    /// <summary>A dynamically typed data value (of a theme attribute here).</summary>
    public class TypedValue : Java.Lang.Object
    {
        public const int TypeNull = 0;
        public const int TypeReference = 1;
        public const int TypeString = 3;
        public const int TypeFloat = 4;
        public const int TypeDimension = 5;
        public const int TypeIntDec = 16;
        public const int TypeIntBoolean = 18;
        public const int TypeIntColorArgb8 = 28;

        public int Type;
        public int Data;
        public int ResourceId;

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => value,
        };
    }

    /// <summary>The size and density of the display.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;

        public float ScaledDensity { get; set; } = 2f;

        public int DensityDpi { get; set; } = 320;

        public int WidthPixels { get; set; } = 720;

        public int HeightPixels { get; set; } = 1280;
    }

    /// <summary>The attributes of an XML element (a view in a layout).</summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}
