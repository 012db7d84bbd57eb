using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MiroNor.Common.Reflection
{
	/// <summary>
	/// Compiles expression trees into delegates; parameters can be supplied by name through a dictionary.
	/// </summary>
	public static class ExpressionCompiler
	{
		/// <summary>
		/// Bound once from the interface so the `out object` argument can be fed the block variable
		/// `raw` in every compiled delegate.
		/// </summary>
		private static readonly System.Reflection.MethodInfo DictionaryTryGetValue =
			typeof(IDictionary<string, object>).GetMethod(nameof(IDictionary<string, object>.TryGetValue));

		/// <summary>
		/// Compiles a parameterless expression; its result is converted to <typeparamref name="T"/>.
		/// </summary>
		public static Func<T> Compile<T>(Expression body)
		{
			if (body == null)
				throw new ArgumentNullException(nameof(body));

			// Without ConvertTo a body of another type, e.g. `int` for `Func<object>`, would be
			// rejected by Expression.Lambda.
			return Expression.Lambda<Func<T>>(ConvertTo<T>(body)).Compile();
		}

		/// <summary>
		/// Compiles a lambda whose parameters are then taken by name from the dictionary passed to the delegate.
		/// </summary>
		public static Func<IDictionary<string, object>, T> CompileWithNamedParams<T>(LambdaExpression lambda)
		{
			if (lambda == null)
				throw new ArgumentNullException(nameof(lambda));

			return CompileWithNamedParams<T>(lambda.Body, lambda.Parameters.ToArray());
		}

		/// <summary>
		/// Compiles <paramref name="body"/>; each of <paramref name="parameters"/> is taken by its name from the dictionary
		/// passed to the delegate (converted to the parameter's type; missing entries give the type's default).
		/// </summary>
		public static Func<IDictionary<string, object>, T> CompileWithNamedParams<T>(Expression body, params ParameterExpression[] parameters)
		{
			if (body == null)
				throw new ArgumentNullException(nameof(body));

			var values = Expression.Parameter(typeof(IDictionary<string, object>), "values");
			var raw = Expression.Variable(typeof(object), "raw");
			var statements = new List<Expression>();
			foreach (var parameter in parameters ?? new ParameterExpression[0])
			{
				// A missing key and a stored null both give the parameter's default. A value of
				// another type makes Convert throw InvalidCastException when the delegate runs,
				// not when it is compiled.
				statements.Add(Expression.Assign(parameter, Expression.Condition(
					Expression.AndAlso(
						Expression.Call(values, DictionaryTryGetValue, Expression.Constant(parameter.Name), raw),
						Expression.NotEqual(raw, Expression.Constant(null))),
					Expression.Convert(raw, parameter.Type),
					Expression.Default(parameter.Type))));
			}
			// Added last so its value becomes the value of the block.
			statements.Add(ConvertTo<T>(body));

			// Declaring the lambda's own parameters as block variables makes the body's references
			// to them read these locals, filled from the dictionary.
			var block = Expression.Block(typeof(T), new[] { raw }.Concat(parameters ?? new ParameterExpression[0]), statements);
			return Expression.Lambda<Func<IDictionary<string, object>, T>>(block, values).Compile();
		}

		private static Expression ConvertTo<T>(Expression body)
		{
			// Convert is added only when the types differ, so a body already of type T is used
			// unchanged.
			return body.Type == typeof(T) ? body : Expression.Convert(body, typeof(T));
		}
	}
}
