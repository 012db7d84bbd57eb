/*
 * Builds an expression that turns a source value into text, runs a regex over it and appends the
 * first match's text to a result built by the base class.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;

    internal sealed class RegexFilterExpression : TextExpression
    {
        private readonly Expression _source;
        private readonly Regex _regex;

        internal RegexFilterExpression(Expression source, Regex regex)
        {
            _source = source;
            _regex = regex;
        }

        internal RegexFilterExpression(object source, Regex regex)
            : this(Constant(source), regex)
        { }

        internal override Expression ReduceAndAppend(Expression result)
        {
            var source = _source.CanReduce ? _source.Reduce() : _source;
            // A null source becomes the empty string before ToString. Match.Value is empty when
            // nothing matches, so a miss appends nothing.
            var inputStr = Call(Coalesce(Convert(source, typeof(object)), Constant(string.Empty, typeof(object))), "ToString", Type.EmptyTypes);
            var matchProp = Property(Call(Constant(_regex), "Match", Type.EmptyTypes, inputStr), "Value");
            return MakeStringBuilderAppend(result, matchProp);
        }
    }
}
