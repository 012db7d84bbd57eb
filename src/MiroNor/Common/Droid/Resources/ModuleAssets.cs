/*
 * Converts the pause and resume shortcuts held by the base class into Android shortcuts, giving
 * each an icon built from its drawable resource through the supplied context.
 */
using Android.Content;
using Android.Graphics.Drawables;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Device;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Droid.Resources
{
    public sealed class ModuleAssets : Common.Resources.ModuleAssets
    {
        public ModuleAssets(Context context)
        {
            PauseShortcut = PauseShortcut.AsAndroidShortcut(context, Icon.CreateWithResource(context, Resource.Drawable.PauseIcon));
            ResumeShortcut = ResumeShortcut.AsAndroidShortcut(context, Icon.CreateWithResource(context, Resource.Drawable.ResumeIcon));
        }
    }
}
