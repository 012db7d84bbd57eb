/*
 * Exercises SymmetricCryptoProvider with byte-level round trips. Encrypting with a password and
 * decrypting with the same one must restore the input. Empty input, a blank password, null cipher
 * text and a wrong password must each be refused.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MiroNor.Common.Cryptography;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class CryptoTests
    {
        [Fact]
        public void SymmetricEncryptionRoundTrips()
        {
            var provider = new SymmetricCryptoProvider();
            var plain = Encoding.UTF8.GetBytes("secret message");

            var cipher = provider.Encrypt(plain, "password");

            Assert.NotEqual(plain, cipher);
            // The 14-byte UTF-8 message is expected to grow to exactly 16 bytes.
            Assert.Equal(16, cipher.Length);
            // Encryption is expected to be deterministic: the same input and password give the
            // same bytes again.
            Assert.Equal(cipher, provider.Encrypt(plain, "password"));
            Assert.Equal(plain, provider.Decrypt(cipher, "password"));
            Assert.NotEqual(cipher, provider.Encrypt(plain, "other"));

            var withDefault = provider.WithDefaultKey();
            Assert.Same(withDefault, withDefault.WithDefaultKey());
            // Under the default key, a null password and a blank one are both accepted and must
            // decrypt each other's output.
            Assert.Equal(plain, withDefault.Decrypt(withDefault.Encrypt(plain, null), " "));
        }

        [Fact]
        public void InvalidInputIsRefused()
        {
            var provider = new SymmetricCryptoProvider();

            Assert.Throws<ArgumentException>(() => provider.Encrypt(new byte[0], "password"));
            Assert.Throws<ArgumentException>(() => provider.Encrypt(new byte[] { 1 }, " "));
            Assert.Throws<ArgumentException>(() => provider.Decrypt(null, "password"));
            Assert.ThrowsAny<CryptographicException>(() => provider.Decrypt(provider.Encrypt(new byte[] { 1, 2, 3 }, "password"), "wrong"));
        }
    }
}
