// Stand-in for Android.Webkit.WebView (Mono.Android): nothing is rendered; the view keeps the HTML (or URL) it was
// given, and its text (tags dropped) for ScreenDump.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>The HTML last loaded, or null.</summary>
        public string Html { get; private set; }

        public string BaseUrl { get; private set; }

        public string Url { get; private set; }

        /// <summary>The text a reader sees in <see cref="Html"/> (style sheets and scripts are not seen).</summary>
        public string Text => Html == null ? null : Android.Text.Html.FromHtml(Unseen.Replace(Html, string.Empty)).ToString();

        private static readonly System.Text.RegularExpressions.Regex Unseen = new System.Text.RegularExpressions.Regex(
            @"<(style|script)\b.*?</\1\s*>", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            BaseUrl = baseUrl;
            Url = historyUrl ?? "about:blank";
            Html = data;
        }

        public void LoadData(string data, string mimeType, string encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

        public void LoadUrl(string url)
        {
            Url = url;
            Html = null;
        }
    }
}
