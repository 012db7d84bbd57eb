// Stand-in for Android.Resource (Mono.Android): the framework resource ids (android.R) the app's code names.
namespace Android
{
    /// <summary>
    /// Holds only a few of the framework's resource ids.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            /// <summary>The frame of a window that holds the content view.</summary>
            public const int Content = 0x01020002;
        }

        public sealed class Attribute
        {
            public const int ProgressBarStyle = 0x01010077;
        }

        public sealed class Color
        {
            public const int Black = 0x0106000c;
            public const int Transparent = 0x0106000d;
            public const int White = 0x0106000b;
        }
    }
}
