namespace MiroNor.Common.Text
{
    /// <summary>
    /// What a <see cref="UriTokenizer.INode"/> most likely stands for within the uri, judged from its neighbours.
    /// </summary>
    public enum UriPartHint
    {
        /// <summary>
        /// Returned for markers other than '=' and '&amp;', for constrained nodes at either end,
        /// and when no rule matches.
        /// </summary>
        None,

        CompleteUrlStartSegment,
        CompleteUrlMiddleSegment,
        CompleteUrlEndSegment,

        HostnameComplete,
        HostnameCompleteWithPort,
        HostnameStartSegment,
        HostnameMiddleSegment,
        HostnameSegmentWithPort,
        HostnameSegment,

        PathComplete,
        PathSegment,
        PathSegmentEncapsulated,

        QueryArgsComplete,
        QueryArgsKey,
        QueryArgsValue,
        QueryArgsParam,
        QueryArgsAssignment,
        QueryArgsSeperator
    }
}
