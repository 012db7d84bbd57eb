/*
 * Joins one leading expression and any number of following ones into a chain of appends onto a
 * StringBuilder expression. ReduceAndAppend passes the builder expression through each part in
 * order. Nested TextExpressions append themselves through their own ReduceAndAppend; other
 * expressions are reduced if possible and wrapped with MakeStringBuilderAppend. More parts can be
 * added with Add before reduction.
 */
namespace MiroNor.Common.Text
{
    using System.Collections.Generic;
    using System.Linq.Expressions;

    internal sealed class ConcatExpression : TextExpression
    {
        private readonly Expression _lhand;
        /// <summary>
        /// Parts after the leading one, in output order.
        /// </summary>
        private readonly List<Expression> _rhand = new List<Expression>();

        internal ConcatExpression(Expression lhand)
        {
            _lhand = lhand;
        }

        internal ConcatExpression(Expression lhand, Expression rhand)
        {
            _lhand = lhand;
            _rhand.Add(rhand);
        }

        internal ConcatExpression(Expression lhand, IEnumerable<Expression> concatExpressions)
        {
            _lhand = lhand;
            _rhand.AddRange(concatExpressions);
        }

        internal void Add(Expression concatExpression)
        {
            _rhand.Add(concatExpression);
        }

        internal override Expression ReduceAndAppend(Expression result)
        {
            // A TextExpression part is not reduced here; it receives the running builder so it can
            // append straight onto it without building an intermediate string.
            if (_lhand is TextExpression lhandTextExpression)
            {
                result = lhandTextExpression.ReduceAndAppend(result);
            }
            else
            {
                var lhand = _lhand.CanReduce ? _lhand.Reduce() : _lhand;
                result = MakeStringBuilderAppend(result, lhand);
            }

            // Each step's returned expression becomes the builder for the next step, so the order
            // of this list is the order of the output.
            foreach (var source in _rhand)
            {
                if (source is TextExpression rhandTextExpression)
                {
                    result = rhandTextExpression.ReduceAndAppend(result);
                }
                else
                {
                    var rhand = source.CanReduce ? source.Reduce() : source;
                    result = MakeStringBuilderAppend(result, rhand);
                }
            }

            return result;
        }
    }
}
