using System.Collections.Generic;

namespace MiroNor.Common.Scripting.Expressions
{
    /// <summary>
    /// Collects all declared parameter instances. 
    /// </summary>
    public sealed class CollectParametersVisitor : ExpressionVisitor
    {
        private readonly List<ParameterExpression> _parameters = new List<ParameterExpression>();
        private readonly Dictionary<string, ParameterExpression> _parameterMappings = new Dictionary<string, ParameterExpression>();

        /// <summary>
        /// All visited parameters. 
        /// May contain duplicates. 
        /// </summary>
        public IEnumerable<ParameterExpression> Parameters => _parameters;

        /// <summary>
        /// Names of all referenced parameters. 
        /// </summary>
        public IEnumerable<string> ParameterNames => _parameterMappings.Keys;

        /// <summary>
        /// Flag indicating that visitor should fail if there are multiple instances of a parameter with the same name. 
        /// </summary>
        public bool ThrowOnDuplicates { get; set; } = true;

        /// <summary>
        /// Only ParameterExpression nodes are recorded. Seeing the same instance again is ignored.
        /// A different instance with an already recorded name either throws, or, with
        /// ThrowOnDuplicates false, is added to the list and replaces the mapping entry.
        /// </summary>
        protected override void VisitDefault(IExpression expression)
        {
            if (expression is ParameterExpression ppe)
            {
                if (_parameterMappings.TryGetValue(ppe.ParameterName, out var existing))
                {
                    // Identity, not name, decides this, so one parameter object shared by several
                    // branches counts once.
                    if (ReferenceEquals(existing, ppe))
                        return;
                    if (ThrowOnDuplicates)
                        throw new System.InvalidOperationException("Expression contains multiple parameters with the name '" + ppe.ParameterName + "'");
                }
                // This is only reached with a new name, or with a duplicate name while throwing is
                // off. That is the only way Parameters can hold repeated names.
                _parameters.Add(ppe);
                _parameterMappings[ppe.ParameterName] = ppe;
            }
        }
    }
}
