/*
 * Holds fixed choice lists for audio settings: codecs, sample sizes and sample rates. Callers
 * enumerate them in the order the arrays are written.
 */
using MiroNor.Common.Media;
using System.Collections.Generic;

namespace MiroNor.UI.Common.TypedValue.Helpers
{
    public static class AudioFormatHelper
    {
        public static IEnumerable<NbCodec> Codecs =
            new NbCodec[]
            {
                NbCodec.Unspecified,
                NbCodec.Aac,
                NbCodec.Alaw,
                NbCodec.G722,
                NbCodec.Mp3,
                NbCodec.Mp4,
                NbCodec.Mpga,
                NbCodec.Ogg,
                NbCodec.Ogg_Celt,
                NbCodec.Ogg_Opus,
                NbCodec.Ogg_Vorbis,
                NbCodec.Ogg_Speex,
                NbCodec.Pcm,
                NbCodec.Ulaw,
                NbCodec.Wav
            };

        /// <summary>
        /// The lists start with -1 and 0 and then go on to the positive values.
        /// </summary>
        public static IEnumerable<int> SampleSizes = new[] { -1, 0, 8, 16, 24, 32 };

        /// <summary>
        /// The order is not sorted: 44100, 48000 and 96000 come before the lower rates, which then
        /// fall from 32000 to 8000.
        /// </summary>
        public static IEnumerable<int> SampleRates = new[] { -1, 0, 44100, 48000, 96000, 32000, 22050, 16000, 11025, 8000 };
    }
}
