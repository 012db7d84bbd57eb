/*
 * Immutable holder of a name, a type and a value string. The constructor is private and the three
 * properties are explicit interface members, so callers create it through New and read it only
 * through an IAddress reference.
 */
using System;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;

namespace MiroNor.Common.Primitives
{
    public sealed class Address : IAddress
    {
        [NotNull]private readonly string _name;
        [NotNull]private readonly string _type;
        [NotNull]private readonly string _value;

        /// <summary>
        /// Stores the three strings exactly as passed and does not check them for null.
        /// </summary>
        [NotNull]
        public static IAddress New([NotNull] string name, [NotNull] string type, [NotNull] string value)
            => new Address(name, type, value);

        private Address([NotNull] string name, [NotNull] string type, [NotNull] string value)
        {
            _name  = name;
            _type  = type;
            _value = value;
        }

        [NotNull]
        string IAddress.Name => _name;

        [NotNull]
        string IAddress.Type => _type;

        [NotNull]
        string IAddress.Value => _value;
    }
}
