/*
 * Kinds of editor content; Unspecified is the zero default.
 */
namespace MiroNor.UI.Common.Dialog
{
    public enum EditorContentType
    {
        Unspecified,
        PlainText,
        Markdown,
        RegEx,
        Json,
        Xml,
        Expression,
        JavaScript,
        CSharp
    }
}
