/*
 * Declares disposable power monitoring: plug events, plug state and battery level.
 */
using System;

namespace MiroNor.Common.Device
{
    public interface IPowerManager : IDisposable
    {
        event Action Plugged;

        event Action Unplugged;

        bool IsPlugged();

        double GetBatteryLevel();
    }
}
