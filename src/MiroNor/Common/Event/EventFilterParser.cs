/*
 * Turns a C# lambda predicate over an event type into a tree of EventFilter objects by walking its
 * expression tree. Parse dispatches on the kind of node. Not becomes Negate, logical operators
 * become GroupingEventFilter, comparisons and string or sequence method calls become
 * MemberCompareEventFilter, bare boolean members are compared against true, and boolean constants
 * become ConstantEventFilter. Each side of a comparison becomes a Comparable: event properties and
 * Data lookups read from the event, and anything else is evaluated once, at parse time, into a
 * Constant. Unsupported shapes throw ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MiroNor.Common.Config;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Event
{
	public static class EventFilterParser
	{
		/// <summary>
		/// Cached indexer getter, compared by identity in TryParseDataAccess to recognise
		/// Data["key"] reads.
		/// </summary>
		private static readonly MethodInfo IDictionary_getItem_MethodInfo = typeof(IDictionary<string, object>).GetMethod("get_Item");

		/// <summary>
		/// Only the body is parsed, and the lambda parameter is never inspected; event members are
		/// recognised by their declaring type instead.
		/// </summary>
		public static EventFilter<TEvent> Parse<TEvent>(this Expression<Func<TEvent, bool>> predicate)
			where TEvent : EventPrototype, new()
		{
			return (EventFilter<TEvent>)Parse<TEvent>(predicate.Body);
		}

		/// <summary>
		/// Casts are peeled first, so a boxed `(object)e.Flag` still reaches the member branch. Any
		/// node kind not tested below, such as a conditional, throws.
		/// </summary>
		private static EventFilter Parse<TEvent>(Expression predicate)
			where TEvent : EventPrototype, new()
		{
			predicate = StripConvert(predicate);

			var asUnary = predicate as UnaryExpression;
			if (asUnary != null)
			{
				return ParseUnary<TEvent>(asUnary);
			}

			var asBinary = predicate as BinaryExpression;
			if (asBinary != null)
			{
				return ParseBinary<TEvent>(asBinary);
			}

			var asProperty = predicate as MemberExpression;
			if (asProperty != null)
			{
				return ParseMember(asProperty);
			}

			var asMethod = predicate as MethodCallExpression;
			if (asMethod != null)
			{
				return ParseMethodCall<TEvent>(asMethod);
			}

			var asPrimitive = predicate as ConstantExpression;
			if (asPrimitive != null)
			{
				return ParseConstant(asPrimitive);
			}

			throw new ArgumentException("unsupported expression type: " + predicate.NodeType, "predicate");
		}

		private static EventFilter ParseUnary<TEvent>(UnaryExpression predicate)
			where TEvent : EventPrototype, new()
		{
			if (predicate.NodeType == ExpressionType.Not)
			{
				// `!(a && b)` becomes the Or of the negated parts through
				// GroupingEventFilter.Negate.
				return Parse<TEvent>(predicate.Operand).Negate();
			}

			throw new ArgumentException("unsupported expression type: " + predicate.NodeType, "predicate");
		}

		private static EventFilter ParseBinary<TEvent>(BinaryExpression predicate)
			where TEvent : EventPrototype, new()
		{
			switch (predicate.NodeType)
			{
				// Non-short-circuit And, Or and Xor on bools are grouped the same way as their
				// short-circuit forms.
				case ExpressionType.And:
				case ExpressionType.AndAlso:
					return ParseGrouping<TEvent>(predicate, Grouping.And);
				case ExpressionType.Or:
				case ExpressionType.OrElse:
					return ParseGrouping<TEvent>(predicate, Grouping.Or);
				case ExpressionType.ExclusiveOr:
					return ParseGrouping<TEvent>(predicate, Grouping.Xor);

				case ExpressionType.Equal:
					return ParseMemberCompare(predicate, Compare.Equal);
				case ExpressionType.NotEqual:
					return ParseMemberCompare(predicate, Compare.NotEqual);
				case ExpressionType.LessThan:
					return ParseMemberCompare(predicate, Compare.LessThan);
				case ExpressionType.LessThanOrEqual:
					return ParseMemberCompare(predicate, Compare.LessThanOrEqual);
				case ExpressionType.GreaterThan:
					return ParseMemberCompare(predicate, Compare.GreaterThan);
				case ExpressionType.GreaterThanOrEqual:
					return ParseMemberCompare(predicate, Compare.GreaterThanOrEqual);

				default:
					throw new ArgumentException("unsupported expression type: " + predicate.NodeType, "predicate");
			}
		}

		/// <summary>
		/// Both sides are parsed recursively and passed to New, which flattens children of the same
		/// kind. `a &amp;&amp; b &amp;&amp; c`, parsed as (a &amp;&amp; b) &amp;&amp; c, therefore
		/// yields one And group of three.
		/// </summary>
		private static GroupingEventFilter ParseGrouping<TEvent>(BinaryExpression predicate, Grouping grouping)
			where TEvent : EventPrototype, new()
		{
			return GroupingEventFilter.New(
				grouping,
				Parse<TEvent>(predicate.Left),
				Parse<TEvent>(predicate.Right)
			);
		}

		/// <summary>
		/// Only the left side is checked for First or Last, so `e.Items.First() == x` is rewritten
		/// but `x == e.Items.First()` is not. An enum-typed side turns a constant on the other side
		/// into a member name. For example, `e.Color == Color.Red` stores the constant "Red".
		/// </summary>
		private static MemberCompareEventFilter ParseMemberCompare(BinaryExpression predicate, Compare compare)
		{
			Type leftType, rightType;

			Expression leftExpression = predicate.Left;
			TryParseEnumerableExpression(ref leftExpression, ref compare);

			Comparable left = ParseToComparable(leftExpression, out leftType);
			Comparable right = ParseToComparable(predicate.Right, out rightType);
			TryConvertEnumConstant(leftType, ref right);
			TryConvertEnumConstant(rightType, ref left);

			return new MemberCompareEventFilter(left, compare, right);
		}

		private static EventFilter ParseMember(MemberExpression predicate)
		{
			Type type;
			// A bare boolean member such as `e.Flag` means "equals true".
			return new MemberCompareEventFilter(ParseToComparable(predicate, out type), Compare.Equal, new Constant(true));
		}

		private static EventFilter ParseConstant(ConstantExpression predicate)
		{
			if (predicate.Type == typeof(bool))
			{
				return new ConstantEventFilter((bool)predicate.Value);
			}

			// Only a literal true or false is accepted directly.
			throw new ArgumentException("Constant `" + predicate.Value + "` can only be used directly if it is a boolean.", "predicate");
		}

		/// <summary>
		/// Methods are recognised by name alone, whatever type declares them. A call to Matches on
		/// an existing filter embeds that filter object, evaluated now, instead of parsing further.
		/// A bare data read is treated as a boolean that must equal true.
		/// </summary>
		private static EventFilter ParseMethodCall<TEvent>(MethodCallExpression predicate)
			where TEvent : EventPrototype, new()
		{
			switch (predicate.Method.Name)
			{
				case "Equals":
				case "SequenceEqual":
					return ParseMethod(predicate, Compare.Equal);
				case "StartsWith":
					return ParseMethod(predicate, Compare.StartsWithOrEqual);
				case "EndsWith":
					return ParseMethod(predicate, Compare.EndsWithOrEqual);
				case "Contains":
					return ParseMethod(predicate, Compare.ContainsAnywhere);
				default:
					if (predicate.Method == EventFilter.Matches_MethodInfo)
						return (EventFilter)GetValue(predicate.Object);
					break;
			}
			if (predicate.Method == EventFilter<TEvent>.Matches_MethodInfo)
				return (EventFilter<TEvent>)GetValue(predicate.Object);

			Comparable dataAccessComparable = TryParseDataAccess(predicate);
			if (dataAccessComparable != null)
			{
				return new MemberCompareEventFilter(dataAccessComparable, Compare.Equal, new Constant(true));
			}

			throw new ArgumentException("Method " + predicate.Method + " is not supported.", "predicate");
		}

		private static MemberCompareEventFilter ParseMethod(MethodCallExpression predicate, Compare compare)
		{
			// The receiver counts as argument 0. So `a.Equals(b)`, `Enumerable.SequenceEqual(a,
			// b)` and `a.StartsWith(b, StringComparison.OrdinalIgnoreCase)` all fit. Argument 0 is
			// the left operand, 1 is the right, and an optional third argument adds IgnoreCase to
			// the flags.
			int argumentCount = GetArgumentCount(predicate);
			if (argumentCount != 2 && argumentCount != 3)
			{
				throw new ArgumentException("Method `" + predicate.Method + "` is not supported.", "predicate");
			}

			Expression leftExpression = GetArgument(predicate, 0);
			Expression rightExpression = GetArgument(predicate, 1);
			Compare ignoreCaseCompare = GetIgnoreCaseArgument(predicate);

			TryParseEnumerableExpression(ref leftExpression, ref compare);

			Type leftType, rightType;
			Comparable left = ParseToComparable(leftExpression, out leftType);
			Comparable right = ParseToComparable(rightExpression, out rightType);
			TryConvertEnumConstant(leftType, ref right);
			TryConvertEnumConstant(rightType, ref left);

			return new MemberCompareEventFilter(left, compare | ignoreCaseCompare, right);
		}

		/// <summary>
		/// Evaluates the third argument now. A StringComparer is probed by asking whether it treats
		/// "a" and "A" as equal, and a StringComparison is mapped by its IgnoreCase variants. Any
		/// other argument type, or an undefined StringComparison value, throws.
		/// </summary>
		private static Compare GetIgnoreCaseArgument(MethodCallExpression predicate)
		{
			if (GetArgumentCount(predicate) < 3)
				return 0;

			object value = GetValue(GetArgument(predicate, 2));
			var asComparer = value as StringComparer;
			if (asComparer != null)
			{
				return asComparer.Equals("a", "A") ? Compare.IgnoreCase : 0;
			}

			if (!(value is StringComparison))
			{
				throw new ArgumentException("Method `" + predicate.Method + "` is not supported.", "predicate");
			}

			switch ((StringComparison)value)
			{
				case StringComparison.CurrentCulture:
				case StringComparison.InvariantCulture:
				case StringComparison.Ordinal:
					return 0;

				case StringComparison.CurrentCultureIgnoreCase:
				case StringComparison.InvariantCultureIgnoreCase:
				case StringComparison.OrdinalIgnoreCase:
					return Compare.IgnoreCase;

				default:
					throw new ArgumentOutOfRangeException("predicate", "Method `" + predicate.Method + "` has an illegal StringComparison value.");
			}
		}

		/// <summary>
		/// Rewrites `seq.First() == x` into seq StartsWithOrEqual x, and `seq.Last() == x` into seq
		/// EndsWithOrEqual x, using the call's receiver as the new left side. An existing
		/// StartsWith or EndsWith comparison keeps its Compare and only loses the call. Other
		/// comparisons or methods leave both parameters untouched.
		/// </summary>
		private static void TryParseEnumerableExpression(ref Expression leftExpression, ref Compare compare)
		{
			var leftMethodCall = leftExpression as MethodCallExpression;

			if (leftMethodCall == null)
				return;

			switch (leftMethodCall.Method.Name)
			{
				case "First":
				case "FirstOrDefault":
				{
					switch (compare)
					{
						case Compare.Equal:
							leftExpression = GetArgument(leftMethodCall, 0);
							compare = Compare.StartsWithOrEqual;
							break;

						case Compare.StartsWith:
						case Compare.StartsWithOrEqual:
							leftExpression = GetArgument(leftMethodCall, 0);
							break;
					}
					break;
				}

				case "Last":
				case "LastOrDefault":
				{
					switch (compare)
					{
						case Compare.Equal:
							leftExpression = GetArgument(leftMethodCall, 0);
							compare = Compare.EndsWithOrEqual;
							break;

						case Compare.EndsWith:
						case Compare.EndsWithOrEqual:
							leftExpression = GetArgument(leftMethodCall, 0);
							break;
					}
					break;
				}
			}
		}

		private static int GetArgumentCount(MethodCallExpression method)
		{
			return (method.Object == null ? 0 : 1) + method.Arguments.Count;
		}

		/// <summary>
		/// For `s.StartsWith(t)`, index 0 yields s and index 1 yields Arguments[0], which is t. For
		/// a static call, index 1 yields Arguments[1].
		/// </summary>
		private static Expression GetArgument(MethodCallExpression method, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "index shouldn't be negative");

			if (method.Object != null)
				index--;

			if (index == -1)
				return method.Object;

			return method.Arguments[index];
		}

		/// <summary>
		/// The type is read after casts are stripped, so an enum member reports its enum type
		/// rather than an integer conversion. Properties declared on an EventPrototype type are
		/// read from the event. Everything else that is not a data access is evaluated now and
		/// frozen into a Constant.
		/// </summary>
		private static Comparable ParseToComparable(Expression expression, out Type type)
		{
			expression = StripConvert(expression);
			type = expression.Type;

			var memberExpression = expression as MemberExpression;
			if (memberExpression != null &&
				memberExpression.Member.MemberType == MemberTypes.Property &&
				memberExpression.Member.DeclaringType.IsA<EventPrototype>())
			{
				// EventName and ClientId have dedicated comparables, and the Data dictionary
				// itself cannot be compared. Any other event property is looked up in the event
				// data under the property's name.
				if (memberExpression.Member == EventPrototype.EventName_PropertyInfo)
					return new EventName();
				if (memberExpression.Member == EventPrototype.ClientId_PropertyInfo)
					return new ClientId();
				if (memberExpression.Member == EventPrototype.Data_PropertyInfo)
					throw new ArgumentException("Can't create filter that compares against EventPrototype.Data. Can create one that compares aginst EventPrototype.Data[\"PropertyName\"]", "predicate");
				return new EventData(memberExpression.Member.Name);
			}
			return TryParseDataAccess(expression) ?? new Constant(GetValue(expression));
		}

		/// <summary>
		/// Applies only when the other side is enum-typed and this side is a constant. Enum.GetName
		/// gives null for a value that matches no member.
		/// </summary>
		private static void TryConvertEnumConstant(Type type, ref Comparable comparable)
		{
			if (!type.IsEnum)
				return;

			var constant = comparable as Constant;
			if (constant == null)
				return;

			string name = Enum.GetName(type, constant._value);
			comparable = new Constant(name);
		}

		/// <summary>
		/// Recognises two shapes: the Data property's indexer, with its key evaluated now, and a
		/// generic call matching ParameterDefinition.Get_MethodInfo, named by its second argument.
		/// Any other shape, including an indexer on any other dictionary, returns null so callers
		/// can fall back.
		/// </summary>
		private static Comparable TryParseDataAccess(Expression expression)
		{
			var methodCallExpression = expression as MethodCallExpression;
			if (methodCallExpression == null)
				return null;

			MethodInfo method = methodCallExpression.Method;
			string dataName = null;
			if (method == IDictionary_getItem_MethodInfo)
			{
				var inputDataMemberExpression = StripConvert(methodCallExpression.Object) as MemberExpression;
				if (inputDataMemberExpression == null || inputDataMemberExpression.Member != EventPrototype.Data_PropertyInfo)
					return null;
				dataName = (string)GetValue(methodCallExpression.Arguments[0]);
			}
			else if (method.IsGenericMethod && method.GetGenericMethodDefinition() == ParameterDefinition.Get_MethodInfo)
			{
				dataName = (GetValue(methodCallExpression.Arguments[1]) as IParameterDefinition)?.Name;
			}

			return dataName == null ? null : new EventData(dataName);
		}

		/// <summary>
		/// Loops so that nested casts such as `(object)(int)e.Color` are all removed.
		/// </summary>
		private static Expression StripConvert(Expression expression)
		{
			while (true)
			{
				switch (expression.NodeType)
				{
					case ExpressionType.Convert:
					case ExpressionType.ConvertChecked:
					case ExpressionType.TypeAs:
						expression = ((UnaryExpression)expression).Operand;
						continue;
				}

				break;
			}

			return expression;
		}

		/// <summary>
		/// Evaluates a closed expression. Fields, properties and method calls are resolved by
		/// reflection on recursively evaluated owners and arguments, and a null owner is used for
		/// static members.
		/// </summary>
		private static object GetValue(Expression expression)
		{
			if (expression == null)
			{
				return null;
			}
			{
				var asConstantExpression = expression as ConstantExpression;
				if (asConstantExpression != null)
				{
					return asConstantExpression.Value;
				}
			}
			{
				var asMemberExpression = expression as MemberExpression;
				if (asMemberExpression != null)
				{
					var asFieldInfo = asMemberExpression.Member as FieldInfo;
					if (asFieldInfo != null)
					{
						return asFieldInfo.GetValue(GetValue(asMemberExpression.Expression));
					}
					var asPropertyInfo = asMemberExpression.Member as PropertyInfo;
					if (asPropertyInfo != null)
					{
						return asPropertyInfo.GetValue(GetValue(asMemberExpression.Expression), new object[0]);
					}
				}
			}
			{
				var asMethodCallExpression = expression as MethodCallExpression;
				if (asMethodCallExpression != null)
				{
					var obj = GetValue(asMethodCallExpression.Object);
					var args = asMethodCallExpression.Arguments.Select(GetValue).ToArray();
					return asMethodCallExpression.Method.Invoke(obj, args);
				}
			}
			// Any other node is boxed to object and compiled into a delegate that is invoked once.
			var boxingExpression = Expression.Convert(expression, typeof(object));
			return Expression.Lambda<Func<object>>(boxingExpression).Compile()();
		}
	}
}
