/*
 * Converts between BitArray and bytes or unsigned numbers, treating the lowest bit index as the
 * most significant bit. The byte conversions map array bit i*8+j to bit 7-j of byte i. SetNumber
 * and GetNumber write and read a field of 1 to 24 bits in that same order, so a value written by
 * one is read back unchanged by the other. The ToBitArray overloads size a new array and fill it
 * through FromByte or FromBytes.
 */
using System;
using System.Collections;


namespace MiroNor.Common.Extensions
{
    public static class BitArrayExtensions
    {
        /// <summary>
        ///     Sets the bits from a byte array, most significant bit of each byte first
        /// </summary>
        public static void FromBytes(this BitArray @this, byte[] bytes)
        {
            // The array must hold exactly eight bits per byte. Clearing it first means only the
            // set bits need writing. Example: byte 5 (00000101) at i=0 sets indices 5 and 7.
            if (@this.Length != bytes.Length*8)
                throw new ArgumentException("BitArray length must be equal to bytes!", nameof(@this));
            @this.SetAll(false);
            for (var i = 0; i < bytes.Length; i++)
                for (var j = 0; j < 8; j++)
                    if ((byte)(bytes[i] >> (7 - j)) % 2 == 1)
                        @this.Set(i*8+j, true);
        }

        public static void FromByte(this BitArray @this, byte @byte)
        {
            // Same bit order as FromBytes, for a single byte in an array of exactly 8 bits.
            if (@this.Length != 8)
                throw new ArgumentException("BitArray length must be equal to bytes!", nameof(@this));
            @this.SetAll(false);
            for (var j = 0; j < 8; j++)
                if ((byte) (@byte >> (7 - j)) % 2 == 1)
                    @this.Set(j,true);
        }

        public static byte[] ToBytes(this BitArray @this)
        {
            // An empty array throws here too, since the length must be at least 8.
            if (@this.Length < 8 || @this.Length % 8 != 0)
                throw new ArgumentException("BitArray length must be a multiple of 8!", nameof(@this));
            var bytecount = (@this.Length / 8);
            var ret = new byte[bytecount];
            for (var i = 0; i < bytecount; i++)
            {
                byte curbyte = 0;
                // Bit j of the array becomes bit 7-j of the byte, which undoes FromBytes.
                for (var j = 0; j < 8; j++)
                    if (@this.Get(i*8+j))
                        curbyte |= (byte)(1 << (7 - j));
                ret[i] = curbyte;
            }
            return ret;
        }

        /// <summary>
        /// Writes nr into bits index through index+bits-1, most significant bit first. Example:
        /// index 3, bits 4, nr 6 (0110) sets indices 3 to 6 to false, true, true, false.
        /// </summary>
        public static void SetNumber(this BitArray @this, int index, int bits, uint nr)
        {
            if (@this.Length < index + bits)
            {
                throw new ArgumentOutOfRangeException("BitArray is too small for the specified index and bitcount!");
            }
            if (bits < 1 || bits > 24)
            {
                throw new ArgumentOutOfRangeException("Function only handles 1-24 bits!");
            }
            // Rejects values wider than the field, for example nr 16 with bits 4, by checking
            // against the mask table below.
            if (nr > MaxValues[bits])
            {
                throw new ArgumentOutOfRangeException("Nr supplied takes more than the specified bits");
            }
            for (int i=0;i<bits;i++)
            {
                @this.Set(index + i, (((nr >> (bits - i - 1)) & 1) == 1));
            }
        }

        /// <summary>
        ///  Extract unsigned number from bit sequence with length up to 24 bits
        /// </summary>
        public static uint GetNumber(this BitArray @this, int index, int bits)
        {
            // Reading with the same index and width that SetNumber used returns the original
            // value. Bits outside the window are ignored.
            if (@this.Length < index + bits)
                throw new ArgumentOutOfRangeException("BitArray is too small for the specified index and bitcount!");
            if (bits <1 || bits>24)
                throw new ArgumentOutOfRangeException("Function only handles 1-24 bits!");
            uint ret = 0;
            for (var i = 0; i < bits; i++)
            {
                if (@this.Get(index+i))
                    ret |= (uint)1 << (bits - 1 - i);
            }
            return ret;
        }

        public static BitArray ToBitArray(this byte @byte)
        {
            var ret = new BitArray(8);
            FromByte(ret, @byte);
            return ret;
        }
        public static BitArray ToBitArray(this byte[] @byte)
        {
            var ret = new BitArray(@byte.Length*8);
            FromBytes(ret, @byte);
            return ret;
        }

        /// <summary>
        /// Entry n has its n lowest bits set, so it is the largest value that fits in n bits. Index
        /// 0 holds 0.
        /// </summary>
        static readonly uint[] MaxValues =
        {
            0,
            0b1,
            0b11,
            0b111,
            0b1111,
            0b11111,
            0b111111,
            0b1111111,
            0b11111111,
            0b111111111,
            0b1111111111,
            0b11111111111,
            0b111111111111,
            0b1111111111111,
            0b11111111111111,
            0b111111111111111,
            0b1111111111111111,
            0b11111111111111111,
            0b111111111111111111,
            0b1111111111111111111,
            0b11111111111111111111,
            0b111111111111111111111,
            0b1111111111111111111111,
            0b11111111111111111111111,
            0b111111111111111111111111,
            0b1111111111111111111111111,
            0b11111111111111111111111111,
            0b111111111111111111111111111,
            0b1111111111111111111111111111,
            0b11111111111111111111111111111,
            0b111111111111111111111111111111,
            0b1111111111111111111111111111111,
            0b11111111111111111111111111111111
        };
    }
}
