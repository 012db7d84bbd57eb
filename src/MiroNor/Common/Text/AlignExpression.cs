/*
 * Builds an expression-tree step that pads or trims a value's text to a fixed width while
 * appending it to a StringBuilder. ReduceAndAppend reduces the source if it can, turns it into a
 * string expression with MakeString, and emits a call to the static AlignAndAppend. The width,
 * alignment side, padding character and truncate flag are baked into that call as constants. The
 * call returns the builder it appended to, so further appends can chain on its result.
 */
namespace MiroNor.Common.Text
{
    using System.Linq.Expressions;
    using System.Text;

    internal sealed class AlignExpression : TextExpression
    {
        private readonly Expression _source;
        private readonly int _width;
        private readonly bool _rightAlign;
        private readonly char _paddingChar;
        private readonly bool _truncate;

        internal AlignExpression(
            Expression source,
            int width,
            bool rightAlign = true,
            char paddingChar = ' ',
            bool truncate = false
        )
        {
            _source = source;
            _width = width;
            _rightAlign = rightAlign;
            _paddingChar = paddingChar;
            _truncate = truncate;
        }

        /// <summary>
        /// Applies the same alignment rules as AlignAndAppend, but into a fresh StringBuilder.
        /// </summary>
        private static StringBuilder PerformAlignment(string text, int width, bool rightAlign, char paddingChar, bool truncate)
        {
            return AlignAndAppend(new StringBuilder(), text, width, rightAlign, paddingChar, truncate);
        }

        private static StringBuilder AlignAndAppend(StringBuilder result, string text, int width, bool rightAlign, char paddingChar, bool truncate)
        {
            // Null text and text that is exactly the width are appended unchanged, with no
            // padding.
            if (text == null || text.Length == width)
            {
                return result.Append(text);
            }

            // Text longer than the width is kept whole unless truncate is set, so the result can
            // be wider than the requested width.
            if (text.Length > width)
            {
                if (!truncate)
                {
                    return result.Append(text);
                }

                // Truncation keeps the end of the text for right alignment and the start for left
                // alignment. For example, "abcdef" at width 3 gives "def" right-aligned and "abc"
                // left-aligned.
                return result.Append(
                    rightAlign
                        ? text.Substring(text.Length - width)
                        : text.Substring(0, width)
                );
            }

            // For example, "42" at width 5, padded with spaces and right-aligned, gives "   42".
            if (rightAlign)
            {
                result.Append(paddingChar, width - text.Length);
                result.Append(text);
            }
            else
            {
                result.Append(text);
                result.Append(paddingChar, width - text.Length);
            }

            return result;
        }

        internal override Expression ReduceAndAppend(Expression result)
        {
            var formattedSource = MakeString(_source.CanReduce ? _source.Reduce() : _source);

            // AlignAndAppend is looked up by name and argument types, so renaming it or changing
            // its parameter list breaks this generated call.
            return Expression.Call(
                typeof(AlignExpression),
                "AlignAndAppend",
                null,
                result,
                formattedSource,
                Expression.Constant(_width),
                Expression.Constant(_rightAlign),
                Expression.Constant(_paddingChar),
                Expression.Constant(_truncate)
            );
        }
    }
}
