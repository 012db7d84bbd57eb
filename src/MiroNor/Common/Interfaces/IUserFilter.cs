using System.Collections.Generic;
using MiroNor.Common.Scripting.Expressions;

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// Selects users by predicates on their names, parameters (keyed by parameter name) and addresses
    /// (keyed by address type, optionally followed by "[feature,...]"). A missing predicate accepts every user.
    /// </summary>
    public interface IUserFilter
    {
        /// <summary>
        /// Each predicate tests one name field; null leaves that field unfiltered.
        /// </summary>
        FunctionExpression<string, bool> FirstNameFilter { get; }

        FunctionExpression<string, bool> MiddleNameFilter { get; }

        FunctionExpression<string, bool> LastNameFilter { get; }

        FunctionExpression<string, bool> UserNameFilter { get; }

        /// <summary>
        /// Values arrive as object because parameters may hold any value type.
        /// </summary>
        IReadOnlyDictionary<string, FunctionExpression<object, bool>> ParameterFilters { get; }

        /// <summary>
        /// Keys look like "email" or "email[a,b]".
        /// </summary>
        IReadOnlyDictionary<string, FunctionExpression<string, bool>> AddressFilters { get; }
    }
}
