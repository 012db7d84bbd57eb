/*
 * A named role that lists the roles it directly implies; For prefixes the name with a module, so
 * Reader.For("Billing") gives "Billing.Reader".
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Common
{
    public sealed class BaseRole: IRole
    {
        internal BaseRole(string name, params BaseRole[] implicitRoles)
        {
            Name = name;
            ImplicitRoles = implicitRoles;
        }

        public string Name { get; }

        public IEnumerable<BaseRole> ImplicitRoles { get; }

        public string For([NotNull] string module) => $"{module}.{Name}";
    }
}
