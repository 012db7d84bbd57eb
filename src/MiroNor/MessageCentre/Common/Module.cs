namespace MiroNor.MessageCentre.Common
{
    /// <summary>
    /// Module
    /// </summary>
    public static class Module
    {
        public const string ModuleName = "Message Centre";
        /// <summary>
        /// Every role name below starts with this key and a dot; keep them in step if the key
        /// changes.
        /// </summary>
        public const string ModuleKey = "mc";

        public static class Roles
        {
            /// <summary>
            /// Role: SystemAdministrator
            /// </summary>
            public const string SystemAdministrator = "mc.SystemAdministrator";
            /// <summary>
            /// Role: Administrator
            /// </summary>
            public const string Administrator = "mc.Administrator";
            /// <summary>
            /// Role: Contributor
            /// </summary>
            public const string Contributor = "mc.Contributor";
            /// <summary>
            /// Role: Reader
            /// </summary>
            public const string Reader = "mc.Reader";
            /// <summary>
            /// Role: Access
            /// </summary>
            public const string Access = "mc.Access";
        }
    }

    /// <summary>
    /// Values run from 1 to 5 rather than by bit, and Queue equals Socket | Sms, so providers must
    /// not be combined with |.
    /// </summary>
    public enum ProviderType
    {
        None = 0,
        Socket = 0x01,
        Sms = 0x02,
        Queue = 0x03,
        Pns = 0x04,
        Pooling = 0x05
    }
}
