/*
 * Keeps an in-memory cache of application settings objects, keyed by their concrete type, in front
 * of an IDataStore. Load fills the cache from every stored settings object. Get serves from the
 * cache and falls back to the store or a new instance. Changes are not applied at once: Update
 * queues property/value dictionaries per type, and Persist later applies them to a copy of the
 * cached object, writes that copy to the store and clears the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Configuration.Extensions;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public sealed class LocalSettingsStore : ISettingsLoader, ISettingsPersistor, ISettingsStore, IMutableSettingsStore, IMergePolicy
    {
        private readonly IDataStore _dataStore;
        /// <summary>
        /// Queue of pending property updates in arrival order; a type can appear several times, and
        /// its entries are merged only at persist time.
        /// </summary>
        private readonly List<Tuple<Type, IDictionary<String, Object>>> _pendingUpdates = new List<Tuple<Type, IDictionary<String, Object>>>();
        private readonly TypeDictionary<IAppSettings> _settings = new TypeDictionary<IAppSettings>();

        public LocalSettingsStore([NotNull] IDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public IPrincipal User { get; set; }

        public Boolean ReloadAdvised => false;

        /// <summary>
        /// Reflection closes UpdateAppSettings over each object's runtime type rather than
        /// IAppSettings, which makes the cache key the concrete type. MakeGenericMethod throws if
        /// that type lacks a public parameterless constructor, as the method's constraints require.
        /// Load itself removes nothing from the cache.
        /// </summary>
        public Task Load(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            foreach (var appSettings in _dataStore.GetAll<IAppSettings>())
            {
                var appSettingsType = appSettings.GetType();
                var declaredMethod = GetType().GetTypeInfo().GetDeclaredMethod("UpdateAppSettings");
                var method = declaredMethod?.MakeGenericMethod(appSettingsType);
                method?.Invoke(this, new object[]{appSettings});
            }
            return TaskEx.Completed;
        }

        /// <summary>
        /// Only repeats Load, so entries already cached are overwritten by the stored ones.
        /// </summary>
        public async Task Refresh(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            await Load(options, cancellation);
        }

        public Boolean HasChanges => _pendingUpdates.Count != 0;

        /// <summary>
        /// Returns before yielding when nothing is queued. Otherwise Task.Yield hands control back
        /// to the caller, so the synchronous write runs as a continuation.
        /// </summary>
        public async Task Persist(CancellationToken cancellation = default(CancellationToken))
        {
            if (!HasChanges)
            {
                return;
            }

            await Task.Yield();
            PersistChanges();
        }

        public async Task Persist(Type type, CancellationToken cancellation = default(CancellationToken))
        {
            if (!HasChangesByType(type))
            {
                return;
            }


            await Task.Yield();
            PersistChanges(type);
        }

        /// <summary>
        /// Only queues the change; nothing reaches the cache or the store until Persist is called
        /// for all types or for this type.
        /// </summary>
        void IMutableSettingsStore.Update(Type appSettingsType, IDictionary<String, Object> updates)
        {
            _pendingUpdates.Add(Tuple.Create<Type, IDictionary<String, Object>>(appSettingsType, updates.ToDictionary()));
        }

        /// <summary>
        /// Deletes the stored row first, then drops the cached entry, so the next Get reloads or
        /// recreates the settings.
        /// </summary>
        async Task IMutableSettingsStore.ResetAsync<TAppSettings>()
        {
            await _dataStore.DeleteAsync<TAppSettings>();
            TAppSettings appSettings;
            _settings.TryRemove(out appSettings);
        }

        /// <summary>
        /// Deletes every stored settings row and empties the cache; queued updates are kept.
        /// </summary>
        async Task IMutableSettingsStore.ResetAsync()
        {
            await _dataStore.DeleteSettingsAsync();
            _settings.Clear();
        }

        

#region Private & Internal Members

        private void UpdateAppSettings<TAppSettings>(TAppSettings settings)
            where TAppSettings : class, IAppSettings, new()
        {
            _settings.AddOrUpdate(settings, _ => settings);
        }

        /// <summary>
        /// Works on a clone of the cached object, or on a new instance when none is cached, so the
        /// cached instance is replaced rather than changed in place. Property names with no
        /// matching property are skipped. A value that is not assignable to its property makes
        /// SetValue throw. The cache is updated before the store, and the store factory ignores the
        /// stored value, overwriting it with the updated object.
        /// </summary>
        private void ApplyUpdateAndPersist<TAppSettings>(TAppSettings origin, IEnumerable<KeyValuePair<String, Object>> updatesPerTypes)
            where TAppSettings : class, IAppSettings, new()
        {
            var updated = origin?.Clone<TAppSettings>() ?? new TAppSettings();
            var type = updated.GetType();
            foreach(var updatesPerType in updatesPerTypes)
            {
                type.GetRuntimeProperty(updatesPerType.Key)?.SetValue(updated, updatesPerType.Value);
            }

            UpdateAppSettings(updated);
            _dataStore.AddOrUpdate(updated, _ => updated);
        }

        private Boolean HasChangesByType(Type type)
        {
            return HasChanges && _pendingUpdates.Any(pendings => pendings.Item1 == type);
        }

        IEnumerable<IGrouping<Type, Tuple<Type, IDictionary<String, Object>>>> GetPendingUpdates(Type type = null)
        {
            // Grouping keeps all entries for a type together while preserving their queue order
            // within each group.
            var updates = _pendingUpdates.GroupBy(e => e.Item1);
            if (type != null)
            {
                updates = updates.Where(e => e.Key == type);
            }

            return updates;
        }

        private void ClearPendingUpdates(Type type = null)
        {
            if (type != null)
            {
                _pendingUpdates.RemoveAll(pendings => pendings.Item1 == type);
                return;
            }

            _pendingUpdates.Clear();
        }
        /// <summary>
        /// For each queued type, the group's dictionaries are flattened in queue order, so later
        /// values win: updates {X=1} then {X=2, Y=3} apply X=1, X=2 and Y=3, and leave X=2, Y=3.
        /// The queue is cleared only after every group is applied; if one throws, the queue is left
        /// as it is.
        /// </summary>
        private void PersistChanges(Type type = null)
        {
            foreach (var updates in GetPendingUpdates(type))
            {
                var appSettingsType = updates.Key;
                // This is the cached value for the type, or the default when nothing is cached. In
                // that case ApplyUpdateAndPersist starts from a new instance.
                var channel = _settings.TryGet<IAppSettings>(appSettingsType).GetValueOrDefault();
                GetType()
                    .GetTypeInfo()
                    .GetDeclaredMethod("ApplyUpdateAndPersist")
                    ?.MakeGenericMethod(appSettingsType)
                    .Invoke(this, new object[] { channel, updates.SelectMany(x => x.Item2).ToList() });
            }

            ClearPendingUpdates(type);
        }

        /// <summary>
        /// The first call per type loads from the store, with a new instance as the fallback, and
        /// caches the result; later calls reuse the cached object. Each call returns a new
        /// ObservableValue wrapper around it.
        /// </summary>
        public IObservableValue<TAppSettings> Get<TAppSettings>()
            where TAppSettings : class, IAppSettings, new()
        {
            var settings = _settings.GetOrAdd(
                () => _dataStore.GetOrDefault(typeof(TAppSettings), new TAppSettings()));
            return new ObservableValue<TAppSettings>{Value = settings};
        }

        /// <summary>
        /// Only ActionPreference properties get special treatment: a left value for which
        /// IsDisabled is true wins over any right value. Every other property, and any enabled
        /// preference, defers to MergePolicy.Default.
        /// </summary>
        Object IMergePolicy.GetMergedValue(PropertyInfo property, Object leftHandValue, Object rightHandValue)
        {
            if (property.PropertyType != typeof(ActionPreference))
            {
                return MergePolicy.Default.GetMergedValue(property, leftHandValue, rightHandValue);
            }

            return ((ActionPreference)leftHandValue).IsDisabled()
                ? leftHandValue // left hand side value should be mandatory ('Disabled')
                : MergePolicy.Default.GetMergedValue(property, leftHandValue, rightHandValue);
        }

#endregion
    }
}
