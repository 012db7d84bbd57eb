/*
 * Checks how Configuration merges the Factory, Policy and User stores, and how SettingsManager
 * update contexts write through it. The constructor registers factory defaults and adds the
 * providers in that order, which the merge test depends on; each test gets fresh stores. The
 * second test follows one observed BaseSettings value through a set, a single-property reset and a
 * full reset. It checks both a typed settings object and the ValueChanged events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using Xunit;
using SettingsConfiguration = MiroNor.Common.Configuration.Configuration;

namespace MiroNor.Tests.Configuration
{
    /// <summary>
    /// 006's Configuration as the app builds it (a store per class: Factory, Policy, User) behind a SettingsManager,
    /// read through typed settings classes.
    /// </summary>
    public class SettingsManagerTests
    {
        private readonly FactorySettingsStore _factory = new FactorySettingsStore();
        private readonly InMemorySettingsStore _policy = new InMemorySettingsStore();
        private readonly LocalSettingsStore _user = new LocalSettingsStore(new InMemoryDataStore());
        private readonly SettingsConfiguration _configuration = new SettingsConfiguration();

        public SettingsManagerTests()
        {
            _factory.Register(new BaseSettings
            {
                AdminPinCode = "0000", SettingsSyncInterval = TimeSpan.FromHours(1),
                PauseManuallyEnabled = ActionPreference.On, PauseWhileCharging = ActionPreference.On
            });
            // Providers are added Factory, Policy, User; the merge test expects the user's
            // AdminPinCode over the factory's and the policy's Disabled over the user's On.
            _configuration.AddProvider(() => _factory, SettingsConfiguration.Class.Factory);
            _configuration.AddProvider(() => _policy, SettingsConfiguration.Class.Policy);
            _configuration.AddProvider(() => _user, SettingsConfiguration.Class.User);
        }

        [Fact]
        public async Task ALaterClassWinsWithItsValuesButADisabledPreferenceStays()
        {
            // Policy sets one preference to Disabled and another to Off; the user then tries to
            // turn both On and also changes the pin.
            await _policy.GetUpdateContext<BaseSettings>()
                .Set(p => p.PauseWhileCharging, ActionPreference.Disabled)
                .Set(p => p.PauseManuallyEnabled, ActionPreference.Off)
                .Persist();
            await _user.GetUpdateContext<BaseSettings>()
                .Set(p => p.AdminPinCode, "9999")
                .Set(p => p.PauseWhileCharging, ActionPreference.On)
                .Set(p => p.PauseManuallyEnabled, ActionPreference.On)
                .Persist();

            var merged = _configuration.Get<BaseSettings>().Value;

            Assert.Equal("9999", merged.AdminPinCode);                                 // the user's value
            Assert.Equal(TimeSpan.FromHours(1), merged.SettingsSyncInterval);          // defaults (zero) leave the factory's
            Assert.Equal(ActionPreference.On, merged.PauseManuallyEnabled);            // Off by policy, On by the user
            Assert.Equal(ActionPreference.Disabled, merged.PauseWhileCharging);        // disabled by policy: the user can't enable it
        }

        [Fact]
        public async Task UpdateContextSetsPersistsAndResetsAndObservedSettingsFollow()
        {
            // The same Configuration serves as all three stores the manager takes, so its update
            // contexts write into the configuration's providers.
            var manager = new SettingsManager(_configuration, _configuration, _configuration, new InMemoryDataStore());
            var observed = _configuration.Get<BaseSettings>();
            var typed = new BaseSettings(_configuration); // reads through the observed value (Get on first use)
            Assert.Equal("0000", typed.AdminPinCode);
            var seen = new List<string>();
            // Records the pin of each new value; the final assertion shows three events, the last
            // from the full reset even though the pin was already 0000.
            observed.ValueChanged += (s, e) => seen.Add(((BaseSettings)e.NewValue).AdminPinCode);

            await manager.GetUpdateContext<BaseSettings>().Set(p => p.AdminPinCode, "4321").Set(p => p.PauseWhileCharging, ActionPreference.Off).Persist();
            Assert.Equal(("4321", ActionPreference.Off), (typed.AdminPinCode, typed.PauseWhileCharging));

            // Resetting one property drops only the user's pin; PauseWhileCharging keeps the Off
            // set before.
            await manager.GetUpdateContext<BaseSettings>().Reset(p => p.AdminPinCode).Persist();
            Assert.Equal(("0000", ActionPreference.Off), (typed.AdminPinCode, typed.PauseWhileCharging)); // back to the factory's

            // ResetAsync clears the whole section, so PauseWhileCharging falls back to the
            // factory's On.
            await manager.ResetAsync<BaseSettings>();
            Assert.Equal(ActionPreference.On, typed.PauseWhileCharging);
            Assert.Equal(new[] { "4321", "0000", "0000" }, seen);
        }
    }
}
