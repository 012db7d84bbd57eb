using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Theming
{
    /// <summary>
    /// SetTheme also returns true when setting a theme is not supported, so true does not prove a
    /// change. Current is annotated CanBeNull, so handle null. Palette is optional.
    /// </summary>
    public interface IUiThemingFeature
    {
        [NotNull]
        IEnumerable<ITheme> AvailableThemes { get; }

        /// <summary>
        /// Gets the current theme.
        /// </summary>
        /// <remarks> The returned theme depends on the underlying UI implementation - i.e. if a user can set the theme
        /// directly in the UI, the returned theme might not be the theme used in the current application scope
        /// but the theme selected by the user. It should not be null, though.</remarks>
        [CanBeNull]
        ITheme Current { get; }

        /// <summary>
        /// Sets a theme,
        /// </summary>
        /// <returns> True if the current theme was properly updated or updating
        /// the theme is not supported. False, if updating the theme fails. </returns>
        bool SetTheme([NotNull] ITheme theme, [CanBeNull] string palette = null);
    }
}
