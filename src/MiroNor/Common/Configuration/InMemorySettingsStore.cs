/*
 * Keeps application settings objects in memory, one observable per settings type, and lets callers
 * queue property updates that take effect only when persisted. Update queues a type together with
 * a name-to-value map. Persist, for all types or for one, groups the queue by type and starts from
 * a clone of the current settings or a fresh instance. It writes the queued values onto that copy
 * by property name, installs it into the stored observable and drops those queued entries. Load
 * and Refresh do nothing, and the class also acts as a merge policy that lets a disabled left-hand
 * ActionPreference win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public sealed class InMemorySettingsStore : ISettingsLoader, ISettingsPersistor, IMutableSettingsStore, ISettingsStore, IMergePolicy
    {
        public System.Security.Principal.IPrincipal User { get; set; }

        /// <summary>
        /// Queued updates in arrival order; several entries may target the same settings type and
        /// are applied together, with later entries overwriting earlier ones for the same property.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Tuple<System.Type, System.Collections.Generic.IDictionary<string, object>>> _pendingUpdates = new System.Collections.Generic.List<System.Tuple<System.Type, System.Collections.Generic.IDictionary<string, object>>>();
        private readonly MiroNor.Common.Collections.TypeDictionary<MiroNor.IObservableValue<IAppSettings>> _settings = new MiroNor.Common.Collections.TypeDictionary<MiroNor.IObservableValue<IAppSettings>>();

        public bool ReloadAdvised => false;

        public Task Load(IOptions options = null, System.Threading.CancellationToken cancellation = default)
        {
            return TaskEx.Completed;
        }

        public Task Refresh(IOptions options = null, System.Threading.CancellationToken cancellation = default)
        {
            return TaskEx.Completed;
        }

        public IObservableValue<TAppSettings> Get<TAppSettings>() where TAppSettings : class, IAppSettings, new()
        {
            // The first request for a type creates an observable holding a default-constructed
            // instance; later calls reach the stored entry, so subscribers and persisted updates
            // share it.
            return _settings.GetOrAdd<IObservableValue<TAppSettings>>(() => new ObservableValue<TAppSettings> { Value = new TAppSettings() });
        }

        void IMutableSettingsStore.Update(System.Type appSettingsType, System.Collections.Generic.IDictionary<string, object> updates)
        {
            // Nothing changes yet: the map is only queued until Persist runs, so Get keeps
            // returning the old values while HasChanges becomes true.
            _pendingUpdates.Add(System.Tuple.Create(appSettingsType, (IDictionary<string, object>)updates.ToDictionary()));
        }

        Task MiroNor.Common.Configuration.IMutableSettingsStore.ResetAsync<TAppSettings>()
        {
            // Dropping the entry means the next Get builds a fresh default instance; queued
            // updates for this type are left in the queue.
            _settings.TryRemove<IObservableValue<TAppSettings>>(out _);
            return Task.CompletedTask;
        }

        Task MiroNor.Common.Configuration.IMutableSettingsStore.ResetAsync()
        {
            _settings.Clear();

            return Task.CompletedTask;
        }

        public bool HasChanges => _pendingUpdates.Count != 0;

        public async Task Persist(System.Threading.CancellationToken cancellation = default)
        {
            if (!HasChanges) return;

            // Yields so the work runs after the caller regains control; the update itself is
            // synchronous and the token is never consulted.
            await Task.Yield();

            PersistChanges();
        }

        public async Task Persist(System.Type type, CancellationToken cancellation = new CancellationToken())
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!HasChangesByType(type)) return;

            await Task.Yield();

            PersistChanges(type);
        }

        private void ApplyUpdate<TAppSettings>(TAppSettings updatedSettings) where TAppSettings : class, IAppSettings, new()
        {
            // With no entry yet, a new observable holding the settings is stored; otherwise the
            // existing observable object is kept and only its Value is replaced, so holders of
            // that observable see the new settings.
            _settings.AddOrUpdate<IObservableValue<TAppSettings>>(new ObservableValue<TAppSettings> { Value = updatedSettings }, curr =>
            {
                ((ObservableValue<TAppSettings>)curr).Value = updatedSettings;
                return curr;
            });
        }

        private bool HasChangesByType(Type type)
        {
            return HasChanges && _pendingUpdates.Any(pendings => pendings.Item1 == type);
        }

        private IEnumerable<IGrouping<Type, Tuple<Type, IDictionary<string, object>>>> GetPendingUpdates(Type type = default)
        {
            IEnumerable<IGrouping<Type, Tuple<Type, IDictionary<string, object>>>> result = _pendingUpdates.GroupBy(e => e.Item1);

            if (type != null) return result.Where(e => e.Key == type);

            return result;
        }

        private void ClearPendingUpdates(Type type = default)
        {
            if (type != null)
            {
                _pendingUpdates.RemoveAll(pendings => pendings.Item1 == type);
                return;
            }

            _pendingUpdates.Clear();
        }

        private void PersistChanges(Type type = default)
        {
            // With type null every queued type is handled; with a type, only its group is.
            foreach (IGrouping<Type, Tuple<Type, IDictionary<string, object>>> pendingUpdates in GetPendingUpdates(type))
            {
                var appSettingsType = pendingUpdates.Key;

                var observableCurrType = typeof(IObservableValue<>).MakeGenericType(appSettingsType);
                // Settings are stored under the closed IObservableValue<T> type, so the lookup key
                // is built from the settings type at runtime.
                var currentSettings = _settings.FirstOrDefault(kvp => kvp.Key == observableCurrType).Value?.Value;

                // Working on a copy leaves the current object untouched until the swap below; with
                // no entry, a fresh instance is the starting point.
                var clone = currentSettings?.Clone() ?? (IAppSettings)Activator.CreateInstance(appSettingsType);

                // Keys that match no property are skipped. Example: queued maps {Volume:1} then
                // {Volume:3, Mode:x} leave Volume at 3 and set Mode to x.
                foreach (KeyValuePair<string, object> item in pendingUpdates.SelectMany(x => x.Item2))
                    appSettingsType.GetRuntimeProperty(item.Key)?.SetValue(clone, item.Value);

                // ApplyUpdate is generic, so it is closed over the runtime settings type by
                // reflection before being invoked with the copy.
                var applyUpdateMethod = GetType().GetTypeInfo().GetDeclaredMethod(nameof(ApplyUpdate))?.MakeGenericMethod(appSettingsType);
                applyUpdateMethod?.Invoke(this, new object[] { clone });
            }

            // Entries are cleared only after every group was applied; an exception inside the loop
            // leaves the queue intact.
            ClearPendingUpdates(type);
        }

        object IMergePolicy.GetMergedValue(System.Reflection.PropertyInfo property, object leftHandValue, object rightHandValue)
        {
            // Only ActionPreference properties get special handling; every other property uses the
            // default policy.
            if (property.PropertyType != typeof(ActionPreference))
            {
                return MergePolicy.Default.GetMergedValue(property, leftHandValue, rightHandValue);
            }

            if (!((ActionPreference)leftHandValue).IsDisabled())
            {
                return MergePolicy.Default.GetMergedValue(property, leftHandValue, rightHandValue);
            }

            // A disabled left-hand preference is kept regardless of the right-hand value.
            return leftHandValue;
        }
    }
}
