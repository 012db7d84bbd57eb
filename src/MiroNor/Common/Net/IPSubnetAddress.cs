/*
 * Masks an IP address down to its network prefix and tests whether other addresses fall inside
 * that prefix. TryParse splits "address/bits" text, the constructor masks the address bytes before
 * handing them to the base class, and Contains masks each candidate with the same bit count before
 * comparing byte by byte.
 */
using System;
using System.Net;

using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net
{

    /// <summary>
    /// Represents an IPv4 or IPv6 address with sub-net.
    /// </summary>
    public sealed class IPSubnetAddress
        : IPAddress
    {
        /// <summary>
        /// Masked bytes are cached once so Contains does not re-read the base address on every
        /// call.
        /// </summary>
        private readonly byte[] _networkAddress;

        /// <summary>
        /// A bit count above the address length keeps every bit, and zero or negative clears every
        /// bit.
        /// </summary>
        public IPSubnetAddress(IPAddress address, int networkBits)
            : base(Mask(address.GetAddressBytes(), networkBits))
        {
            _networkAddress = GetAddressBytes();
            NetworkBits = networkBits;
        }

        public int NetworkBits { get; }

        /// <summary>
        /// Determine whether the given <paramref name="address"/> is contained in this subnet.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool Contains(IPAddress address)
        {
            var otherAddressBytes = Mask(address.GetAddressBytes(), NetworkBits);
            // IPv4 and IPv6 give 4 and 16 bytes, so mixing families never matches.
            if (otherAddressBytes.Length != _networkAddress.Length) return false;

            for (var i = 0; i < _networkAddress.Length; i++)
            {
                if (_networkAddress[i] != otherAddressBytes[i])
                    return false;
            }
            return true;
        }

        ///<inheritdoc cref="TryParse" />
        [NotNull]
        public static IPSubnetAddress Parse([NotNull]string subnet)
        {
            if (!TryParse(subnet, out var result))
                throw new ArgumentException("Should contain an ip address with optional subnet bits (xxx/yy)", nameof(subnet));

            return result;
        }

        /// <summary>
        /// Try to parse the <paramref name="subnet"/> into an <see cref="IPSubnetAddress"/>.
        /// </summary>
        public static bool TryParse([NotNull]string subnet, out IPSubnetAddress result)
        {
            var portions = subnet.Split('/');
            if (portions.Length < 1 || !IPAddress.TryParse(portions[0], out var address))
                result = null;
            else if (portions.Length < 2)
                result = new IPSubnetAddress(address, address.GetAddressBytes().Length * 8);
            else
            {
                if (int.TryParse(portions[1], out var bits))
                    result = new IPSubnetAddress(address, bits);
                else
                    result = null;
            }

            return result != null;
        }


        private static byte[] Mask(byte[] bytes, int bits)
        {
            var result = new byte[bytes.Length];

            for (var i = 0; i < bytes.Length; i++)
            {
                int mask = 0;
                for (var shift = 7; shift >= 0 && bits > 0; shift--, bits--)
                    mask |= 1 << shift;

                result[i] = (byte)(bytes[i] & mask);
            }

            return result;
        }
    }
}
