/*
 * Renders markdown text in three ways: as an HTML fragment, as a styled HTML document, or as an
 * object. The style may be null.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Markdown
{
    public interface IMarkdownRenderer
    {
        String RenderToHtml([NotNull]string markdownText);

        String RenderToHtmlDocument([NotNull]string markdownText, [CanBeNull]MarkdownStyle style = null);

        [NotNull]
        Object Render([NotNull] String markdownText, [CanBeNull] MarkdownStyle style = null);
    }
}
