using System.Collections.Generic;
using System.Globalization;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Localization
{
    /// <summary>
    /// SupportedCultures is never null. Current is annotated CanBeNull, so callers must handle
    /// null. TryUpdateCulture also returns true when updating is not supported, so true alone does
    /// not prove the culture changed.
    /// </summary>
    public interface IUiCultureFeature
    {
        /// <summary>
        /// Gets a collection of cultures that are supported by this UI.
        /// </summary>
        [NotNull]
        IEnumerable<CultureInfo> SupportedCultures { get; }

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <remarks> The returned culture depends on the underlying UI implementation - i.e. if a user can set a culture
        /// directly in the UI, the returned culture might not be the <see cref="CultureInfo.CurrentCulture"/>
        /// but the culture selected by the user. It should not be null, though.</remarks>
        [CanBeNull] CultureInfo Current { get; }

        /// <summary>
        /// Tries to update the current culture.
        /// </summary>
        /// <returns> True if the current culture was properly updated or updating
        /// the culture is not supported. False, if updating the culture fails. </returns>
        bool TryUpdateCulture([NotNull] CultureInfo newCulture);
    }
}
