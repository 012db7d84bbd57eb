/*
 * Produces an uppercase hex SHA-1 fingerprint of a two-level settings dictionary. GetSettingsHash
 * rejects null, then the private overload copies both levels into key-sorted dictionaries and
 * serializes them with Json.NET. Sorting first means the hash does not depend on the order in
 * which the input dictionaries enumerate their entries. The byte overload hashes and hex-encodes
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using MiroNor.Common.Annotations;

namespace MiroNor.Configuration.Common
{
    public static class SettingsHelpers
    {
        public static string GetSettingsHash(
            [NotNull] IDictionary<string, IDictionary<string, object>> settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return ComputeSettingsHash(settings);
        }

        /// <remarks>
        ///     Necessary for unit testing.
        /// </remarks>
        internal static string ComputeSettingsHash(byte[] content)
        {
            using (HashAlgorithm sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(content);
                var hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    // "X2" writes two uppercase hex digits per byte, for example 10 as "0A", so
                    // the 20-byte SHA-1 result becomes a 40-character string.
                    hex.AppendFormat("{0:X2}", b);
                }
                return hex.ToString();
            }
        }

        private static string ComputeSettingsHash(IDictionary<string, IDictionary<string, object>> settings)
        {
            byte[] content;
            // An empty dictionary is hashed as zero bytes, not as serialized "{}" text, so it
            // yields the SHA-1 of empty input.
            if (settings.Count > 0)
            {
                var settingsSerialized = JsonConvert.SerializeObject(
                    new SortedDictionary<string, SortedDictionary<string, object>>(
                        settings
                            .ToDictionary(
                                kvp => kvp.Key,
                                kvp => new SortedDictionary<string, object>(kvp.Value)))
                );
                content = Encoding.UTF8.GetBytes(settingsSerialized);
            }
            else
            {
                content = new byte[0];
            }

            return ComputeSettingsHash(content);
        }
    }
}
