using MiroNor.Common.Device;
using System;

namespace MiroNor.Common.Configuration {
  /// <summary>
  /// Settings stores, managers and update contexts constrain their type parameters to class,
  /// IAppSettings, new().
  /// </summary>
  public interface IAppSettings {
    string ApplicationKey { get; }
    string ApplicationVersion { get; }
    SettingsType SettingsType { get; }
  }

  public interface IBaseSettings : IAppSettings {
    string SettingsUri { get; }

    string Cid { get; }

    TimeSpan SettingsSyncInterval { get; }

    bool SettingsHopMustBeResolved { get; }

    /// <summary>
    /// Pincode used for e.g. App Update
    /// </summary>
    string AdminPinCode { get; }

    /// <summary>
    /// Configurable setting for remote session with pause menu
    /// </summary>
    ActionPreference PauseManuallyEnabled { get; }

    /// <summary>
    /// Configurable setting for remote session with pause menu
    /// </summary>
    ActionPreference PauseWhileCharging { get; }
  }
}
