/*
 * Turns an enum value into display text looked up through a ResourceManager. Both public methods
 * build the same key, for example Enum_Color_Red for Color.Red, and pass the plain enum name with
 * it to MakeMultiLingualText.
 */
using System;
using System.Resources;
using MiroNor.Common.Text;


namespace MiroNor.Common.Extensions
{
    public static class EnumExtensions
    {
        static void GetResourceKeyAndEnumName(this Enum @enum, out string resourceKey, out string enumName)
        {
            enumName = @enum.ToString();
            resourceKey = "Enum_" + @enum.GetType().Name + "_" + enumName;
        }

        public static string GetDisplayName(this Enum @enum, ResourceManager resourceManager, System.Globalization.CultureInfo culture = null)
        {
            @enum.GetResourceKeyAndEnumName(out var key, out var value);
            var mlt = resourceManager.MakeMultiLingualText(key, value);
            // Without a culture, the text's Text property is returned.
            return culture != null ? mlt[culture] : mlt.Text;
        }

        public static MultiLingualText GetDisplayNames(this Enum @enum, ResourceManager resourceManager)
        {
            @enum.GetResourceKeyAndEnumName(out var key, out var value);
            return resourceManager.MakeMultiLingualText(key, value);
        }
    }
}
