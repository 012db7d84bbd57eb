namespace MiroNor.Common.Media
{
    /// <summary>
    /// Whether a <see cref="Parameters.MediaFormat"/> describes sound, pictures or neither.
    /// </summary>
    public enum NbMediaKind
    {
        /// <summary>
        /// Zero is None, the value of an unset field.
        /// </summary>
        None = 0,
        Audio,
        Video
    }
}
