using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common
{
    /// <summary>
    /// A hierarchical id packed into a <see cref="Guid"/> (read big-endian): the first 14 bytes hold the path,
    /// i.e. the addresses of all ancestors followed by the own address, bit after bit from the most significant bit on;
    /// byte 14 holds the number of parent bits and byte 15 the number of address bits.
    /// </summary>
    public sealed class Huid : IEquatable<Huid>
    {
        private const int ParentBitsIndex = 14;
        private const int AddressBitsIndex = 15;
        /// <summary>
        /// The path gets the 14 bytes before the two count bytes, 14 * 8 = 112 bits, so a path with
        /// 14 levels of 8 bits fills it.
        /// </summary>
        private const uint MaxPathBits = ParentBitsIndex * 8;

        /// <summary>
        /// The root of all ids (no parent bits, 8 address bits, address 1).
        /// </summary>
        [NotNull]
        public static readonly Huid Root = new Huid(null, 8, 1);

        /// <summary>
        /// The parent of all customer domains.
        /// </summary>
        [NotNull]
        public static readonly Huid Customers = new Huid(Root, 8, 1);

        /// <summary>
        /// The second child of Root (path bytes 0x01 0x02), under which the application ids are
        /// laid out.
        /// </summary>
        [NotNull]
        private static readonly Huid AppsRoot = new Huid(Root, 8, 2);

        /// <summary>
        /// The ids reserved for the applications.
        /// </summary>
        public static class Apps
        {
            [NotNull]
            public static readonly Huid Authorization = new Huid(AppsRoot, 8, 1);

            [NotNull]
            public static readonly Huid Configuration = new Huid(AppsRoot, 8, 2);
        }

        private readonly Guid _value;
        private readonly byte[] _bytes;

        /// <summary>
        /// Wraps any Guid as it is; the count bytes are not checked, so they may describe a path
        /// longer than 112 bits.
        /// </summary>
        private Huid(Guid value)
        {
            _value = value;
            _bytes = value.ToByteArray(true);
        }

        /// <summary>
        /// Creates the id of the child with the given address in an address space of the given width below the parent.
        /// </summary>
        public Huid([CanBeNull] Huid parent, uint addressBits, uint address)
        {
            // The child's path starts where the parent's ends: Root spans bits 0 to 7, so
            // Customers' address starts at bit 8.
            var parentBits = parent == null ? 0 : parent.ParentBits + parent.AddressBits;
            // Width runs from 1 to 32 because the address is a uint, and the whole path must stay
            // within 112 bits.
            if (addressBits < 1 || addressBits > 32 || parentBits + addressBits > MaxPathBits)
                throw new ArgumentOutOfRangeException(nameof(addressBits));
            // Skipped at width 32, where every uint fits; C# masks a uint shift count to 5 bits,
            // so a shift by 32 would not clear it.
            if (addressBits < 32 && address >> (int)addressBits != 0)
                throw new ArgumentOutOfRangeException(nameof(address));

            _bytes = new byte[16];
            // Only the 14 path bytes are copied; the count bytes are written below for the child.
            if (parent != null)
                Array.Copy(parent._bytes, _bytes, ParentBitsIndex);
            // Writes the address most significant bit first: Customers (width 8, address 1) sets
            // byte 1 to 0x01 after Root's byte 0 of 0x01.
            for (var i = 0u; i < addressBits; i++)
                SetBit(parentBits + i, (address >> (int)(addressBits - 1 - i) & 1) != 0);
            _bytes[ParentBitsIndex] = (byte)parentBits;
            _bytes[AddressBitsIndex] = (byte)addressBits;
            // Built big-endian so the Guid's text shows the path bytes in order; equality and
            // hashing use this value.
            _value = new Guid(_bytes, true);
        }

        /// <summary>
        /// Gets the number of bits taken by the addresses of all ancestors.
        /// </summary>
        public uint ParentBits => _bytes[ParentBitsIndex];

        /// <summary>
        /// Gets the width of the address space this id's address belongs to.
        /// </summary>
        public uint AddressBits => _bytes[AddressBitsIndex];

        /// <summary>
        /// Gets the address of this id within its parent.
        /// </summary>
        public uint Address
        {
            get
            {
                var address = 0u;
                // Reads at most 32 bits, since a Guid from outside may claim a wider address than
                // a uint holds.
                for (var i = 0u; i < AddressBits && i < 32; i++)
                    address = address << 1 | (GetBit(ParentBits + i) ? 1u : 0u);
                return address;
            }
        }

        /// <summary>
        /// Determines whether the first <paramref name="bits"/> bits of the path equal those of the given id.
        /// </summary>
        public bool StartsWith([NotNull] Huid other, uint bits)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Bits past the path area are never compared; GetBit would read them as 0 on both
            // sides anyway.
            for (var i = 0u; i < bits && i < MaxPathBits; i++)
            {
                if (GetBit(i) != other.GetBit(i))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether this id is a direct child of the given one.
        /// </summary>
        public bool IsChildOf([CanBeNull] Huid parent)
        {
            // The child's parent bits must equal the parent's whole path length, so grandchildren
            // are not matched.
            return parent != null
                   && ParentBits == parent.ParentBits + parent.AddressBits
                   && StartsWith(parent, ParentBits);
        }

        /// <summary>
        /// Determines whether this id is below the given one (at any depth).
        /// </summary>
        public bool IsDescendantOf([CanBeNull] Huid ancestor)
        {
            if (ancestor == null)
                return false;

            var ancestorBits = ancestor.ParentBits + ancestor.AddressBits;
            // Self is excluded because its ParentBits is smaller than its own path length;
            // Authorization (ParentBits 16) descends from Root (length 8).
            return ParentBits >= ancestorBits && StartsWith(ancestor, ancestorBits);
        }

        public bool IsDescendantOrSelfOf([CanBeNull] Huid ancestor)
        {
            // Equals(null) is false, so a null ancestor gives false.
            return Equals(ancestor) || IsDescendantOf(ancestor);
        }

        public bool IsAncestorOrSelfOf([CanBeNull] Huid descendant)
        {
            return descendant != null && descendant.IsDescendantOrSelfOf(this);
        }

        /// <summary>
        /// Returns the nearest of the given ids that this id descends from, or null if there is none.
        /// </summary>
        [CanBeNull]
        public Huid GetClosestParent([NotNull] IEnumerable<Huid> candidates)
        {
            if (candidates == null) throw new ArgumentNullException(nameof(candidates));

            Huid closest = null;
            foreach (var candidate in candidates)
            {
                // A deeper candidate has more parent bits; on a tie the first one seen is kept.
                if (IsDescendantOf(candidate) && (closest == null || candidate.ParentBits > closest.ParentBits))
                    closest = candidate;
            }
            return closest;
        }

        private bool GetBit(uint index)
        {
            // Indexes at or past 112 read as 0 instead of reaching the count bytes.
            return index < MaxPathBits && (_bytes[index / 8] & (0x80 >> (int)(index % 8))) != 0;
        }

        private void SetBit(uint index, bool value)
        {
            if (value)
                _bytes[index / 8] |= (byte)(0x80 >> (int)(index % 8));
            else
                _bytes[index / 8] &= (byte)~(0x80 >> (int)(index % 8));
        }

        public bool Equals(Huid other)
        {
            return !ReferenceEquals(other, null) && _value == other._value;
        }

        public override bool Equals(object obj)
        {
            // A plain Guid with the same value also counts as equal.
            return obj is Huid huid ? Equals(huid) : obj is Guid guid && _value == guid;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value.ToString();
        }

        public static implicit operator Guid([CanBeNull] Huid huid)
        {
            // A null id converts to Guid.Empty.
            return huid?._value ?? Guid.Empty;
        }

        public static implicit operator Huid(Guid value)
        {
            // Any Guid converts, with no check of its count bytes.
            return new Huid(value);
        }
    }
}
