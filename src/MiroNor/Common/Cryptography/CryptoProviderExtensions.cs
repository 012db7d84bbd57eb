namespace MiroNor.Common.Cryptography
{
    /// <summary>
    /// Contains methods for handling <see cref="ICryptoProvider" /> instances.
    /// </summary>
    public static class CryptoProviderExtensions
    {
        /// <summary>
        /// Encloses the given <see cref="ICryptoProvider" /> in order to provide a default password as key.
        /// </summary>
        /// <param name="provider">The crypto provider to wrap.</param>
        /// <remarks>If the given <see cref="ICryptoProvider" /> does not already provide a default key, the input object will be wrapped.</remarks>
        public static ICryptoProvider WithDefaultKey(this ICryptoProvider provider)
        {
            // A null provider is returned as null, and an already wrapped provider is returned
            // unchanged so that it is never wrapped twice.
            switch (provider)
            {
                case null:
                    return null;
                case CryptoProviderWithDefaultKey _:
                    return provider;
                default:
                    return new CryptoProviderWithDefaultKey(provider);
            }
        }

        /// <summary>
        /// Replaces a missing key with a fixed one and passes every call through to the wrapped
        /// provider.
        /// </summary>
        private class CryptoProviderWithDefaultKey : ICryptoProvider
        {
            /// <summary>
            /// Any data encrypted without an explicit key uses this value, so changing it makes
            /// that data undecryptable.
            /// </summary>
            private const string DefaultKey = "<default-key-placeholder>";

            private readonly ICryptoProvider _internalProvider;

            public CryptoProviderWithDefaultKey(ICryptoProvider provider)
            {
                _internalProvider = provider;
            }

            public byte[] Encrypt(byte[] content, string key)
            {
                return _internalProvider.Encrypt(content, GetKeyOrDefault(key));
            }

            public byte[] Decrypt(byte[] cipher, string key)
            {
                return _internalProvider.Decrypt(cipher, GetKeyOrDefault(key));
            }

            private string GetKeyOrDefault(string key)
            {
                // Whitespace-only keys are replaced too, because SymmetricCryptoProvider rejects
                // them.
                return string.IsNullOrWhiteSpace(key) ? DefaultKey : key;
            }
        }
    }
}
