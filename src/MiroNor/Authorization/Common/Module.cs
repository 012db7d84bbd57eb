/*
 * Name and key constants for the module, with role names built by prefixing the key.
 */
namespace MiroNor.Authorization.Common {

    public static class Module {
        public const string ModuleName = "Authorization";
        public const string ModuleKey = "auth";

        /// <summary>
        /// Each role name is the key, a dot and a suffix, so Reader becomes "auth.Reader".
        /// </summary>
        public static class Roles {
            public const string SystemAdministrator = ModuleKey + ".SystemAdministrator";
            public const string Administrator = ModuleKey + ".Administrator";
            public const string Contributor = ModuleKey + ".Contributor";
            public const string Reader = ModuleKey + ".Reader";
            public const string Access = ModuleKey + ".Access";
        }
    }
}
