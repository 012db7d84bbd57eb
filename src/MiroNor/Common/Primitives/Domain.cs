/*
 * Immutable domain value that pairs a name with a Guid, which is read back as IDomain.Huid.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Primitives
{
    public sealed class Domain : IDomain
    {
        private readonly Guid _id;
        [NotNull]private readonly string _name;

        /// <summary>
        /// When no id is passed, each call gets a fresh Guid, so two domains with the same name
        /// still have different ids.
        /// </summary>
        [NotNull]
        public static IDomain New([NotNull] string name, Guid? id = null) => new Domain(id ?? Guid.NewGuid(), name);

        private Domain(Guid id, [NotNull] string name)
        {
            _id    = id;
            _name  = name;
        }

        Guid IDomain.Huid => _id;

        string IDomain.Name => _name;
    }
}
