/*
 * Turns markdown into an HTML fragment with Markdig, or into a full HTML document with a style
 * block. The CSS for that block comes from a style whose unset members are filled from
 * MarkdownStyle.Default. Render returns the document string. The CSS step resolves each font and
 * colour, writes @font-face rules for fonts that have both a family and a source, then writes a
 * rule for each selector that has at least one property.
 */
using System;
using System.Text;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Markdown
{
    /// <summary>
    /// Renders CommonMark markdown to HTML (with Markdig); documents carry the CSS of a <see cref="MarkdownStyle"/>.
    /// </summary>
    public sealed class MarkdownRenderer : IMarkdownRenderer
    {
        public string RenderToHtml(string markdownText)
        {
            if (markdownText == null)
                throw new ArgumentNullException(nameof(markdownText));

            return Markdig.Markdown.ToHtml(markdownText);
        }

        public string RenderToHtmlDocument(string markdownText, MarkdownStyle style = null)
        {
            var body = RenderToHtml(markdownText);
            var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\"/>\n<style>\n");
            // A null style uses Default for everything. Default is also passed as the fallback, so
            // the unset members of a given style come from it.
            AppendCss(html, style ?? MarkdownStyle.Default, MarkdownStyle.Default);
            return html.Append("</style>\n</head>\n<body>\n").Append(body).Append("</body>\n</html>\n").ToString();
        }

        public object Render(string markdownText, MarkdownStyle style = null)
        {
            return RenderToHtmlDocument(markdownText, style);
        }

        private static void AppendCss([NotNull] StringBuilder css, [NotNull] MarkdownStyle style, [NotNull] MarkdownStyle fallback)
        {
            var regular = style.RegularFont ?? fallback.RegularFont;
            var bold = style.BoldFont ?? fallback.BoldFont;
            var italic = style.ItalicFont ?? fallback.ItalicFont;

            foreach (var font in new[] { regular, bold, italic })
            {
                if (font?.FontFace?.FontFamily != null && font.FontFace.Src != null)
                    css.Append("@font-face { font-family: '").Append(font.FontFace.FontFamily).Append("'; src: ").Append(font.FontFace.Src).Append("; }\n");
            }

            AppendRule(css, "body", ("font-family", Quoted(regular)), ("color", style.Color ?? fallback.Color),
                ("font-size", (style.FontSize | fallback.FontSize).GetValueOrDefault()));
            // When a bold face is named, weight is reset to normal so the browser does not
            // embolden that face again; italic below works the same way.
            AppendRule(css, "strong, b", ("font-family", Quoted(bold)), ("font-weight", bold?.Name == null ? null : "normal"));
            AppendRule(css, "em, i", ("font-family", Quoted(italic)), ("font-style", italic?.Name == null ? null : "normal"));
            AppendRule(css, "a", ("color", style.AccentColor ?? fallback.AccentColor));
        }

        [CanBeNull]
        private static string Quoted([CanBeNull] MarkdownStyle.FontFamily font)
        {
            // Wraps the name in single quotes for CSS, so Main becomes 'Main'. No name gives null,
            // which drops the property.
            return font?.Name == null ? null : "'" + font.Name + "'";
        }

        /// <summary>
        /// Appends a CSS rule with the properties that have a value (none: no rule).
        /// </summary>
        private static void AppendRule(StringBuilder css, string selector, params (string Name, string Value)[] properties)
        {
            var declarations = new StringBuilder();
            foreach (var (name, value) in properties)
            {
                // Null values are skipped. For example, only a color of #00F gives "a { color:
                // #00F; }".
                if (value != null)
                    declarations.Append(' ').Append(name).Append(": ").Append(value).Append(';');
            }

            // With no declarations the selector is left out, so no empty rule is written.
            if (declarations.Length > 0)
                css.Append(selector).Append(" {").Append(declarations).Append(" }\n");
        }
    }
}
