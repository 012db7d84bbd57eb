// Stand-in for Android.Text and Android.Text.Style (Mono.Android): character sequences with spans (SpannableString,
// StyleSpan) and Html.FromHtml (tags dropped, line breaks kept, entities decoded).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 0x11,
        InclusiveInclusive = 0x12,
        ExclusiveExclusive = 0x21,
        ExclusiveInclusive = 0x22,
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
    }

    public interface ISpanned : ICharSequence
    {
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    /// <summary>A text with markup objects attached to ranges of it.</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableString(string source) => _text = source ?? string.Empty;

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > _text.Length || start > end) throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            _spans.Add((what, start, end, flags));
        }

        public override string ToString() => _text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>The text of an HTML fragment: line breaks for br and paragraphs, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? string.Empty, @"\s+", " ");
            text = Regex.Replace(text, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<\s*/\s*(p|div|h[1-6]|li)\s*>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return new SpannableString(WebUtility.HtmlDecode(text).Trim());
        }
    }
}

namespace Android.Text.Style
{
    /// <summary>Makes a range of text bold and/or italic.</summary>
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) => Style = style;

        public Android.Graphics.TypefaceStyle Style { get; }
    }
}
