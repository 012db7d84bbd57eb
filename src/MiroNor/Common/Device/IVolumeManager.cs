/*
 * Declares disposable volume control: reading, setting and change events for a double volume, plus
 * an async attempt to set normal ringer mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Device
{
    public interface IVolumeManager : IDisposable
    {
        event Action<double> VolumeChanged;
        bool VolumeCanBeChanged { get; }
        double GetVolume();
        void SetVolume(double value);
        Task<bool> TrySetNormalRingerMode(CancellationToken token);
    }
}
