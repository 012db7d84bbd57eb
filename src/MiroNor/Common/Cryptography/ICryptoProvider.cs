namespace MiroNor.Common.Cryptography
{
    /// <summary>
    /// Encrypts and decrypts data with a password as key.
    /// </summary>
    public interface ICryptoProvider
    {
        /// <summary>
        /// Encrypts a byte-array using a key.
        /// </summary>
        /// <param name="content">The content to encrypt.</param>
        /// <param name="key">The password to use for encrypting.</param>
        /// <returns>The encrypted byte-array.</returns>
        byte[] Encrypt(byte[] content, string key);

        /// <summary>
        /// Decrypts a byte-array using a key.
        /// </summary>
        /// <param name="cipher">The content to decrypt.</param>
        /// <param name="key">The password to use for decryption.</param>
        /// <returns>The decrypted byte-array.</returns>
        byte[] Decrypt(byte[] cipher, string key);
    }
}
