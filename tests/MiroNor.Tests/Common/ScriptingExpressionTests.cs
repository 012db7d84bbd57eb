/*
 * Tests the scripting expression classes. Trees of parameter, literal, operator, boolean,
 * conditional and member expressions recompute their values and raise ValueChanged when a
 * parameter changes. Lambdas become typed functions, operators follow per-type rules, and argument
 * checks refuse mismatched types or names. LinqOp is the System.Linq.Expressions.ExpressionType
 * used to select operators.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Parameters;
using MiroNor.Common.Scripting.Expressions;
using Xunit;
using LinqOp = System.Linq.Expressions.ExpressionType;

namespace MiroNor.Tests.Common
{
    public class ScriptingExpressionTests
    {
        private static LiteralExpression Lit(object value, ValueTypes type) => new LiteralExpression(value, type);

        [Fact]
        public void ExpressionTreeFollowsItsParameters()
        {
            var a = ParameterExpression.New("a", 3);
            var b = ParameterExpression.New("b", 4);
            var sum = new OperatorExpression(a, b, LinqOp.Add);
            var isBig = new BooleanExpression(sum, Lit(10, ValueTypes.Int32), LinqOp.GreaterThan);
            var text = new ConditionalExpression(isBig, Lit("big", ValueTypes.String), Lit("small", ValueTypes.String));
            var length = new MemberExpression(text, "Length");
            var upper = new MemberFunctionExpression(text, "ToUpper");
            var observed = text.AsObservableValue();
            var changes = 0;
            text.ValueChanged += _ => changes++;

            // 3 + 4 = 7 is not above 10, so the conditional picks "small", whose Length is 5.
            Assert.Equal(7, sum.Value);
            Assert.Equal("small", text.Value);
            Assert.Equal(ValueTypes.Int32, length.ValueType);
            Assert.Equal(5, length.Value);

            a.ParameterValue = 8;

            // With a at 8, the sum is 12 and the condition flips, so text changes once, to "big"
            // with Length 3.
            Assert.Equal(1, changes);
            Assert.Equal("big", text.Value);
            Assert.Equal("BIG", upper.Value);
            Assert.Equal(3, length.Value);
            Assert.Equal("big", observed.Value);

            // Parameters of the wrapped delegate are addressed by position or by the lambda's own
            // parameter names, and an unknown name is refused.
            var product = new FunctionExpression<int, int, int>((x, y) => x * y);
            Assert.True(product.TrySetParameter(0, 6));
            Assert.True(product.TrySetParameter("y", 7));
            Assert.False(product.TrySetParameter("z", 1));
            Assert.Equal(42, product.Value);

            var source = new ObservableValue<int> { Value = 1 };
            var variable = new VariableExpression(source, ValueTypes.Int32);
            var variableChanges = 0;
            variable.ValueChanged += _ => variableChanges++;
            source.Value = 2;
            Assert.Equal(2, variable.Value);
            // The variable forwards one change of its source.
            Assert.Equal(1, variableChanges);
        }

        [Fact]
        public void LambdaBecomesTypedFunctionOfItsParameters()
        {
            // FunctionExpression<T1, T2, TRet>(LambdaExpression): binds ValueTypeInfo and checks both parameter types
            var lambda = new LambdaExpression(new OperatorExpression(
                ParameterExpression.New("a", 2), ParameterExpression.New("b", 3), LinqOp.Multiply));

            var function = lambda.CreateFunction<int, int, int>();
            // Multiplying the parameters a = 2 and b = 3 gives 6.
            Assert.Equal(6, function.Value);
            // Index 0 is a, so setting it to 4 gives 4 × 3 = 12.
            Assert.True(function.TrySetParameter(0, 4));
            Assert.Equal(12, function.Value);
            Assert.Equal(ValueTypes.Int32, function.ValueType);

            // Type arguments must match the parameter and result types, and their count must match
            // the lambda's two parameters.
            Assert.Throws<InvalidOperationException>(() => lambda.CreateFunction<int, string, int>());
            Assert.Throws<InvalidOperationException>(() => lambda.CreateFunction<int, int, string>());
            Assert.Throws<InvalidOperationException>(() => lambda.CreateFunction<int, int>());
        }

        [Fact]
        public void OperatorsFollowTheValueTypeRules()
        {
            Assert.Equal("abcd", new OperatorExpression(Lit("ab", ValueTypes.String), Lit("cd", ValueTypes.String), LinqOp.Add).Value);
            // Subtracting strings removes the matches of the right operand, read as a regular
            // expression, so both digits go and "a-b" remains.
            Assert.Equal("a-b", new OperatorExpression(Lit("a1-2b", ValueTypes.String), Lit("[0-9]", ValueTypes.String), LinqOp.Subtract).Value);
            Assert.Equal(new DateTime(2020, 1, 2), new OperatorExpression(
                Lit(new DateTime(2020, 1, 1), ValueTypes.DateTime), Lit(TimeSpan.FromDays(1), ValueTypes.TimeSpan), LinqOp.Add).Value);
            Assert.Equal(1024, new OperatorExpression(Lit(2, ValueTypes.Int32), Lit(10, ValueTypes.Int32), LinqOp.Power).Value);
            // Decimal division keeps the fraction 1.5. In the colour case below, channels FF+00,
            // 10+F0, 20+00 and 30+10 give FF, FF (capped from 0x100), 20 and 40.
            Assert.Equal(1.5m, new OperatorExpression(Lit(3m, ValueTypes.Decimal), Lit(2m, ValueTypes.Decimal), LinqOp.Divide).Value);
            // colours add per channel and saturate at 255
            Assert.Equal(unchecked((int)0xFFFF2040), new OperatorExpression(
                Lit(unchecked((int)0xFF102030), ValueTypes.Color), Lit(0x00F00010, ValueTypes.Color), LinqOp.Add).Value);

            var equal = new OperatorExpression(Lit("x", ValueTypes.String), Lit("x", ValueTypes.String), LinqOp.Equal);
            // Equal turns two strings into a Boolean result.
            Assert.Equal(ValueTypes.Boolean, equal.ValueType);
            Assert.Equal(true, equal.Value);
            Assert.Equal(true, new BooleanExpression(Lit(true, ValueTypes.Boolean), Lit(false, ValueTypes.Boolean), LinqOp.Or).Value);
        }

        [Fact]
        public void InvalidExpressionsAreRefused()
        {
            // Strings support no Multiply, and operands must share one value type, with no
            // widening from Int32 to Decimal.
            Assert.Throws<NotSupportedException>(() => new OperatorExpression(Lit("a", ValueTypes.String), Lit("b", ValueTypes.String), LinqOp.Multiply));
            Assert.Throws<InvalidOperationException>(() => new OperatorExpression(Lit(1, ValueTypes.Int32), Lit(1m, ValueTypes.Decimal), LinqOp.Add));
            // Add is not a boolean operator, so it is refused as out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new BooleanExpression(Lit(1, ValueTypes.Int32), Lit(2, ValueTypes.Int32), LinqOp.Add));
            // The condition must be Boolean, and both branches must have one type.
            Assert.Throws<ArgumentException>(() => new ConditionalExpression(Lit(1, ValueTypes.Int32), Lit("a", ValueTypes.String), Lit("b", ValueTypes.String)));
            Assert.Throws<ArgumentException>(() => new ConditionalExpression(Lit(true, ValueTypes.Boolean), Lit("a", ValueTypes.String), Lit(1, ValueTypes.Int32)));
            Assert.Throws<ArgumentException>(() => ParameterExpression.New("1st", 1));
            // A literal needs a non-null value already of the named type, and the text "1" is not
            // converted.
            Assert.Throws<ArgumentOutOfRangeException>(() => Lit(null, ValueTypes.Int32));
            Assert.Throws<InvalidOperationException>(() => Lit("1", ValueTypes.Int32));
            Assert.ThrowsAny<Exception>(() => new VariableExpression(new ObservableValue<int>(), ValueTypes.String));
            // Unknown members fail only when Value is read, not when the expression is built.
            Assert.Throws<InvalidOperationException>(() => new MemberExpression(Lit("a", ValueTypes.String), "Missing").Value);
            Assert.Throws<InvalidOperationException>(() => new MemberFunctionExpression(Lit("a", ValueTypes.String), "Missing").Value);
        }
    }
}
