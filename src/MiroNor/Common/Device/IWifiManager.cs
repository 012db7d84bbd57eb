/*
 * Declares disposable Wi-Fi monitoring: state change events, the current state and connection
 * info, and an async scan for available networks bounded by a timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Device.Enums;
using MiroNor.Common.Device.Models;

namespace MiroNor.Common.Device
{
    public interface IWifiManager : IDisposable
    {
        event Action<WifiState> StateChanged;

        WifiState GetState();
        WifiConnectionInfo GetConnectionInfo();

        Task<IEnumerable<WifiNetworkInfo>> GetAvailableNetworks(TimeSpan timeout);
    }
}
