// Stand-in for Android.OS.Build (Mono.Android): the identity of the stand-in phone, which runs Android 10 (Q, API 29)
// for good: one SdkInt that every version switch of the app reads.
namespace Android.OS
{
    /// <summary>Android API levels.</summary>
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        Q = 29,
        R = 30,
    }

    /// <summary>Information about the device build.</summary>
    public static class Build
    {
        public static string Manufacturer => "MiroNor";

        public static string Model => "Stand-in Phone";

        public static string Id => "QQ3A.200805.001";

        public static string Fingerprint => "mironor/standin/phone:10/" + Id + "/1:user/release-keys";

        /// <summary>The version of the Android platform.</summary>
        public static class VERSION
        {
            /// <summary>The API level: Android 10 (Q).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}
