using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace MiroNor.Common.Reflection
{
	public static class ExpressionBuilder
	{
		/// <summary>
		/// Wrap the expression with a if statement,
		/// if the value of the current expression isn't null,
		/// do the actual get on the property.
		/// if it is, return default(<propType>)
		/// </summary>
		/// <param name="expression"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private static Expression GetPropertyOrField(this Expression expression, string name)
		{
			// Holds the evaluated target so the input expression runs once, not once for the null
			// check and again for the access.
			var valueExpression = Expression.Variable(expression.Type);
			var property = expression.Type.GetProperty(name);
			var field = expression.Type.GetField(name);
			Type returnType;
			System.Reflection.MemberInfo pef;

			// A property wins over a field of the same name. Both lookups are public-only and
			// case-sensitive.
			if (property != null)
			{
				returnType = property.PropertyType;
				pef = property;
			}
			else if (field != null) {
				returnType = field.FieldType;
				pef = field;
			} else
			{
				throw new InvalidExpressionException("Property or field '" + name + "' was not found");
			}

			// value types can't be null, so no null check is needed (or possible)
			if (expression.Type.IsValueType) return Expression.MakeMemberAccess(expression, pef);

			var valueOrDefault = Expression.Variable(returnType);

			// A null target yields default(returnType), so "a.b.c" with a null b gives null or
			// zero instead of a NullReferenceException.
			return Expression.Block(new[] { valueExpression, valueOrDefault }, new Expression[] {
					Expression.Assign(valueExpression, expression),
					Expression.IfThenElse(Expression.NotEqual(valueExpression, Expression.Constant(null)), Expression.Assign(valueOrDefault, Expression.MakeMemberAccess(valueExpression, pef)), Expression.Assign(valueOrDefault, Expression.Default(returnType))),
					valueOrDefault
				});
		}

		/// <summary>
		/// Wrap the expression with a if statement,
		/// if the value of the current expression isn't null,
		/// do the actual call on the method with no arguments,
		/// if it is, return default
		/// </summary>
		/// <param name="input"></param>
		/// <param name="methodName"></param>
		/// <returns></returns>
		private static Expression InvokeMethod(this Expression input, string methodName)
		{
			// Requires a public parameterless overload; Expression.Call then resolves the method
			// by name with no arguments.
			var method = input.Type.GetMethod(methodName, Array.Empty<Type>());
			if (method == null) throw new InvalidExpressionException("Only parameterless methods are supported, couldnt find "+ methodName);

			if (input.Type.IsValueType) return Expression.Call(input, methodName, null, new Expression[] { });

			var valueExpression = Expression.Variable(input.Type);
			var valueOrDefault = Expression.Variable(method.ReturnType);

			return Expression.Block(new[] { valueExpression, valueOrDefault }, new Expression[] {
					Expression.Assign(valueExpression, input),
					Expression.IfThenElse(Expression.NotEqual(valueExpression, Expression.Constant(null)), Expression.Assign(valueOrDefault, Expression.Call(valueExpression, methodName, null, new Expression[] { })), Expression.Assign(valueOrDefault, Expression.Default(method.ReturnType))),
					valueOrDefault
				});
		}

		/// <summary>
		/// Wrap in a call onto an indexer method with one parameter.
		/// Primitives will be converted to the correct primitive if needed, approach is stupid but we can't
		/// use Expression.Constant/1 as long as we keep to the o-ternary structure in the Expression builders.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="indexValue"></param>
		/// <returns></returns>
		private static Expression InvokeIndexer(this Expression input, string indexValue)
		{
			// Every single-argument indexer is tried, and the first one whose parameter type the
			// text converts to is used. Example: "2" becomes int 2 for a List<T> and stays "2" for
			// a Dictionary<string, T>.
			var properties = input.Type.GetProperties().Where(pi => pi.GetIndexParameters().Count() == 1).ToArray();
			if (!properties.Any())
				throw new InvalidExpressionException("No indexer found that takes one argument on " + input.Type);

			var exceptions = new List<Exception>();

			foreach (var prop in properties)
			{
				try
				{
					// Convert.ChangeType throws when the text does not fit the parameter type.
					// These failures are collected and reported together if no indexer accepts the
					// text.
					var constant = Expression.Constant(Convert.ChangeType(indexValue, prop.GetIndexParameters()[0].ParameterType));

					return Expression.MakeIndex(input, prop, new[] { constant });
				} catch (Exception ex)
				{
					exceptions.Add(ex);
				}
			}

			throw new AggregateException("Single argument indexers were found but none could accept: " + input, exceptions);
		}

		private static Expression ValueOrDefault(this Expression expression, Type expectedType, object fallbackValue)
		{
			Expression emptyConstant;
			// A null fallback means default(expectedType); any other fallback must be an instance
			// of expectedType.
			if (fallbackValue == null)
				emptyConstant = Expression.Default(expectedType);
			else if (expectedType.IsInstanceOfType(fallbackValue))
				emptyConstant = Expression.Constant(fallbackValue, expectedType);
			else
				throw new ArgumentException("Fallback value is invalid, should be null or an instance of <expectedType>", nameof(fallbackValue));
			
			// Value types cannot be null, so the fallback applies only to reference results.
			if (expression.Type == expectedType)
			{
				if (!expression.Type.IsValueType)
				{
					return Expression.Coalesce(expression, emptyConstant);
				} else
					return expression;
			} else if (expectedType == typeof(object))
			{
				// only value types support boxing, else just pass the result across.
				if (expression.Type.IsValueType)
					return Expression.Convert(expression, expectedType);
				else
					return Expression.Coalesce(expression, emptyConstant);
			} else if (expectedType.IsAssignableFrom(expression.Type))
			{
				// C# cast, only valid with reference types
				return Expression.Coalesce(Expression.Convert(expression, expectedType), emptyConstant);
			} else if (expectedType == typeof(string))
			{
				// every object should implement the ToString() method, it is defined on System.Object.
				// ToString() will return null for myObj == null, so we don't need to take into account the coalesce on empty constant.
				return Expression.Coalesce(expression.InvokeMethod("ToString"), emptyConstant);
			} else
			{
				// Any other pairing, such as an int member read as long, produces only the
				// fallback constant.
				return emptyConstant;
			}
		}

		/// <summary>
		/// Stops before the first syntax character without consuming it, and returns all input when
		/// there is none.
		/// </summary>
		private static string ReadUntil(this IEnumerable<char> data, params char[] syntaxChars)
		{
			var str = new StringBuilder();

			foreach (char c in data)
			{
				if (syntaxChars.Contains(c))
				{
					return str.ToString();
				}
				else
					str.Append(c);
			}

			return str.ToString();
		}

		private static Expression ParseExpression(Expression input, IEnumerable<char> expression)
		{
			// Materialized once so the Count and Skip calls below do not re-enumerate the source.
			expression = expression.ToArray();

			// finally done
			if (expression.Count() == 0)
				return input;

			// Example: "Items[2].Name" reads "Items" with followup "[2].Name". After the indexer,
			// ".Name" gives an empty name, the dot is skipped, and "Name" ends the path.
			var name = expression.ReadUntil('[', '(', '.');
			var followup = new string(expression.Skip(name.Length).ToArray());

			// finished with only a property name/field, can return an unwrapped output!
			if (!followup.Any())
				return GetPropertyOrField(input, name);

			switch (followup[0])
			{
				case '(':
					if (string.IsNullOrWhiteSpace(name))
						throw new InvalidExpressionException("Found method call without methodname");

					// Only an immediate "()" is accepted, so a call with arguments such as
					// "Foo(1)" is rejected.
					if (followup.Length >= 2 && followup[1] == ')')
					{
						return ParseExpression(InvokeMethod(input, name), followup.Skip(2));
					}

					throw new InvalidExpressionException("Found start of method call but no end, only parameterless methods are supported");
				case '.':
					return ParseExpression(string.IsNullOrWhiteSpace(name) ? input : GetPropertyOrField(input, name), followup.Skip(1));
				case '[':
					// a '[' in the beginning will onlt be possible on arrays, or variables that allow indexing in the C# style
					// name can be null or empty if that's the case.
					if (!string.IsNullOrWhiteSpace(name))
						input = GetPropertyOrField(input, name);


					// there can only be a single argument inside the brackets atm,
					// allowing today to convert it to the right primitive if it can be understood as a number.
					// meaning this is the only indexing variant that will work:
					// i = 0; listOfThings[i].pricePerThing;
					name = followup.Skip(1).ReadUntil('[',']');
					// Drops the '[' and the index text, leaving followup at the expected ']'. A
					// nested '[' fails the check below.
					followup = followup.Substring(name.Length + 1);

					if (followup.Length < 1 || followup[0] != ']')
					{
						throw new InvalidExpressionException("Indexer operator syntax error: " + followup);
					}

					return ParseExpression(InvokeIndexer(input, name), followup.Skip(1));
				default:
					throw new InvalidExpressionException("Found invalid syntax starting at: " + followup);
			}
		}

		public static LambdaExpression MakeGetMember(this object source, string memberPath, Type resultType = null, object fallbackValue=null)
		{
			// Uses the runtime type of source, so members declared on derived types are found.
			return MakeGetMember(memberPath, source.GetType(), resultType, fallbackValue);
		}

		public static LambdaExpression MakeGetMember(string memberPath, Type sourceType=null, Type resultType = null, object fallbackValue=null)
		{
			// With the default object source type, only members of object itself can be found.
			sourceType ??= typeof(object);
			resultType ??= typeof(object);

			var input = Expression.Parameter(sourceType, "source");
			var result = ParseExpression(input, memberPath);

			// Conversion and fallback apply once, at the end of the path. Nulls partway along
			// already yield defaults.
			return Expression.Lambda(result.ValueOrDefault(resultType, fallbackValue), input);
		}
	}
}
