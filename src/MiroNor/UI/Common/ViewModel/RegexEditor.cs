/*
 * View model for editing a regular expression and previewing its matches against sample text. Each
 * accepted pattern change recompiles at once. A failed compile is kept as a null regex, which
 * IsValid and MatchResult report. MatchResult is computed on every read from the current regex and
 * MatchText. Pattern and text setters raise change notifications for their dependent properties so
 * bound views re-read them. While IsReadOnly is true, writes to the pattern are ignored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using MiroNor.UI.Common.Dialog;
using MiroNor.UI.Common.Resources;

namespace MiroNor.UI.Common.ViewModel
{
    public class RegexEditor : IRegexEditor
    {
        public IDialogFeature DialogFeature { get; set; }

        /// <summary>
        /// Null whenever the last pattern failed to compile.
        /// </summary>
        private Regex _regex;

        private string _regexPattern;
        private bool _isReadOnly;
        private string _matchText;

        /// <summary>
        /// The constructor compiles the initial pattern directly, without the read-only check or
        /// any notifications.
        /// </summary>
        public RegexEditor(string regexPattern)
        {
            SetRegexPattern(regexPattern);
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;
                OnPropertyChanged();
            }
        }
        
        public string RegexPattern
        {
            get
            {
                return _regexPattern;
            }
            set
            {
                // Writes are dropped silently rather than rejected with an error.
                if (IsReadOnly)
                {
                    return;
                }
                if (_regexPattern == value)
                {
                    return;
                }

                // Captured before recompiling so IsValid is announced only when validity actually
                // flips.
                var previouslyValid = IsValid;
                SetRegexPattern(value);

                OnPropertyChanged();
                if (previouslyValid != IsValid)
                {
                    OnPropertyChanged(nameof(IsValid));
                }
                // Raised on every accepted pattern change, because the preview depends on the
                // regex.
                OnPropertyChanged(nameof(MatchResult));
            }
        }

        public bool IsValid => _regex != null;

        public string MatchResult
        {
            get
            {
                if (_regex == null)
                {
                    return Strings.EditRegEx_InvalidExpression;
                }

                // An empty pattern compiles and matches at every position; this check reports it
                // as having no matches instead.
                if (string.IsNullOrWhiteSpace(_regexPattern))
                {
                    return Strings.EditRegEx_NoMatchesFound;
                }

                try
                {
                    var sb = new StringBuilder();
                    // Count forces the matching to run. Any exception raised while matching is
                    // reported with the invalid-expression text.
                    var matches = _regex.Matches(MatchText);

                    if (matches.Count == 0)
                    {
                        return Strings.EditRegEx_NoMatchesFound;
                    }
                  
                    // Lists at most 25 matches, each as "[index] value". For example, pattern "a"
                    // over "banana" gives "[1] a", "[3] a" and "[5] a".
                    for (int i = 0; i < Math.Min(matches.Count, 25); i++)
                    {
                        var match = matches[i];
                        sb.AppendFormat("[{0}] {1}\n", match.Index, match.Value);
                    }

                    // A trailing "..." line marks that matches beyond the first 25 were left out.
                    if (matches.Count > 25)
                    {
                        sb.AppendFormat("...\n");
                    }

                    return sb.ToString();
                }
                catch (Exception)
                {
                    return Strings.EditRegEx_InvalidExpression;
                }
            }
        }

        public string MatchText
        {
            // A null text is read as empty, so Matches is never handed null.
            get { return _matchText ?? string.Empty; }
            set
            {
                if (_matchText == value)
                {
                    return;
                }

                _matchText = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MatchResult));
            }
        }

        private void SetRegexPattern(string value)
        {
            try
            {
                // The pattern is stored before compiling, so the invalid text stays visible for
                // editing. A null pattern makes the Regex constructor throw, which leaves the
                // editor invalid.
                _regexPattern = value;
                _regex = new Regex(value);
            }
            catch
            {
                _regex = null;
            }
        }

        // INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            // Copying the handler to a local means a handler removed concurrently cannot cause a
            // null call.
            handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
