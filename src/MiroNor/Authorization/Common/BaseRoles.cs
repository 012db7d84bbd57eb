/*
 * Defines the fixed set of base roles and exposes them as an enumerable collection. Each role
 * implies only the next lower one: SystemAdministrator, Administrator, Contributor, Reader, while
 * Access stands alone.
 */
using System.Collections;
using System.Collections.Generic;

namespace MiroNor.Authorization.Common
{
    public sealed class BaseRoles: IEnumerable<BaseRole>
    {
        public static BaseRole SystemAdministrator { get; }
        public static BaseRole Administrator { get; }
        public static BaseRole Contributor { get; }
        public static BaseRole Reader { get; }
        public static BaseRole Access { get; }
        public static BaseRoles All { get;}
        /// <summary>
        /// The roles must be created before All, because the private constructor reads these static
        /// properties; building All first would fill its list with nulls.
        /// </summary>
        static BaseRoles()
        {
            Access = new BaseRole("Access");
            Reader = new BaseRole("Reader");
            Contributor = new BaseRole("Contributor", Reader);
            Administrator = new BaseRole("Administrator", Contributor);
            SystemAdministrator = new BaseRole("SystemAdministrator", Administrator);
            All = new BaseRoles();
        }

        private readonly IEnumerable<BaseRole> _all;

        private BaseRoles()
        {
            // Enumeration order runs from most to least privileged.
            _all = new List<BaseRole>
            {
                SystemAdministrator,
                Administrator,
                Contributor,
                Reader,
                Access
            };
        }

        IEnumerator<BaseRole> IEnumerable<BaseRole>.GetEnumerator() => _all.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<BaseRole>) this).GetEnumerator();
    }
}
