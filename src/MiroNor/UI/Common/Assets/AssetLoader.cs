/*
 * Opens an embedded resource from the executing assembly by prefixing the file name with the
 * assets namespace; for example, Load("icon.png") looks up MiroNor.UI.Common.Assets.icon.png. It
 * returns null when the resource is absent or the lookup throws.
 */
using System;
using System.IO;
using System.Reflection;

namespace MiroNor.UI.Common.Assets
{
    public static class AssetLoader
    {
        public static Stream? Load(string fileName)
        {
            var resourceName = "MiroNor.UI.Common.Assets." + fileName;
            var assembly     = Assembly.GetExecutingAssembly();
            try
            {
                return assembly.GetManifestResourceStream(resourceName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
