namespace MiroNor.Common.Media
{
    /// <summary>
    /// The encoding of a media stream or file (see <see cref="Parameters.MediaFormat"/>).
    /// </summary>
    public enum NbCodec
    {
        /// <summary>
        /// Zero is Unspecified, so an unset field means no codec. Later members are numbered
        /// implicitly, so inserting one shifts the values after it.
        /// </summary>
        Unspecified = 0,
        Pcm,
        Wav,
        Alaw,
        Ulaw,
        G722,
        Mp3,
        Mp4,
        Mpga,
        Aac,
        Ogg,
        Ogg_Vorbis,
        Ogg_Opus,
        Ogg_Speex,
        Ogg_Celt
    }
}
