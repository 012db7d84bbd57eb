using System;
using System.IO;
using System.Security.Cryptography;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Cryptography
{
    /// <summary>
    /// Provides methods for encrypting and decrypting data.
    /// </summary>
    /// <remarks>
    /// <para>The AES algorithm is used for encryption and decryption.</para>
    /// </remarks>
    public sealed class SymmetricCryptoProvider : ICryptoProvider
    {
        /// <summary>
        /// Encrypts a byte-array using a key.
        /// </summary>
        /// <param name="content">The content to encrypt.</param>
        /// <param name="key">The password to use for encrypting.</param>
        /// <returns>The encrypted byte-array.</returns>
        public byte[] Encrypt([NotNull] byte[] content, [NotNull] string key)
        {
            // An empty payload is rejected, so an empty array cannot be encrypted.
            if (content == null || content.Length == 0)
                throw new ArgumentException("value is null or empty", nameof(content));
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("value is null or empty", nameof(key));

            return Transform(p => p.CreateEncryptor(p.Key, p.IV), content, key);
        }

        /// <summary>
        /// Decrypts a byte-array using a key.
        /// </summary>
        /// <param name="cipher">The content to decrypt.</param>
        /// <param name="key">The password to use for decryption.</param>
        /// <returns>The decrypted byte-array.</returns>
        public byte[] Decrypt([NotNull] byte[] cipher, [NotNull] string key)
        {
            if (cipher == null || cipher.Length == 0)
                throw new ArgumentException("value is null or empty", nameof(cipher));
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("value is null or empty", nameof(key));

            return Transform(p => p.CreateDecryptor(p.Key, p.IV), cipher, key);
        }

        private static byte[] Transform(Func<SymmetricAlgorithm, ICryptoTransform> cryptoTransformFactory, byte[] content, string key)
        {
            using (SymmetricAlgorithm provider = GetProvider())
            {
                // The salt comes from the key itself, so the same key always yields the same Key
                // and IV, and decryption can re-derive them without stored salt.
                byte[] hash = MD5Hash.ForString(key).AsStream().GetBytes();
                // This uses the constructor's default iteration count and hash, and changing
                // either makes existing ciphertext undecryptable.
                using (var rfc2898 = new Rfc2898DeriveBytes(key, hash)) // https://en.wikipedia.org/wiki/PBKDF2
                {
                    // Order matters: the Key takes the first 32 bytes of the derived stream
                    // (AES-256) and the IV the next 16. Swapping the two calls changes both
                    // values.
                    provider.Key = rfc2898.GetBytes(32);
                    provider.IV = rfc2898.GetBytes(16);
                }
                // The transform must be created after Key and IV are set, because the factories
                // read p.Key and p.IV.
                ICryptoTransform transform = cryptoTransformFactory(provider);

                // ReSharper disable AccessToDisposedClosure
                using (var stream = new MemoryStream())
                using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(content, 0, content.Length);
                    // This writes the last padded block. Without it, the output would lack its
                    // final block and decryption would fail.
                    cryptoStream.FlushFinalBlock();
                    return stream.GetBytes();
                }
                // ReSharper restore AccessToDisposedClosure
            }
        }

        private static SymmetricAlgorithm GetProvider()
        {
            return new AesCryptoServiceProvider();
        }
    }
}
