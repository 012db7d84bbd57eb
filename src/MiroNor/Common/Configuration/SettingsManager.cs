/*
 * Single front for settings work that routes each call to one of four collaborators: key-value
 * access and deletion go to the data store, loading to the loader, persisting to the persistor,
 * and update contexts and resets to the mutable store. It adds no state or logic of its own, so
 * one object implementing several roles, such as InMemorySettingsStore, can be passed for more
 * than one argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration
{
    public sealed class SettingsManager : ISettingsManager
    {
        private readonly IMutableSettingsStore _settingsStore;
        private readonly ISettingsLoader _settingsLoader;
        private readonly ISettingsPersistor _settingsPersistor;
        private readonly IDataStore _dataStore;

        public SettingsManager([NotNull] IMutableSettingsStore settingsStore, [NotNull] ISettingsLoader settingsLoader, [NotNull] ISettingsPersistor settingsPersistor, [NotNull] IDataStore dataStore)
        {
            // All four are required; a null throws at construction rather than on first use.
            _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
            _settingsLoader = settingsLoader ?? throw new ArgumentNullException(nameof(settingsLoader));
            _settingsPersistor = settingsPersistor ?? throw new ArgumentNullException(nameof(settingsPersistor));
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        public TValue GetOrDefault<TValue>(string key, TValue @default = default) => _dataStore.GetOrDefault(key, @default);

        public TValue GetOrAdd<TValue>(string key, Func<string, TValue> valueFactory) => _dataStore.GetOrAdd(key, valueFactory);

        public TValue AddOrUpdate<TValue>(string key, TValue value, Func<string, TValue, TValue> updateValueFactory) => _dataStore.AddOrUpdate(key, value, updateValueFactory);

        /// <summary>
        /// Persists changes for every settings type; this front offers no per-type variant.
        /// </summary>
        public Task Persist(CancellationToken cancellation = default) => _settingsPersistor.Persist(cancellation);

        /// <summary>
        /// Goes through the extension method, which creates a new UpdateContext bound to the store
        /// on each call.
        /// </summary>
        public UpdateContext<TAppSettings> GetUpdateContext<TAppSettings>() where TAppSettings : class, IAppSettings, new() => _settingsStore.GetUpdateContext<TAppSettings>();

        public Task DeleteAsync(string key) => _dataStore.DeleteAsync(key);

        public Task ResetAsync<TAppSettings>() where TAppSettings : class, IAppSettings, new() => _settingsStore.ResetAsync<TAppSettings>();

        public Task ResetSettingsAsync() => _settingsStore.ResetAsync();

        public Task Load(IOptions options = default, CancellationToken cancellation = default) => _settingsLoader.Load(options, cancellation);
    }
}
