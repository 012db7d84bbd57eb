using System;

namespace MiroNor.Common.Droid.Localization
{
    /// <summary>
    /// Represents a culture identifier of the platform (e.g. "gsw-CH" or "en_US").
    /// </summary>
    public class PlatformCulture
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformCulture"/> class.
        /// </summary>
        /// <param name="platformCulture">The culture identifier of the platform.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="platformCulture"/> is empty.</exception>
        public PlatformCulture(string platformCulture)
        {
            // Rejects null, empty and whitespace-only identifiers.
            if (string.IsNullOrWhiteSpace(platformCulture))
            {
                throw new ArgumentException("A culture identifier is expected.", nameof(platformCulture));
            }

            // Splitting on both '-' and '_' accepts "gsw-CH" and "en_US" alike, e.g. "en_US" gives
            // "en". An identifier without a separator is returned whole.
            LanguageCode = platformCulture.Split('-', '_')[0];
        }

        /// <summary>
        /// Gets the language part of the identifier (e.g. "gsw").
        /// </summary>
        public string LanguageCode { get; }
    }
}
