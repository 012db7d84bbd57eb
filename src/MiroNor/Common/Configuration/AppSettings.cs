/*
 * Gives a settings class typed read and write access to its own properties, each addressed by a
 * lambda such as p => p.Cid, with only the accessed member's name used as the key. The backing
 * storage is chosen once per instance. With no settings store, values live in a private concurrent
 * dictionary. With a store, reads and writes go by reflection to the properties of the current
 * value of the observable that the store returns for the same settings type. The backing is
 * created lazily, so the store is first queried on the first Get or Set, not in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration
{
    public abstract class AppSettings<TAppSettings> where TAppSettings : class, IAppSettings, new()
    {
        /// <summary>
        /// Created on first use of Instance; the constructor argument fixes which of the two
        /// wrappers it will be.
        /// </summary>
        private readonly Lazy<IAppSettingsWrapper> _lazyInstance;

        protected AppSettings([CanBeNull] ISettingsStore settingsStore)
        {
            _lazyInstance = settingsStore == null
                ? new Lazy<IAppSettingsWrapper>(() => new DictionaryAppSettingsWrapper())
                : new Lazy<IAppSettingsWrapper>(() => new ObservableValueAppSettingsWrapper(settingsStore.Get<TAppSettings>()));
        }

        private IAppSettingsWrapper Instance => _lazyInstance.Value;

        /// <summary>
        /// Only the outermost member name counts: for p =&gt; p.A.B the key is "B". A body that is
        /// not a member access, such as a method call, throws InvalidOperationException.
        /// </summary>
        public TValue Get<TValue>([NotNull] Expression<Func<TAppSettings, TValue>> propertyChain)
        {
            if (propertyChain == null)
            {
                throw new ArgumentNullException(nameof(propertyChain));
            }

            var member = propertyChain.Body as MemberExpression;
            if (member == null)
            {
                throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
            }

            return Instance.Get<TValue>(member.Member.Name);
        }

        public void Set<TValue>([NotNull] Expression<Func<TAppSettings, TValue>> propertyChain, TValue newValue)
        {
            if (propertyChain == null)
            {
                throw new ArgumentNullException(nameof(propertyChain));
            }

            var member = propertyChain.Body as MemberExpression;
            if (member == null)
            {
                throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
            }

            // The whole expression is passed on rather than the name, so each wrapper checks it
            // and reads the member name again.
            Instance.Set(propertyChain, newValue);
        }

        private interface IAppSettingsWrapper
        {
            TValue Get<TValue>(string propertyName);

            void Set<TValue>(Expression<Func<TAppSettings, TValue>> propertyChain, TValue newValue);
        }

        private class DictionaryAppSettingsWrapper : IAppSettingsWrapper
        {
            private readonly ConcurrentDictionary<string, object> _settings;

            public DictionaryAppSettingsWrapper()
            {
                _settings = new ConcurrentDictionary<string, object>();
            }

            public TValue Get<TValue>(string propertyName)
            {
                if (_settings.TryGetValue(propertyName, out var obj))
                {
                    // A stored value of another type makes this cast throw InvalidCastException. A
                    // name never set returns default(TValue), for example false or TimeSpan.Zero.
                    return (TValue)obj;
                }

                return default;
            }

            public void Set<TValue>(Expression<Func<TAppSettings, TValue>> propertyChain, TValue newValue)
            {
                var member = propertyChain.Body as MemberExpression;
                if (member == null)
                {
                    throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
                }

                _settings[member.Member.Name] = newValue;
            }
        }

        private class ObservableValueAppSettingsWrapper : IAppSettingsWrapper
        {
            private readonly IObservableValue<TAppSettings> _settings;

            public ObservableValueAppSettingsWrapper(IObservableValue<TAppSettings> settings)
            {
                _settings = settings;
            }

            public TValue Get<TValue>(string propertyName)
            {
                // The property is looked up on the runtime type of the observable's current value
                // on every call, so a value replaced inside the observable is picked up. A null
                // value, or a name with no such property, yields default(TValue).
                var property = GetPropertyInfo(propertyName);
                if (property != null)
                {
                    return (TValue) property.GetValue(_settings.Value);
                }

                return default;
            }

            public void Set<TValue>(Expression<Func<TAppSettings, TValue>> propertyChain, TValue newValue)
            {
                var member = propertyChain.Body as MemberExpression;
                if (member == null)
                {
                    throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
                }

                // When the observable holds null or its type has no such property, the write is
                // skipped without error.
                GetPropertyInfo(member.Member.Name)?.SetValue(_settings.Value, newValue);
            }

            private PropertyInfo GetPropertyInfo(string propertyName)
            {
                return _settings.Value?.GetType().GetRuntimeProperty(propertyName);
            }
        }
    }
}
