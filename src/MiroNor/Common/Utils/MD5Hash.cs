using System;
using System.Security.Cryptography;
using System.Text;

namespace MiroNor.Common.Utils
{
    /// <summary>
    /// MD5 hashes of texts, as hexadecimal strings.
    /// </summary>
    public static class MD5Hash
    {
        /// <summary>
        /// Returns the MD5 hash of the UTF-8 bytes of <paramref name="input"/> as 32 lower-case hexadecimal digits.
        /// </summary>
        public static string ForString(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
