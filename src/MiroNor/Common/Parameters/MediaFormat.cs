/*
 * Describes an audio, video or framed media stream as a fixed set of codec, timing and size
 * fields, set once by a constructor or through private setters during data-contract
 * deserialization. The shorter constructors all funnel into the full one and zero the fields that
 * do not apply. The Is... properties classify a format by which fields are positive, with only
 * IsStreamFormat also looking at Kind. Equality and hashing cover every field, so two formats
 * match only when all values agree, including Parameters.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Media;

namespace MiroNor.Common.Parameters
{
    [DataContract(Namespace = "")]
    public sealed class MediaFormat : IEquatable<MediaFormat>
    {
        /// <summary>
        /// Video shorthand: Kind is Video, and only width, height, bit rate and parameters are set.
        /// </summary>
        public MediaFormat(int width, int height, NbCodec codec, int bitRate = 0, string parameters = null)
            : this(NbMediaKind.Video, codec,
                0, 0, 0, bitRate, 0,
                0, 0, width, height, parameters)
        {
        }

        /// <summary>
        /// Audio shorthand: Kind is Audio, and the video and frame fields stay 0.
        /// </summary>
        public MediaFormat(int channelCount, int sampleRate, NbCodec codec, int sampleSize = 0, int bitRate = 0,
            int blockAlignment = 0, string parameters = null)
            : this(NbMediaKind.Audio, codec,
                channelCount, sampleRate, sampleSize, bitRate, blockAlignment,
                0, 0, 0, 0, parameters)
        {
        }

        /// <summary>
        /// Sets both audio and video fields under Kind Video, so IsAudioFormat and IsVideoFormat
        /// can both be true for one instance.
        /// </summary>
        public MediaFormat(int width, int height, int channelCount, int sampleRate, NbCodec codec, int sampleSize = 0,
            int bitRate = 0, int blockAlignment = 0, string parameters = null)
            : this(NbMediaKind.Video, codec,
                channelCount, sampleRate, sampleSize, bitRate, blockAlignment,
                0, 0, width, height, parameters)
        {
        }

        public MediaFormat(NbMediaKind kind, NbCodec codec,
            int channelCount = 0, int sampleRate = 0, int sampleSize = 0, int bitRate = 0, int blockAlignment = 0,
            int frameSize = 0, int clockFrequency = 0, int width = 0, int height = 0, string parameters = null,
            TimeSpan frameDuration = default(TimeSpan))
        {
            Kind = kind;
            Codec = codec;
            ChannelCount = channelCount;
            SampleRate = sampleRate;
            SampleSize = sampleSize;
            BitRate = bitRate;
            BlockAlignment = blockAlignment;
            FrameSize = frameSize;
            ClockFrequency = clockFrequency;
            Width = width;
            Height = height;
            Parameters = parameters;
            // Goes through the property setter, so the duration is capped as it is stored.
            FrameDuration = frameDuration;
        }

        private MediaFormat()
        {
        }

        /// <summary>
        /// Example: 2 channels at 48000 Hz count as audio whatever Kind says, while a zero in
        /// either field does not.
        /// </summary>
        public bool IsAudioFormat => ChannelCount > 0 && SampleRate > 0;

        public bool IsVideoFormat => Width > 0 && Height > 0;

        /// <summary>
        /// Needs a frame format and any Kind other than None.
        /// </summary>
        public bool IsStreamFormat => IsFrameFormat && Kind != NbMediaKind.None;

        public bool IsFrameFormat => FrameSize > 0 && FrameDuration > 0.Milliseconds();

        [DataMember] public NbCodec Codec { get; private set; }
        [DataMember] public int BitRate { get; private set; }
        [CanBeNull, DataMember] public string Parameters { get; private set; }
        [DataMember] public int FrameSize { get; private set; }

        [DataMember]
        public TimeSpan FrameDuration
        {
            get => _frameDuration;
            // A value above 1.Seconds() is replaced by 1.Seconds(), so the stored duration never
            // exceeds it. The DataMember sits on this property, so values read during
            // deserialization are capped too.
            set => _frameDuration = value > 1.Seconds() ? 1.Seconds() : value;
        }

        [DataMember] public int ClockFrequency { get; private set; }
        [DataMember] public NbMediaKind Kind { get; private set; }
        [DataMember] public int ChannelCount { get; private set; }
        [DataMember] public int SampleRate { get; private set; }
        [DataMember] public int SampleSize { get; private set; }
        [DataMember] public int BlockAlignment { get; private set; }
        [DataMember] public int Width { get; private set; }
        [DataMember] public int Height { get; private set; }

        private TimeSpan _frameDuration;

        public bool Equals(MediaFormat mediaFormat)
        {
            if (mediaFormat == null)
                return false;

            if (!Codec.Equals(mediaFormat.Codec)) return false;
            if (!BitRate.Equals(mediaFormat.BitRate)) return false;
            if (!FrameSize.Equals(mediaFormat.FrameSize)) return false;
            if (!ClockFrequency.Equals(mediaFormat.ClockFrequency)) return false;
            if (!Kind.Equals(mediaFormat.Kind)) return false;
            if (!ChannelCount.Equals(mediaFormat.ChannelCount)) return false;
            if (!SampleRate.Equals(mediaFormat.SampleRate)) return false;
            if (!SampleSize.Equals(mediaFormat.SampleSize)) return false;
            if (!BlockAlignment.Equals(mediaFormat.BlockAlignment)) return false;
            if (!Width.Equals(mediaFormat.Width)) return false;
            if (!Height.Equals(mediaFormat.Height)) return false;
            if (!FrameDuration.Equals(mediaFormat.FrameDuration)) return false;
            // Parameters compare with the invariant culture, and two null strings count as equal.
            return string.Equals(Parameters, mediaFormat.Parameters, StringComparison.InvariantCulture);
        }

        public override bool Equals(object @object)
        {
            if (@object == null) return false;
            if (ReferenceEquals(this, @object)) return true;
            return @object is MediaFormat && Equals((MediaFormat) @object);
        }

        /// <summary>
        /// Folds each field in by multiplying by 397 and then XOR-ing, in the same order Equals
        /// checks them. A null Parameters adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            int result = (int) Codec;
            result = (result * 397) ^ BitRate;
            result = (result * 397) ^ FrameSize;
            result = (result * 397) ^ ClockFrequency;
            result = (result * 397) ^ (int) Kind;
            result = (result * 397) ^ ChannelCount;
            result = (result * 397) ^ SampleRate;
            result = (result * 397) ^ SampleSize;
            result = (result * 397) ^ BlockAlignment;
            result = (result * 397) ^ Width;
            result = (result * 397) ^ Height;
            result = (result * 397) ^ FrameDuration.GetHashCode();
            result = (result * 397) ^ (Parameters?.GetHashCode() ?? 0);
            return result;
        }
    }
}
