namespace MiroNor.UI.Common.ViewModel
{
    public interface IRegexEditor
    {
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the regular expression.
        /// </summary>
        string RegexPattern { get; set; }

        /// <summary>
        /// IsValid and MatchResult have no setters, unlike RegexPattern, MatchText and IsReadOnly.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets or sets the string that should be matched against the regular expression.
        /// </summary>
        string MatchText { get; set; }

        string MatchResult { get; }
    }
}
