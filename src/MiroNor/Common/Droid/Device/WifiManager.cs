/*
 * Reports the Wi-Fi connection state, current connection details and nearby networks from the
 * Android WifiManager. The instance registers for connectivity broadcasts and raises StateChanged
 * when the Wi-Fi state changes. Network lists come from a short-lived WifiScanner that registers
 * for scan results, starts a scan and waits for the results or the timeout. Dispose unregisters
 * the receiver and drops the context and manager.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Java.Net;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Device.Models;
using Log = Android.Util.Log;

namespace MiroNor.Common.Droid.Device
{
    public partial class WifiManager : BroadcastReceiver, IWifiManager
    {
        private Context? _context;
        private global::Android.Net.Wifi.WifiManager? _wifiManager;
        private WifiState _currentState;

        public WifiManager(Context context)
        {
            _context = context;
            _wifiManager = (global::Android.Net.Wifi.WifiManager?) _context.GetSystemService(Context.WifiService);
            _context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
            _currentState = WifiState.Unknown;
        }

        public event Action<WifiState>? StateChanged;

        public WifiState GetState()
        {
            // Connected requires Wi-Fi to be enabled and the IP address to be nonzero.
            return _wifiManager!.IsWifiEnabled && _wifiManager.ConnectionInfo!.IpAddress != 0 ? WifiState.Connected : WifiState.Disconnected;
        }

        public WifiConnectionInfo? GetConnectionInfo()
        {
            // Null when disconnected. The double quotes Android puts around the SSID are trimmed.
            return GetState() == WifiState.Disconnected ? null :
                new WifiConnectionInfo
                {
                    IPv4 = GetIpAddress<Inet4Address>(),
                    IPv6 = GetIpAddress<Inet6Address>(),
                    SSID = _wifiManager!.ConnectionInfo?.SSID!.Trim('"')!,
                    BSSID = _wifiManager!.ConnectionInfo?.BSSID!,
                    SignalStrength = GetSignalStrengthRssi(_wifiManager!.ConnectionInfo?.Rssi ?? 0)
                };
        }

        public async Task<IEnumerable<WifiNetworkInfo>> GetAvailableNetworks(TimeSpan timeout)
        {
            var scanResult = await new WifiScanner(_context!, _wifiManager!).GetScanResult(timeout);
            return scanResult.Select(r => new WifiNetworkInfo
            {
                SSID = r.Ssid!,
                BSSID = r.Bssid!,
                SignalStrength = GetSignalStrengthDbm(r.Level)
            });
        }

        public override void OnReceive(Context? context, Intent? intent)
        {
            Task.Run(() =>
            {
                // Only broadcasts whose networkType extra is Wi-Fi count; a missing extra reads as
                // -1 and is ignored.
                if (intent!.GetIntExtra("networkType", -1) != (int) ConnectivityType.Wifi)
                    return;
                var oldState = _currentState;
                _currentState = GetState();
                // The first Wi-Fi broadcast only records the state, because the previous one is
                // Unknown. Later broadcasts raise StateChanged only when the state differs.
                if (oldState != WifiState.Unknown && oldState != _currentState)
                    StateChanged?.Invoke(_currentState);
            });
        }

        public void Dispose()
        {
            try
            {
                _context!.UnregisterReceiver(this);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
            }

            _context = null;
            _wifiManager = null;
        }

        private double GetSignalStrengthRssi(int rssi)
        {
            // CalculateSignalLevel with 101 levels yields 0 to 100, so dividing by 100 gives a
            // fraction from 0 to 1.
            return global::Android.Net.Wifi.WifiManager.CalculateSignalLevel(rssi, 101) / 100f;
        }

        private double GetSignalStrengthDbm(int dBm)
        {
            // Linear map clamped to 0..1: -100 dBm or below gives 0, -50 dBm or above gives 1, and
            // -75 dBm gives 2 * 25 / 100 = 0.5.
            return Math.Min(Math.Max(2 * (dBm + 100) / 100d, 0), 1);
        }

        private class WifiScanner : BroadcastReceiver
        {
            private readonly Context _context;
            private readonly global::Android.Net.Wifi.WifiManager _wifiManager;
            private IList<ScanResult>? _scanResult;
            public WifiScanner(Context context, global::Android.Net.Wifi.WifiManager wifiManager)
            {
                _context = context;
                _wifiManager = wifiManager;
            }

            public async Task<IEnumerable<ScanResult>> GetScanResult(TimeSpan timeout)
            {
                // Cleared so each call waits for a fresh broadcast. The receiver is registered
                // before StartScan so that this scan's results are not missed.
                _scanResult = null;
                _context.RegisterReceiver(this, new IntentFilter(global::Android.Net.Wifi.WifiManager.ScanResultsAvailableAction));
                _wifiManager.StartScan();
                if (_scanResult == null)
                {
                    // Polls every half second on a separate task and races it against the timeout.
                    // If the delay finishes first, a TimeoutException is thrown.
                    var task = Task.Factory.StartNew(
                        () =>
                        {
                            while (_scanResult == null)
                                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                        });
                    var allTasks = new List<Task> {task, Task.Delay(timeout)};
                    if (await Task.WhenAny(allTasks) != task)
                        throw new TimeoutException();
                }
                return _scanResult!;
            }

            public override void OnReceive(Context? context, Intent? intent)
            {
                global::Android.Util.Log.Debug(GetType().FullName, "OnReceive start");
                Task.Run(() =>
                {
                    // Unregistering in the callback means each registration delivers results once.
                    // Assigning the list ends the polling loop in GetScanResult.
                    _context.UnregisterReceiver(this);
                    _scanResult = _wifiManager.ScanResults!.ToList();
                });
                global::Android.Util.Log.Debug(GetType().FullName, "OnReceive end");
            }
        }
    }
}
