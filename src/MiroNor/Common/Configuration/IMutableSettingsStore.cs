using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroNor.Common.Configuration {
  /// <summary>
  /// Write side of ISettingsStore; reads still go through Get.
  /// </summary>
  public interface IMutableSettingsStore : ISettingsStore {
    /// <summary>
    /// Pushes 1 or more (complex) settings to the underlying IDataStore.
    /// </summary>
    /// <exception cref="IOLockInvalidOperationException">
    /// If IOLock (such as Single or PerUser SettingsManager) is attached to store,
    /// the SettingsIO lock must be acquired first via the manager (Get/Load IOptions).
    /// </exception>
    void Update(System.Type appSettingsType, IDictionary<string, object> updates);

    /// <summary>
    /// Constrained like ISettingsStore.Get, so any readable settings type can be reset.
    /// </summary>
    Task ResetAsync<TAppSettings>() where TAppSettings : class, IAppSettings, new();

    Task ResetAsync();
  }
}
