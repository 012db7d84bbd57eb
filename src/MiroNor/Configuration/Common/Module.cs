namespace MiroNor.Configuration.Common
{
    /// <summary>
    /// Contains static information about *Configuration* Module.
    /// </summary>
    public static class Module
    {
        /// <summary>
        /// References the name of the *Configuration* Module.
        /// </summary>
        public const string ModuleName = "Configuration";
        /// <summary>
        /// References the key of the *Configuration* Module.
        /// </summary>
        public const string ModuleKey = "configuration";

        /// <summary>
        /// Contains constants representing the names of various MiroNor *Configuration* Roles.
        /// </summary>
        public static class Roles
        {
            /// <summary>
            /// Each role name is ModuleKey, a dot, then the role. Keep this prefix when adding
            /// roles. Editing an existing string changes the name the role is known by.
            /// </summary>
            public const string SystemAdministrator = "configuration.SystemAdministrator";
            public const string Administrator = "configuration.Administrator";
            public const string Contributor = "configuration.Contributor";
            public const string Reader = "configuration.Reader";
            public const string Access = "configuration.Access";
        }
    }
}
