/*
 * Declares async sound playback with optional play options and cancellation, returning a success
 * flag.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application.Resources;

namespace MiroNor.Common.Device
{
    public interface IAudioPlayer
    {
        Task<bool> PlaySound(ISound sound, PlayOptions options = null, CancellationToken cancellation = default(CancellationToken));
    }
}
