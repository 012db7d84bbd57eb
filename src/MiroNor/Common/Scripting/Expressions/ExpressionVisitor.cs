namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Base-class for implementing expression visitors.
    /// </summary>
    public class ExpressionVisitor
    {
        /// <summary>
        /// Visits the given expression, dispatching the call to specific methods if more information about the type is available. 
        /// </summary>
        public void Visit(Expression expression)
        {
            // The order of the cases matters. A node implementing both interfaces is treated as
            // unary, and ConditionalExpression only reaches its case if it implements neither
            // interface.
            switch (expression)
            {
                case IUnaryExpression uex:
                    VisitUnaryExpression(uex);
                    break;
                case IBinaryExpression bex:
                    VisitBinaryExpression(bex);
                    break;
                case ConditionalExpression cex:
                    VisitConditionalExpression(cex);
                    break;
                default:
                    // Leaves, including parameters, arrive here.
                    VisitExpression(expression);
                    break;
            }
        }

        /// <summary>
        /// Called whenever <paramref name="expression"/> is visited and doesn't match a more specific method. 
        /// </summary>
        protected virtual void VisitDefault(IExpression expression) { }

        /// <summary>
        /// Called whenever <paramref name="expression"/> is visited and doesn't match a more specific method. 
        /// </summary>
        protected virtual void VisitExpression(IExpression expression)
        {
            // The walk is pre-order: VisitDefault sees a node before any of its children.
            VisitDefault(expression);
            if (expression is IParameterizedExpression pe)
                VisitParameters(pe);
        }

        /// <summary>
        /// Called whenever <paramref name="expression"/> is visited and doesn't match a more specific method. 
        /// </summary>
		protected virtual void VisitUnaryExpression(IUnaryExpression expression)
        {
            VisitDefault(expression);
            // The source is walked before extra parameters, so visitors that record in order see
            // the source first.
            Visit(expression.Source);
            if (expression is IParameterizedExpression pe)
                VisitParameters(pe);
        }

        /// <summary>
        /// Called whenever <paramref name="expression"/> is visited and doesn't match a more specific method. 
        /// </summary>
        protected virtual void VisitBinaryExpression(IBinaryExpression expression)
		{
            VisitDefault(expression);
            // For binary nodes, extra parameters are visited between Left and Right. This order
            // shows up in CollectParametersVisitor.Parameters.
            Visit(expression.Left);
            if (expression is IParameterizedExpression pe)
                VisitParameters(pe);
            Visit(expression.Right);
        }

        /// <summary>
        /// Called whenever <paramref name="expression"/> is visited and doesn't match a more specific method. 
        /// </summary>
        protected virtual void VisitConditionalExpression(ConditionalExpression expression)
        {
            // Children are visited in the order condition, then true branch, then false branch.
            VisitDefault(expression);
            Visit(expression.Condition);
            Visit(expression.WhenTrue);
            Visit(expression.WhenFalse);
        }

        private void VisitParameters(IParameterizedExpression expression)
        {
            // Each parameter goes through Visit, so parameters that are themselves composite are
            // walked fully.
            foreach (var e in expression.Parameters)
                Visit(e);
        }
	}
}
