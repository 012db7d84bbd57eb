using System.Collections.Generic;
using System.Resources;
using MiroNor.Common.Extensions;
using MiroNor.UI.Common.Drawing;

namespace MiroNor.UI.Common.ViewModel
{
       public static class DisplayItemExtensions
    {
        /// <summary>
        /// Represents <see cref="System.Enum"/> values as <see cref="IDisplayItem"/> values with display names localized using the given <see cref="ResourceManager"/>.
        /// </summary>
        /// <typeparam name="TEnum">The type of the <see cref="System.Enum"/>.</typeparam>
        /// <param name="this">The <see cref="ResourceManager"/> to take display names from.</param>
        public static IEnumerable<IDisplayItem> GetEnumOptions<TEnum>(this ResourceManager @this) where TEnum : System.Enum
        {
            // Runs lazily, so each enumeration calls GetValues again and rereads display names
            // from the resource manager. Aliased members with equal values each yield their own
            // item.
            foreach (TEnum item in System.Enum.GetValues(typeof(TEnum)))
            {
                yield return new DisplayItem<TEnum>(item, item.GetDisplayNames(@this));
            }
        }
    }
}
