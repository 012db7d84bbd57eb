/*
 * Reports whether the device is on external power and its charge level, using the
 * Xamarin.Essentials Battery API. It also raises Plugged and Unplugged events when the power
 * source changes between plugged and unplugged. The last known plugged state is kept in a field,
 * so events fire only on a real transition and not on every battery update. The add and remove
 * accessors attach and detach the battery handler depending on whether any subscriber remains.
 * Every platform call goes through IgnoreExceptions, so a failure is logged as a warning and gives
 * the default value instead of throwing.
 */
using System;
using Xamarin.Essentials;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Common.Device
{

    public sealed class PowerManager : IPowerManager, IDisposable
    {
        private readonly ILogging _logging;
        /// <summary>
        /// Last known plugged state. BatteryInfoChanged compares against it to detect transitions.
        /// </summary>
        private bool _isPlugged;
        private Action _plugged;
        private Action _unplugged;

        public PowerManager(ILogging logging)
        {
            _logging = logging;
            // Reads the starting state before subscribing, so the first update is compared against
            // a real value. If the platform throws, the state stays false.
            this.IgnoreExceptions(() =>
            {
                _isPlugged = IsPlugged(Battery.PowerSource);
                Battery.BatteryInfoChanged += BatteryInfoChanged;
            });
        }

        public event Action Plugged
        {
            add
            {
                this.StartMonitoringUpdatesIfNotYet();
                _plugged += value;
            }
            remove
            {
                _plugged -= value;
                this.StopMonitoringUpdatesIfNotNeed();
            }
        }

        public event Action Unplugged
        {
            add
            {
                this.StartMonitoringUpdatesIfNotYet();
                _unplugged += value;
            }
            remove
            {
                _unplugged -= value;
                this.StopMonitoringUpdatesIfNotNeed();
            }
        }

        public bool IsPlugged()
        {
            return this.IgnoreExceptions(() => IsPlugged(Battery.PowerSource));
        }

        public double GetBatteryLevel()
        {
            return this.IgnoreExceptions(() => Battery.ChargeLevel);
        }

        private void StartMonitoringUpdatesIfNotYet()
        {
            // Subscribes only while both delegates are still null, that is, for the first
            // subscriber to either event.
            if (_plugged != null || _unplugged != null)
                return;
            this.IgnoreExceptions(() => Battery.BatteryInfoChanged += BatteryInfoChanged);
        }

        private void StopMonitoringUpdatesIfNotNeed()
        {
            // Unsubscribes only once both delegates are empty, after the last subscriber has left.
            if (_plugged != null || _unplugged != null)
                return;
            this.IgnoreExceptions(() => Battery.BatteryInfoChanged -= BatteryInfoChanged);
        }

        /// <summary>
        /// AC, wireless and USB count as plugged. Battery, none and unknown sources count as
        /// unplugged.
        /// </summary>
        private bool IsPlugged(BatteryPowerSource powerSource)
        {
            switch (powerSource)
            {
                case BatteryPowerSource.AC:
                case BatteryPowerSource.Wireless:
                case BatteryPowerSource.Usb:
                    return true;

                default:
                    return false;
            }
        }

        private void BatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            bool isPlugged = IsPlugged(e.PowerSource);
            // Battery updates also arrive for level changes. Returning here means a 50% to 49%
            // drop while still on AC raises nothing.
            if (_isPlugged == isPlugged)
                return;
            _isPlugged = isPlugged;
            if (isPlugged)
                _plugged?.Invoke();
            else
                _unplugged?.Invoke();
        }

        private void IgnoreExceptions(Action action)
        {
            this.IgnoreExceptions(() => { action(); return false; });
        }

        /// <summary>
        /// On failure, returns default(T): false for IsPlugged and 0 for GetBatteryLevel.
        /// </summary>
        private T IgnoreExceptions<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (System.Exception ex)
            {
                _logging.Warning($"{nameof(PowerManager)} - {ex.GetDescriptiveMessage()}");
                return default(T);
            }
        }

        public void Dispose()
        {
            this.IgnoreExceptions(() => Battery.BatteryInfoChanged -= BatteryInfoChanged);
        }
    }
}
