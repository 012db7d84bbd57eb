/*
 * Holds one registered settings value per type as fixed defaults and serves it to the merge in
 * Configuration. Loading and refreshing do nothing, and a reload is never advised. Each Get wraps
 * the registered value in a new observable, which holds null when no value of that type was
 * registered.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Collections;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Configuration
{
    public sealed class FactorySettingsStore : ISettingsLoader, ISettingsStore
    {
        private readonly TypeDictionary<IAppSettings> _settings = new TypeDictionary<IAppSettings>();

        public void Register<TAppSettings>(TAppSettings factoryConfig) where TAppSettings : class, IAppSettings, new()
        {
            // Stores the result of Clone rather than the argument itself.
            _settings.Add(factoryConfig.Clone());
        }

        /// <summary>
        /// Kept for the loader contract; nothing in this class reads it.
        /// </summary>
        public IPrincipal User { get; set; }
        public bool ReloadAdvised => false;

        public Task Load(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            return TaskEx.Completed;
        }

        public Task Refresh(IOptions options = null, CancellationToken cancellation = default(CancellationToken))
        {
            return TaskEx.Completed;
        }

        public IObservableValue<TAppSettings> Get<TAppSettings>() where TAppSettings : class, IAppSettings, new()
        {
            return new ObservableValue<TAppSettings>()
            {
                Value = _settings.TryGet<TAppSettings>().GetValueOrDefault()
            };
        }
    }
}
