/*
 * Immutable role that wraps only a name; it is created through New and read through IRole.Name.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Primitives
{
    public sealed class Role : IRole
    {
        private readonly string _name;

        [NotNull]
        public static IRole New(string name) => new Role(name);

        private Role(string name)
        {
            _name  = name;
        }

        string IRole.Name => _name;
    }
}
