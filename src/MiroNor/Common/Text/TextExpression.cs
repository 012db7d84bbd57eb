/*
 * Builds expression trees that produce text. TextExpression is an extension node typed as
 * StringBuilder, and its factory and Append methods wrap other expressions in literal,
 * concatenation, format, alignment and conditional subclasses, so callers can chain them into one
 * tree. Reduce creates a new StringBuilder expression and passes it to the abstract
 * ReduceAndAppend, so each subclass decides how its text reaches that builder. Compile wraps the
 * tree with MakeString so the delegate returns a string, then hands it to ExpressionCompiler. The
 * static helpers choose a StringBuilder.Append overload and convert between string, StringBuilder
 * and other types.
 */
namespace MiroNor.Common.Text
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text;
    using Reflection;

    public abstract class TextExpression : Expression
    {
        /// <summary>
        /// Fallback overload for any type with no exact Append match. It is cached once so
        /// MakeStringBuilderAppend can compare against it by reference.
        /// </summary>
        static readonly MethodInfo AppendObjectMethod = typeof(StringBuilder).GetMethod("Append", new[] { typeof(object) });

        /// <summary>
        /// Receives an expression that yields the StringBuilder to write into and returns the
        /// subclass's reduced form. Together with the internal constructor, this keeps new node
        /// kinds inside this assembly.
        /// </summary>
        internal abstract Expression ReduceAndAppend(Expression result);

        internal TextExpression()
        { }

        /// <summary>
        /// Every text node reports StringBuilder as its type, which is why MakeString turns a text
        /// tree into a string by calling ToString rather than returning it as is.
        /// </summary>
        public sealed override Type Type => typeof(StringBuilder);
        public sealed override ExpressionType NodeType => ExpressionType.Extension;

        public Func<string> Compile()
        {
            return ExpressionCompiler.Compile<string>(MakeString(this));
        }

        public Func<IDictionary<string, object>, string> Compile(params ParameterExpression[] parameters)
        {
            return ExpressionCompiler.CompileWithNamedParams<string>(MakeString(this), parameters);
        }

        public sealed override bool CanReduce => true;

        public sealed override Expression Reduce()
        {
            // The builder starts with a capacity of 1024 characters. Longer output still works,
            // because StringBuilder grows as text is appended.
            return ReduceAndAppend(MakeStringBuilderAndClear(1024));
        }

        public static Expression MakeStringBuilderAndClear(int capacity)
        {
            return New(typeof(StringBuilder).GetConstructor(new[] { typeof(int) }), Constant(capacity));
        }

        public static Expression MakeStringBuilderAppend(Expression stringBuilder, Expression toAppend)
        {
            // The overload is matched exactly on the static type: an int operand picks
            // Append(int), while a type such as DateTime has no overload and falls back to
            // Append(object).
            var overload = typeof(StringBuilder).GetMethod("Append", new[] { toAppend.Type });
            if (overload == null)
                overload = AppendObjectMethod;
            // Append(object) needs an object operand, so value types are boxed with an explicit
            // Convert; Expression.Call throws when a struct argument is passed for an object
            // parameter.
            if (overload == AppendObjectMethod && toAppend.Type.IsValueType)
                toAppend = Convert(toAppend, typeof(object));

            return Call(stringBuilder, overload, toAppend);
        }

        /// <summary>
        /// Produces a string expression from the input expression,
        /// which should be a string or and expression that produces a `StringBuilder` instance.
        /// </summary>
        public static Expression MakeString(Expression expression)
        {
            // A StringBuilder and any other non-string type both get a parameterless instance
            // ToString call, looked up by name. Only a string passes through unchanged.
            if (expression.Type == typeof(StringBuilder))
                return Call(expression, "ToString", null);
            if (expression.Type == typeof(string))
                return expression;
            return Call(expression, "ToString", null);
        }

        /// <summary>
        /// Produces a `StringBuilder` expression from the input expression.
        /// </summary>
        public static Expression MakeStringBuilder(Expression expression)
        {
            // The constructor is looked up before the type checks, so this throw would happen even
            // for inputs that need no constructor.
            var ctor = typeof(StringBuilder).GetConstructor(new[] { typeof(string) });
            if (ctor == null)
                throw new InvalidProgramException("Who removed the StringBuilder(string) constructor??");

            if (expression.Type == typeof(StringBuilder))
                return expression;
            if (expression.Type == typeof(string))
                return New(ctor, expression);
            // Other types go through MakeString first, so an int expression x becomes new
            // StringBuilder(x.ToString()).
            return New(ctor, MakeString(expression));
        }

        /// <summary>
        /// Constructs an expression that produces the supplied literal.
        /// </summary>
        public static TextExpression Literal(string text)
        {
            return new LiteralExpression(text);
        }

        public static TextExpression Concat(Expression lhand, params Expression[] concatExpressions)
        {
            return new ConcatExpression(lhand, concatExpressions);
        }

        /// <summary>
        /// Formats the supplied expression using the `string.Format` method.
        /// </summary>
        public static TextExpression Format(object source, string format, IFormatProvider provider = null)
        {
            return new FormatExpression(source, format, provider);
        }

        public static TextExpression Format(Expression source, string format, IFormatProvider provider = null)
        {
            return new FormatExpression(source, format, provider);
        }

        public static TextExpression Align(string source, int width, bool rightAlign = true, char paddingChar = ' ', bool truncate = false)
        {
            // A plain string is wrapped as a constant, so its value is fixed when the tree is
            // built.
            return new AlignExpression(Constant(source), width, rightAlign, paddingChar, truncate);
        }

        public static TextExpression Align(Expression source, int width, bool rightAlign = true, char paddingChar = ' ', bool truncate = false)
        {
            return new AlignExpression(source, width, rightAlign, paddingChar, truncate);
        }

        /// <summary>
        /// Each Append returns a new ConcatExpression with this node on the left and leaves this
        /// node unchanged. A chain such as Literal(a).Append(b).Append(c) therefore nests two
        /// concat nodes.
        /// </summary>
        public TextExpression Append(params Expression[] partsToAppend)
        {
            return new ConcatExpression(this, partsToAppend);
        }

        public TextExpression Append(string value)
        {
            // The constant is typed as string explicitly, so a null value still yields a
            // string-typed constant rather than one typed as object.
            return new ConcatExpression(this, Constant(value, typeof(string)));
        }

        public TextExpression AppendFormat(ParameterExpression parameter, string format, IFormatProvider formatProvider = null)
        {
            return new ConcatExpression(this, new FormatExpression(parameter, format, formatProvider));
        }

        public TextExpression AppendFormat(object value, string format, IFormatProvider formatProvider = null)
        {
            return new ConcatExpression(this, new FormatExpression(value, format, formatProvider));
        }

        public TextExpression AppendAligned(Expression parameter, int width, bool rightAlign = true, char paddingChar = ' ', bool truncate = false)
        {
            return new ConcatExpression(this, new AlignExpression(parameter, width, rightAlign, paddingChar, truncate));
        }

        public TextExpression AppendAligned(string value, int width, bool rightAlign = true, char paddingChar = ' ', bool truncate = false)
        {
            return new ConcatExpression(this, new AlignExpression(Constant(value, typeof(string)), width, rightAlign, paddingChar, truncate));
        }

        public TextExpression AppendConditional(Expression<Func<bool>> func, Expression whenTrue, Expression whenFalse)
        {
            // Only the body of the parameterless lambda is kept, so the condition is embedded
            // directly in this tree instead of being invoked as a delegate.
            return AppendConditional(func.Body, whenTrue, whenFalse);
        }

        public TextExpression AppendConditional(Expression func, Expression whenTrue, Expression whenFalse)
        {
            return new ConcatExpression(this, new ConditionalExpression(func, whenTrue, whenFalse));
        }
    }
}
