/*
 * Appends a value formatted with a format string and an optional format provider. ReduceAndAppend
 * chooses how to turn the value into a string from the static type of the reduced source
 * expression. If that type implements IFormattable, it calls IFormattable.ToString directly.
 * Otherwise it calls TryFormat, which checks for null and IFormattable at run time. The resulting
 * string expression is then appended through MakeStringBuilderAppend.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    internal sealed class FormatExpression : TextExpression
    {
        private readonly Expression _source;
        private readonly string _format;
        private readonly IFormatProvider _provider;

        internal FormatExpression
        (
            Expression source,
            string format,
            IFormatProvider provider = null
        )
        {
            _source = source;
            _format = format;
            _provider = provider;
        }

        internal FormatExpression(object source, string format, IFormatProvider provider)
        {
            // The constant takes the runtime type of source as its static type, and object when
            // source is null, so the branch chosen in ReduceAndAppend follows the value given
            // here.
            _source = Expression.Constant(source);
            _format = format;
            _provider = provider;
        }

        /// <summary>
        /// Null gives an empty string. A value that is not IFormattable uses its plain ToString(),
        /// and the format and provider are ignored.
        /// </summary>
        private static string TryFormat(object source, string format, IFormatProvider provider)
        {
            if (source == null)
            {
                return "";
            }

            var formattable = source as IFormattable;

            return formattable == null
                       ? source.ToString()
                       : formattable.ToString(format, provider);
        }

        internal override Expression ReduceAndAppend(Expression result)
        {
            Expression formattedSource;
            var source = _source.CanReduce ? _source.Reduce() : _source;

            // Only the interfaces the type implements are listed. A source typed as IFormattable
            // itself does not list IFormattable there, so it takes the TryFormat path. A source
            // typed as int does list it, so 42 with format "D4" becomes "0042" through this direct
            // call.
            if (source.Type.GetInterfaces().Contains(typeof(IFormattable)))
            {
                formattedSource = Expression.Call(
                    Expression.Convert(source, typeof(IFormattable)),
                    "ToString",
                    null,
                    Expression.Constant(_format, typeof(string)),
                    Expression.Constant(_provider, typeof(IFormatProvider))
                );
            }
            else if (source.Type == typeof(object))
            {
                // An object-typed source already matches TryFormat's parameter, so no conversion
                // is needed.
                formattedSource = Expression.Call(
                    typeof(FormatExpression),
                    "TryFormat",
                    null,
                    source,
                    Expression.Constant(_format, typeof(string)),
                    Expression.Constant(_provider, typeof(IFormatProvider))
                );
            }
            else
            {
                // Other types, such as string, are converted to object so TryFormat can check for
                // null and IFormattable at run time.
                formattedSource = Expression.Call(
                    typeof(FormatExpression),
                    "TryFormat",
                    null,
                    Expression.Convert(source, typeof(object)),
                    Expression.Constant(_format, typeof(string)),
                    Expression.Constant(_provider, typeof(IFormatProvider))
                );
            }

            return MakeStringBuilderAppend(result, formattedSource);
        }
    }
}
