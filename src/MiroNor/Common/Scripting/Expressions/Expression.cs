using System.Linq.Expressions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Parameters;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Base-class of all expression types. 
    /// </summary>
    public abstract class Expression : IExpression
    {
        /// <summary>
        /// The type of the result. 
        /// <see cref="Value"/> will always return an instance compatible with this type. 
        /// </summary>
        public abstract ValueTypes ValueType { get; }

        /// <summary>
        /// The computation result. May be <c>null</c>. 
        /// </summary>
        [CanBeNull]
        public abstract object Value { get; }

        /// <summary>
        /// Operation Type of the instance. 
        /// </summary>
        public abstract ExpressionType ExpressionType { get; }

        /// <summary>
        /// Triggers when <see cref="Value"/> has changed. 
        /// </summary>
        public event System.Action<Expression> ValueChanged;

        /// <summary>
        /// Helper to raise <see cref="ValueChanged"/>. 
        /// </summary>
        protected void RaiseValueChanged()
        {
            // Does nothing when there are no subscribers. Handlers always receive this instance,
            // never the child that started the change.
            ValueChanged?.Invoke(this);
        }

        /// <summary>
        /// Helper to raise <see cref="ValueChanged"/>. 
        /// </summary>
        protected void RaiseValueChanged(Expression source)
        {
            // This overload matches Action<Expression>, so it can be attached directly to a
            // child's ValueChanged and re-raises the event with this instance as sender.
            RaiseValueChanged();
        }
    }
}
