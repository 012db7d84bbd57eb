/*
 * Combines settings from registered providers into one shared, observable value per settings type.
 * Providers are kept in three ordered groups, and every walk goes through the factory, then the
 * policy, then the user providers, creating each provider on first enumeration. Get merges the
 * values of all stores in that order, each later store merged onto the result so far. It caches
 * the outcome so that repeated Get calls for one type hand back one observable whose Value is
 * replaced on later merges. Load, Persist and the reset methods forward to the matching providers
 * in order and then re-merge every cached type; Refresh and Update only forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public sealed class Configuration : IMutableSettingsStore, ISettingsStore, ISettingsLoader, ISettingsPersistor
    {
        /// <summary>
        /// Resolution order of the provider groups; First, Second and Third are aliases with the
        /// same values as Factory, Policy and User.
        /// </summary>
        public enum Class
        {
            Factory,
            Policy,
            User,

            First = Factory,
            Second = Policy,
            Third = User
        }

        private readonly List<Lazy<ISettingsLoader>> _factoryLoaders = new List<Lazy<ISettingsLoader>>();
        private readonly List<Lazy<ISettingsLoader>> _policyLoaders = new List<Lazy<ISettingsLoader>>();
        private readonly List<Lazy<ISettingsLoader>> _userLoaders = new List<Lazy<ISettingsLoader>>();
        private IPrincipal _user;

        private readonly TypeDictionary<IObservableValue<IAppSettings>> _settings = new TypeDictionary<IObservableValue<IAppSettings>>();
        /// <summary>
        /// Lazy.Value creates each provider on first enumeration. The order factory, policy, user
        /// is also the order in which stores are merged, so user values are merged last.
        /// </summary>
        private IEnumerable<ISettingsLoader> Loaders => _factoryLoaders.Concat(_policyLoaders).Concat(_userLoaders).Select(l => l.Value);

        #region Registration

        /// <summary>
        /// Add a provider instance to the beginning of the providers list in the specified <paramref name="configClass"/>.
        /// Any conflict will be resolved based on the provider resolution order (see also <seealso cref="Configuration.Class"/>)
        /// </summary>
        public void AddProvider<TProvider>(Func<TProvider> instance, Class configClass = Class.Policy) where TProvider : ISettingsLoader, ISettingsStore
        {
            // Insert at the beginning to more easily overwrite defaults.
            switch (configClass)
            {
                case Class.Factory:
                    // Within one group the provider added last is enumerated first, so providers
                    // added earlier in the same group are merged after it.
                    _factoryLoaders.Insert(0, new Lazy<ISettingsLoader>(() => instance()));
                    break;

                case Class.Policy:
                    _policyLoaders.Insert(0, new Lazy<ISettingsLoader>(() => instance()));
                    break;

                case Class.User:
                    _userLoaders.Insert(0, new Lazy<ISettingsLoader>(() => instance()));
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(configClass), configClass, null);
            }
        }

        /// <summary>
        /// returns an IObservableValue 
        /// </summary>
        public IObservableValue<TAppSettings> Get<TAppSettings>() where TAppSettings : class, IAppSettings, new()
        {
            // Each call re-merges all stores; the cache then hands back the observable already
            // kept for this type, with its Value replaced by the new merge result.
            return Cache(GetMerged<TAppSettings>());
        }

        public UpdateContext<TAppSettings> Update<TAppSettings>()
        {
            return new UpdateContext<TAppSettings>(this);
        }

        void IMutableSettingsStore.Update(Type appSettingsType, IDictionary<string, object> updates)
        {
            // Changes are only forwarded; cached observables keep their old value until a later
            // Load, Persist or reset re-merges them.
            foreach (var loader in Loaders.OfType<IMutableSettingsStore>())
            {
                loader.Update(appSettingsType, updates);
            }
        }

        async Task IMutableSettingsStore.ResetAsync<TAppSettings>()
        {
            foreach (var loader in Loaders.OfType<IMutableSettingsStore>())
            {
                await loader.ResetAsync<TAppSettings>();
            }

            // Only the reset type is re-merged, whereas the parameterless reset re-merges every
            // cached type.
            UpdateAppSetting<TAppSettings>();
        }

        async Task IMutableSettingsStore.ResetAsync()
        {
            foreach (var loader in Loaders.OfType<IMutableSettingsStore>())
            {
                await loader.ResetAsync();
            }

            await UpdateAppSettings();
        }

        #endregion

        public IPrincipal User
        {
            get => _user;
            set
            {
                // Setting the user touches every loader, so it also creates any provider not yet
                // created.
                _user = value;
                foreach (var loader in Loaders)
                {
                    loader.User = value;
                }
            }
        }

        public bool ReloadAdvised => Loaders.Any(l => l.ReloadAdvised);

        /// <summary>
        /// load or reload configuration, using a specific options object.
        /// See also <seealso cref="IOptions"/>
        /// </summary>
        public async Task Load(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            foreach (var loader in Loaders)
            {
                // Loaders load one after another in merge order; a failure stops the remaining
                // loaders and skips the re-merge.
                await loader.Load(options, cancellation);
            }

            await UpdateAppSettings();
        }

        /// <summary>
        /// refresh configuration, using a specific options object.
        /// See also <seealso cref="IOptions"/>
        /// </summary>
        public async Task Refresh(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            // Unlike Load, no re-merge follows, so cached observables keep their current values.
            foreach (var loader in Loaders)
            {
                await loader.Refresh(options, cancellation);
            }
        }

        // ReSharper disable once PossibleMultipleEnumeration
        public bool HasChanges => Loaders.OfType<ISettingsPersistor>().Any(l => l.HasChanges);

        /// <summary>
        /// save all changed settings immediately
        /// </summary>
        public async Task Persist(CancellationToken cancellation = default(CancellationToken))
        {
            foreach (var loader in Loaders.OfType<ISettingsPersistor>())
            {
                await loader.Persist(cancellation);
            }

            await UpdateAppSettings();
        }

        public async Task Persist(Type type, CancellationToken cancellation = default(CancellationToken))
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            foreach (var loader in Loaders.OfType<ISettingsPersistor>())
            {
                await loader.Persist(type, cancellation);
            }

            await UpdateAppSettings();
        }

        /// <summary>
        /// walks the loaders and merges the <see cref="IObservableValue{T}"/>'s 
        /// </summary>
        private IObservableValue<TAppSettings> GetMerged<TAppSettings>() where TAppSettings : class, IAppSettings, new()
        {
            IObservableValue<TAppSettings> settings = null;

            foreach (var store in Loaders.OfType<ISettingsStore>())
            {
                var instanceSettings = store.Get<TAppSettings>();
                if (instanceSettings != null)
                {
                    // The first non-null store value starts the result. Each later value is merged
                    // onto it, passing the store as the merge policy when it implements
                    // IMergePolicy. A null merge result lets the later value replace everything
                    // merged so far. With no stores, or only null values, the result is null.
                    settings = settings == null
                        ? instanceSettings
                        : settings.Merge(instanceSettings, store as IMergePolicy) ?? instanceSettings;
                }
            }

            return settings;
        }

        /// <summary>
        /// caches the configuration, such that all cached <see cref="IObservableValue{T}"/>'s get updated.
        /// </summary>
        private IObservableValue<TAppSettings> Cache<TAppSettings>(IObservableValue<TAppSettings> merged) where TAppSettings : class, IAppSettings, new()
        {
            // A null merge result falls back to a new TAppSettings with its constructor defaults.
            var settings = new ObservableValue<TAppSettings>
            {
                Value = merged?.Value ?? new TAppSettings()
            };

            // A new entry is stored only when the type is not yet cached. Otherwise the existing
            // observable keeps its identity and only its Value changes, so earlier callers of Get
            // see the update.
            return _settings.AddOrUpdate<IObservableValue<TAppSettings>>(new ObservableValue<TAppSettings>
            {
                Value = settings.Value
            }, curr =>
            {
                ((ObservableValue<TAppSettings>) curr).Value = settings.Value;
                return curr;
            });
        }

        private void UpdateAppSetting<TAppSettings>() where TAppSettings : class, IAppSettings, new()
        {
            Cache(GetMerged<TAppSettings>());
        }

        private Task UpdateAppSettings()
        {
            foreach (var kvp in _settings)
            {
                // The cached value's runtime type closes the generic UpdateAppSetting, so each
                // cached settings type is merged again without its type being known at compile
                // time.
                var method = typeof(Configuration)
                    .GetTypeInfo()
                    .GetDeclaredMethod(nameof(UpdateAppSetting))?
                    .MakeGenericMethod(kvp.Value.Value.GetType());

                method?.Invoke(this, null);
            }

            // All work happens synchronously before this already completed task is returned.
            return TaskEx.Completed;
        }
    }
}
