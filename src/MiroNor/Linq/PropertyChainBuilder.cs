using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace MiroNor.Linq
{
	/// <summary>
	///     Parses a member chain expression once and creates a <see cref="PropertyChain{T}" /> for each root object.
	/// </summary>
	/// <typeparam name="T">The type of the value at the end of the chain.</typeparam>
	public sealed class PropertyChainBuilder<T>
	{
		private MemberInfo[] _members;
		private bool _rootIsParameter;
		private object _root;

		/// <summary>
		///     Reads the member chain from <paramref name="chainExpression" />: members read from its parameter
		///     (e.g. <c>x => x.A.B</c>), from a constant or captured variable (e.g. <c>() => this.A.B</c>) or from a static member.
		/// </summary>
		/// <returns>This builder.</returns>
		/// <exception cref="ArgumentNullException">chainExpressionIsNull.</exception>
		/// <exception cref="ArgumentException">The expression is not a chain of member reads.</exception>
		public PropertyChainBuilder<T> Parse(LambdaExpression chainExpression)
		{
			if (chainExpression == null)
			{
				throw new ArgumentNullException(nameof(chainExpression));
			}

			var members = new List<MemberInfo>();
			// Casts are removed so that, for example, () => (object)a.B is read as the chain a.B.
			var expression = StripConvert(chainExpression.Body);
			MemberExpression memberExpression;
			while ((memberExpression = expression as MemberExpression) != null)
			{
				// The loop walks from the leaf back to the root, so inserting at 0 keeps the order
				// root to leaf: x => x.A.B gives [A, B].
				members.Insert(0, memberExpression.Member);
				expression = StripConvert(memberExpression.Expression);
			}

			// After the loop, null means the first member is static, so the root stays null.
			if (expression is ParameterExpression)
			{
				_rootIsParameter = true;
			}
			else if (expression is ConstantExpression)
			{
				_root = ((ConstantExpression)expression).Value;
			}
			else if (expression != null)
			{
				// Method calls, indexers and other nodes are rejected.
				throw new ArgumentException("The expression should only read a chain of members.", nameof(chainExpression));
			}

			_members = members.ToArray();
			return this;
		}

		/// <summary>
		///     Creates a chain that starts at <paramref name="item" /> (or at the parsed constant when the expression has no parameter).
		/// </summary>
		/// <exception cref="InvalidOperationException">No expression was parsed.</exception>
		public PropertyChain<T> Create(object item)
		{
			if (_members == null)
			{
				throw new InvalidOperationException("Parse an expression first.");
			}

			// For a constant root, item is ignored and every chain starts at the same object.
			return new PropertyChain<T>(_rootIsParameter ? item : _root, _members);
		}

		private static Expression StripConvert(Expression expression)
		{
			while (expression != null && (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked))
			{
				expression = ((UnaryExpression)expression).Operand;
			}
			return expression;
		}
	}
}
