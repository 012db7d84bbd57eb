/*
 * Fixed string keys for stored preferences; each constant's value equals its own name.
 */
namespace MiroNor.Common.Configuration {
  public static class SettingsPreferenceKeys {
    public const string RemoteSettingsHashKey = "RemoteSettingsHashKey";
    public const string LastNavigatedItem = "LastNavigatedItem";
    public const string IsPreviousLaunchCrashed = "IsPreviousLaunchCrashed";
  }
}
