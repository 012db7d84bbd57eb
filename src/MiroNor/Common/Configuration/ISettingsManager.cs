using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration {
  /// <summary>
  /// Key-based values only; typed IAppSettings changes go through GetUpdateContext.
  /// </summary>
  public interface ISettingsManager {
    /// <summary>
    /// GetOrDefault returns the value based on the key provided.
    /// If no value is present, provided default will be returned.
    /// </summary>
    TValue GetOrDefault<TValue>(string key, TValue @default = default);

    /// <summary>
    /// GetOrAdd returns the value based on the key provided.
    /// If no value is present, valueFactory will be called to retreive the value which will
    /// then be added using the provided key.
    /// </summary>
    TValue GetOrAdd<TValue>(string key, System.Func<string, TValue> valueFactory);

    /// <summary>
    /// AddOrUpdate returns the value based on the key provided.
    /// 1. If no value is present, value is added using the provided key.
    /// 2. Already present, the value is getting updated by invoking the updateValueFactory.
    /// </summary>
    TValue AddOrUpdate<TValue>(string key, TValue value, System.Func<string, TValue, TValue> updateValueFactory);

    /// <summary>
    /// Unlike UpdateContext.Persist, this takes no settings type.
    /// </summary>
    Task Persist(CancellationToken cancellation = default);

    /// <summary>
    /// Set and Reset only collect values; nothing reaches the store until the context's Persist
    /// runs.
    /// </summary>
    [NotNull]
    UpdateContext<TAppSettings> GetUpdateContext<TAppSettings>() where TAppSettings : class, IAppSettings, new();

    Task DeleteAsync(string key);

    Task ResetAsync<TAppSettings>() where TAppSettings : class, IAppSettings, new();

    /// <summary>
    /// Takes no settings type, unlike ResetAsync&lt;TAppSettings&gt;.
    /// </summary>
    Task ResetSettingsAsync();

    /// <exception cref="System.TimeoutException">
    /// If failure ocurred while accessing IOLock, such as:
    /// 1. Incorrect / missing sid in PerUserSettingsManager.
    /// 2. Failure to retrieve lock.
    /// </exception>
    Task Load(IOptions options = null, CancellationToken cancellation = default);

  }
}
