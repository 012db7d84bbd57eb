/*
 * Mutable settings passed to the audio player. The playback volume defaults to 1 and the enforced
 * minimum volume to 0.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Device
{
    public sealed class PlayOptions
    {
        public bool Looping { get; set; }
        public float PlayerVolumeLevel { get; set; } = 1;
        public float EnforceMinVolumeLevel { get; set; } = 0;
    }
}
