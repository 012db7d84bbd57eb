using MiroNor.Common.Annotations;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace MiroNor.Common.Reflection
{
  /// <summary>
  /// Evaluates the arguments of a method call expression (e.g. <c>c => c.Op(id, body)</c>) to their values.
  /// </summary>
  public static class ExpressionEvaluator
  {
    /// <summary>
    /// Gets the values of the call's arguments, by the position of their parameters. With
    /// <paramref name="dereferenceClosure" /> captured variables and any other expressions are evaluated; without it
    /// only constant arguments get a value and the others are null.
    /// </summary>
    [NotNull]
    public static object[] GetArgumentValues([NotNull] MethodCallExpression callExpression, bool dereferenceClosure = true)
    {
      if (callExpression == null)
        throw new ArgumentNullException(nameof(callExpression));

      var values = new object[callExpression.Arguments.Count];
      for (int i = 0; i < values.Length; i++)
      {
        var argument = callExpression.Arguments[i];
        // Without dereferencing, a captured variable gives null, the same as a constant null
        // argument.
        values[i] = dereferenceClosure || argument is ConstantExpression ? Evaluate(argument) : null;
      }

      return values;
    }

    /// <summary>
    /// Gets the values of the call's arguments by the names of their parameters. An argument that cannot be evaluated
    /// throws when <paramref name="throwOnMissingParameter" /> is set, and is left out otherwise.
    /// </summary>
    [NotNull]
    public static IDictionary<string, object> GetArguments([NotNull] this MethodCallExpression callExpression, bool throwOnMissingParameter = false)
    {
      if (callExpression == null)
        throw new ArgumentNullException(nameof(callExpression));

      var parameters = callExpression.Method.GetParameters();
      var arguments = new Dictionary<string, object>();
      for (int i = 0; i < parameters.Length; i++)
      {
        object value;
        try
        {
          // Arguments[i] lines up with parameters[i], because Arguments holds no entry for the
          // instance the method is called on.
          value = Evaluate(callExpression.Arguments[i]);
        }
        catch (Exception ex)
        {
          if (throwOnMissingParameter)
            throw new ArgumentException($"The argument '{parameters[i].Name}' of '{callExpression.Method.Name}' cannot be evaluated.", nameof(callExpression), ex);
          // A skipped argument leaves no key at all, so callers must not expect every parameter
          // name in the result.
          continue;
        }

        arguments[parameters[i].Name] = value;
      }

      return arguments;
    }

    /// <summary>
    /// Evaluates an expression without parameters: constants and captured variables directly, anything else through
    /// an interpreted lambda.
    /// </summary>
    [CanBeNull]
    public static object Evaluate([NotNull] Expression expression)
    {
      switch (expression)
      {
        case ConstantExpression constant:
          return constant.Value;
        // A null member.Expression means a static member. A constant target is the object holding
        // captured variables, so its field is read directly without compiling anything.
        case MemberExpression member when member.Expression == null || member.Expression is ConstantExpression:
          var target = (member.Expression as ConstantExpression)?.Value;
          if (member.Member is FieldInfo field)
            return field.GetValue(target);
          if (member.Member is PropertyInfo property)
            return property.GetValue(target);
          break;
        // A reference conversion without an operator leaves the object unchanged, so it is
        // unwrapped. Value-type targets (boxing, numeric conversions) take the lambda path because
        // they change the value.
        case UnaryExpression unary when unary.NodeType == ExpressionType.Convert && unary.Method == null && !unary.Type.IsValueType:
          return Evaluate(unary.Operand);
      }

      // Interpretation avoids a compile for a delegate run only once. An expression that refers to
      // a lambda parameter cannot be evaluated here and throws.
      return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile(preferInterpretation: true)();
    }
  }
}
