using System.Resources;

// ReSharper disable once CheckNamespace

#pragma warning disable 1591
namespace MiroNor.Authorization.Portable.Resources
#pragma warning restore 1591
{
    /// <summary>
    ///     Exposes each string resource as a (binding-friendly) property
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Static, so every LocalizedStrings instance shares the one Strings object created on
        /// first access.
        /// </summary>
        private static Strings _strings;

        /// <summary>
        ///     Gets the string resources.
        /// </summary>
        /// <returns>
        ///     <see cref="Strings" />
        /// </returns>
        public Strings Strings => _strings ?? (_strings = new Strings());
    }
}
