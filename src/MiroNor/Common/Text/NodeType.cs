namespace MiroNor.Common.Text
{
    /// <summary>
    /// The kind of a <see cref="UriTokenizer.INode"/>.
    /// </summary>
    public enum NodeType
    {
        /// <summary>Nothing assigned yet.</summary>
        Undefined,

        /// <summary>A separator of the uri (":", "//", "/", "?", "#", "&amp;", "=").</summary>
        Marker,

        /// <summary>Literal text between markers.</summary>
        Data,

        /// <summary>A "{name}" placeholder.</summary>
        Parameter
    }
}
