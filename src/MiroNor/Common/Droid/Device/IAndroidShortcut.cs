/*
 * Shortcut contract that adds an optional Android ShortcutInfo template, which may be null.
 */
using Android.Content.PM;

using MiroNor.Common.Annotations;
using MiroNor.Common.Device;

namespace MiroNor.Common.Droid.Device
{
  public interface IAndroidShortcut : IShortcut
  {
    [CanBeNull] ShortcutInfo Template { get; }
  }
}
