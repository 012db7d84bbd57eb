using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiroNor.Common.Extensions;

namespace MiroNor.UI.Common.Localization
{
    /// <summary>
    /// The UI culture of the process: the cultures the resources are restricted to
    /// (<see cref="ResourceManagerExtensions.RestrictToCultures"/>) can be chosen.
    /// </summary>
    public sealed class UiCultureFeature : IUiCultureFeature
    {
        public IEnumerable<CultureInfo> SupportedCultures => ResourceManagerExtensions.RestrictToCultures;

        /// <summary>
        /// The calling thread's UI culture, which can differ from the one last set through
        /// TryUpdateCulture.
        /// </summary>
        public CultureInfo Current => CultureInfo.CurrentUICulture;

        public bool TryUpdateCulture(CultureInfo newCulture)
        {
            if (newCulture == null)
                throw new ArgumentNullException(nameof(newCulture));

            // Matching uses CultureInfo equality, so another instance of the same culture is
            // accepted. An unsupported culture leaves both settings as they were.
            if (!SupportedCultures.Contains(newCulture))
                return false;

            // The default applies to threads that have not set their own UI culture. The line
            // after it changes the calling thread, which the default does not.
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            CultureInfo.CurrentUICulture = newCulture;
            return true;
        }
    }
}
