// Stands in for Xamarin.Essentials.Battery (the package is not served for .NET): the charge and the power source
// read from Linux's /sys/class/power_supply when it lists a battery; a machine without one reports a full charge,
// no battery and mains power (AC). Changes are found by reading again every few seconds while anyone listens.
// Seam for the phone stand-in (stubs/Device): Simulated replaces what the machine reports (e.g. the charger plugged in).
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Xamarin.Essentials
{
    /// <summary>The state of the battery.</summary>
    public enum BatteryState
    {
        Unknown = 0,
        Charging = 1,
        Discharging = 2,
        Full = 3,
        NotCharging = 4,
        NotPresent = 5,
    }

    /// <summary>Where the device takes its power from.</summary>
    public enum BatteryPowerSource
    {
        Unknown = 0,
        Battery = 1,
        AC = 2,
        Usb = 3,
        Wireless = 4,
    }

    /// <summary>The battery information after a change.</summary>
    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
        {
            ChargeLevel = level;
            State = state;
            PowerSource = source;
        }

        /// <summary>Gets the charge, from 0 to 1.</summary>
        public double ChargeLevel { get; }

        public BatteryState State { get; }

        public BatteryPowerSource PowerSource { get; }

        public override string ToString() =>
            $"{nameof(ChargeLevel)}: {ChargeLevel.ToString(CultureInfo.InvariantCulture)}, {nameof(State)}: {State}, {nameof(PowerSource)}: {PowerSource}";
    }

    /// <summary>The battery of the device.</summary>
    public static class Battery
    {
        private const string PowerSupplyFolder = "/sys/class/power_supply";
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);
        private static readonly object Sync = new object();
        private static EventHandler<BatteryInfoChangedEventArgs> _changed;
        private static Timer _timer;
        private static BatteryInfoChangedEventArgs _last;
        private static BatteryInfoChangedEventArgs _simulated;

        /// <summary>
        /// Stand-in seam (not in Xamarin.Essentials): the battery the phone stand-in reports instead of the machine's
        /// (null: the machine's). Setting it raises <see cref="BatteryInfoChanged"/> at once when something changed.
        /// </summary>
        public static BatteryInfoChangedEventArgs Simulated
        {
            get => _simulated;
            set
            {
                _simulated = value;
                Poll();
            }
        }

        /// <summary>Gets the charge, from 0 to 1.</summary>
        public static double ChargeLevel => Read().ChargeLevel;

        public static BatteryState State => Read().State;

        public static BatteryPowerSource PowerSource => Read().PowerSource;

        /// <summary>Raised when the charge, the state or the power source changes.</summary>
        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged
        {
            add
            {
                lock (Sync)
                {
                    if (_changed == null)
                    {
                        _last = Read();
                        _timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
                    }
                    _changed += value;
                }
            }
            remove
            {
                lock (Sync)
                {
                    _changed -= value;
                    if (_changed == null)
                    {
                        _timer?.Dispose();
                        _timer = null;
                    }
                }
            }
        }

        private static void Poll()
        {
            var current = Read();
            EventHandler<BatteryInfoChangedEventArgs> handler;
            lock (Sync)
            {
                handler = _changed;
                if (handler == null || (_last != null && current.ChargeLevel == _last.ChargeLevel
                        && current.State == _last.State && current.PowerSource == _last.PowerSource))
                    return;
                _last = current;
            }
            handler(null, current);
        }

        private static BatteryInfoChangedEventArgs Read()
        {
            if (_simulated != null)
                return _simulated;

            bool hasBattery = false, mains = false, usb = false, wireless = false;
            double level = 1.0;
            var state = BatteryState.NotPresent;

            string[] supplies = Directory.Exists(PowerSupplyFolder) ? Directory.GetDirectories(PowerSupplyFolder) : new string[0];
            foreach (string supply in supplies)
            {
                string type = ReadValue(supply, "type");
                bool online = ReadValue(supply, "online") == "1";
                if (type == "Battery" && ReadValue(supply, "present") != "0")
                {
                    hasBattery = true;
                    if (double.TryParse(ReadValue(supply, "capacity"), NumberStyles.Number, CultureInfo.InvariantCulture, out double capacity))
                        level = Math.Max(0, Math.Min(1, capacity / 100));
                    state = ToState(ReadValue(supply, "status"));
                }
                else if (type == "Mains")
                    mains |= online;
                else if (type != null && type.StartsWith("USB", StringComparison.Ordinal))
                    usb |= online;
                else if (type == "Wireless")
                    wireless |= online;
            }

            if (!hasBattery)
                return new BatteryInfoChangedEventArgs(1.0, BatteryState.NotPresent, BatteryPowerSource.AC);

            var source = mains ? BatteryPowerSource.AC
                : usb ? BatteryPowerSource.Usb
                : wireless ? BatteryPowerSource.Wireless
                : state == BatteryState.Charging || state == BatteryState.Full ? BatteryPowerSource.AC
                : state == BatteryState.Discharging ? BatteryPowerSource.Battery
                : BatteryPowerSource.Unknown;
            return new BatteryInfoChangedEventArgs(level, state, source);
        }

        private static BatteryState ToState(string status)
        {
            switch (status)
            {
                case "Charging": return BatteryState.Charging;
                case "Discharging": return BatteryState.Discharging;
                case "Full": return BatteryState.Full;
                case "Not charging": return BatteryState.NotCharging;
                default: return BatteryState.Unknown;
            }
        }

        private static string ReadValue(string folder, string name)
        {
            try
            {
                string path = Path.Combine(folder, name);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
