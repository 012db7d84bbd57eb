/*
 * Maps an algorithm name or enum value to an IHashingAlgorithm that can compute a hash string and
 * check whether a string looks like one. Name lookup falls back to MD5 whenever the name does not
 * parse. Every implementation treats null or whitespace input as the empty string before hashing.
 */
using System;
using System.Linq;
using System.Text;
using MiroNor.Common.Utils;
using System.Security.Cryptography;

namespace MiroNor.Authorization.Common
{
    public static class Hashing
    {
        public static IHashingAlgorithm GetOrDefault(string algorithmName = null)
        {
            return GetHashingAlgorithm(algorithmName);
        }

        public static IHashingAlgorithm Get(Algorithms algorithm)
        {
            switch (algorithm)
            {
                case Algorithms.None:
                    return new NoneHash();
                case Algorithms.MD5:
                    return new MD5Hash();
                case Algorithms.SHA1:
                    return new SHA1Hash();
                default:
                    // Any value outside the three members lands here, including
                    // default(Algorithms), which is 0 because the members start at 1.
                    throw new ArgumentException($"The algorithm '{algorithm}' is not supported!", nameof(algorithm));
            }
        }

        private static IHashingAlgorithm GetHashingAlgorithm(string algorithmName)
        {
            // Parsing ignores case, so "sha1" selects SHA1, and null or "unknown" falls back to
            // MD5; a numeric string such as "7" parses but then throws in Get.
            if (!Enum.TryParse<Algorithms>(algorithmName, true, out var algorithm))
                algorithm = Algorithms.MD5;
            return Get(algorithm);
        }

        public enum Algorithms
        {
            None = 1,
            MD5 = 2,
            SHA1 = 3
        }

        /// <summary>
        /// Should not be used unless an explicit configuration is set!
        /// </summary>
        private class NoneHash : IHashingAlgorithm
        {
            public bool IsValidHash(string input)
            {
                // Any non-blank string counts as a valid value here, since nothing is transformed.
                return !string.IsNullOrWhiteSpace(input);
            }

            public string ComputeHash(string input)
            {
                // Blank input becomes the empty string, so "" and "   " give the same result.
                if (string.IsNullOrWhiteSpace(input))
                    input = "";

                return input;
            }
        }

        private class MD5Hash : IHashingAlgorithm
        {
            public bool IsValidHash(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                    return false;

                // MD5 has always 32 characters AND must be an hexadecimal string (only contain 0-9 and A-F)
                if (input.Length == 32)
                    return input.All(c => char.IsDigit(c) || ((c >= 'A') && (c <= 'F')) || ((c >= 'a') && (c <= 'f')));

                return false;
            }

            public string ComputeHash(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                    input = "";

                return MiroNor.Common.Utils.MD5Hash.ForString(input);
            }
        }

        private class SHA1Hash : IHashingAlgorithm
        {
            public bool IsValidHash(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                    return false;

                // SHA1 has always 40 characters AND must be an hexadecimal string (only contain 0-9 and A-F)
                if (input.Length == 40)
                    return input.All(c => char.IsDigit(c) || ((c >= 'A') && (c <= 'F')) || ((c >= 'a') && (c <= 'f')));

                return false;
            }

            public string ComputeHash(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                    input = "";

                SHA1 sha = System.Security.Cryptography.SHA1.Create();
                return BytesToString(sha.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }

            private static string BytesToString(byte[] bytes)
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte part in bytes)
                    sb.Append(part.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
