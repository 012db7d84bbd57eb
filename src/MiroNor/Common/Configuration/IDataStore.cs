using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroNor.Common.Configuration {
  /// <summary>
  /// DataStore is a keypair backed by a configurable backend (e.g. storage,
  /// database etc).
  ///
  /// Initial get of a setting will check if the value is available in temporary memory.
  /// There is no initial remote fetch, should any "request" be performed on a
  /// value, the setting must be fetched after internal fetch.
  ///
  /// This 2-stage set-up is used because the initial default data implement the complete
  /// sequence. This however is now no longer support, hence the step always will return null
  /// as there is no default data present (defaults are now stored locally
  /// by the consumer).
  ///
  /// If all fails a ValueNotAvailableException is thrown.
  /// </summary>
  public interface IDataStore {
    /// <summary>
    /// GetOrDefault returns the value based on the Type.FullName provided.
    /// If no value is present, provided default will be returned.
    /// </summary>
    TValue GetOrDefault<TValue>(System.Type type, TValue @default = default);

    /// <summary>
    /// GetOrDefasult returns the value based on the key provided.
    /// If no value is present, provided default will be returned.
    /// </summary>
    TValue GetOrDefault<TValue>(string key, TValue @default = default);


    /// <summary>
    /// GetOrAdd returns the value based on the Type.FullName of TValue provided.
    /// If no value is present, valueFactory will be called to retrieve the value which will
    /// then be added using Type.FullName as the key.
    /// </summary>
    TValue GetOrAdd<TValue>(System.Func<TValue> valueFactory);

    /// <summary>
    /// GetOrAdd returns the value based on the Type.FullName of type provided.
    /// If no value is present, valueFactory will be called to retrieve the value which will
    /// then be added using Type.FullName as the key.
    /// </summary>
    TValue GetOrAdd<TValue>(System.Type type, System.Func<TValue> valueFactory);

    /// <summary>
    /// GetOrAdd returns the value based on the key provided.
    /// If no value is present, valueFactory will be called to retreive the value which will
    /// then be added using the provided key.
    /// </summary>
    TValue GetOrAdd<TValue>(string key, System.Func<string, TValue> valueFactory);

    /// <summary>
    /// Only TValue selects the results; no key or type argument is taken.
    /// </summary>
    IEnumerable<TValue> GetAll<TValue>();

    /// <summary>
    /// AddOrUpdate returns the value based on the Type.FullName of TValue provided.
    /// 1. If no value is present, value is added using Type.FullName as the key.
    /// 2. Already present, the value is getting updated by invoking the updateValueFactory.
    /// </summary>
    TValue AddOrUpdate<TValue>(TValue value, System.Func<TValue, TValue> updateValueFactory);

    /// <summary>
    /// AddOrUpdate returns the value based on the Type.FullName of type provided.
    /// 1. If no value is present, value is added using Type.FullName as the key.
    /// 2. Already present, the value is getting updated by invoking the updateValueFactory.
    /// </summary>
    TValue AddOrUpdate<TValue>(System.Type type, TValue value, System.Func<TValue, TValue> updateValueFactory);

    /// <summary>
    /// AddOrUpdate returns the value based on the key provided.
    /// 1. If no value is present, value is added using the provided key.
    /// 2. Already present, the value is getting updated by invoking the updateValueFactory.
    /// </summary>
    TValue AddOrUpdate<TValue>(string key, TValue value, System.Func<string, TValue, TValue> updateValueFactory);

    /// <summary>
    /// Deletes are asynchronous while the reads and writes above are synchronous; await them before
    /// reading again.
    /// </summary>
    Task DeleteAsync(string key);

    /// <summary>
    /// Type-based overloads above key by Type.FullName, so deleting by TValue follows that same key
    /// convention.
    /// </summary>
    Task DeleteAsync<TValue>();

    /// <summary>
    /// Takes neither key nor type, unlike the other two delete methods.
    /// </summary>
    Task DeleteSettingsAsync();
  }
}
