/*
 * Builds an immutable description of which users to select: one predicate per name field, plus
 * predicates for parameters and addresses keyed by name. Building starts from the shared empty All
 * instance. Each Where method compiles its lambda, wraps it as a FunctionExpression with a Boolean
 * result, and returns a new instance that copies the current filters and adds the new one. Setting
 * the same field or key twice throws InvalidOperationException, so each field and key holds at
 * most one predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Parameters;
using MiroNor.Common.Primitives;
using MiroNor.Common.Scripting.Expressions;

namespace MiroNor.Common.Interfaces
{
    public sealed class SimpleUserFilter : IUserFilter
    {
        /// <summary>
        /// Private, so instances come only from All and the Where methods.
        /// </summary>
        SimpleUserFilter()
        {
        }

        /// <summary>
        /// Copies references only; the dictionaries stay shared with the source until a Where
        /// method replaces one with its own copy.
        /// </summary>
        SimpleUserFilter(SimpleUserFilter toCopy)
        {
            FirstNameFilter = toCopy.FirstNameFilter;
            MiddleNameFilter = toCopy.MiddleNameFilter;
            LastNameFilter = toCopy.LastNameFilter;
            UserNameFilter = toCopy.UserNameFilter;
            ParameterFilters = toCopy.ParameterFilters;
            AddressFilters = toCopy.AddressFilters;
        }

        /// <summary>
        /// Has no filters set, and no method alters the instance it is called on, so it stays empty
        /// however often it is used as a starting point.
        /// </summary>
        public static SimpleUserFilter All { get; } = new SimpleUserFilter();

        public SimpleUserFilter WhereFirstName(Expression<Func<string, bool>> predicate)
        {
            if (FirstNameFilter != null)
                throw new InvalidOperationException("Filter on this field was already set!"); 
            return new SimpleUserFilter(this) { FirstNameFilter = BuildLambda(predicate) };
        }

        public SimpleUserFilter WhereMiddleName(Expression<Func<string, bool>> predicate)
        {
            if (MiddleNameFilter != null)
                throw new InvalidOperationException("Filter on this field was already set!");
            return new SimpleUserFilter(this) { MiddleNameFilter = BuildLambda(predicate) };
        }

        public SimpleUserFilter WhereLastName(Expression<Func<string, bool>> predicate)
        {
            if (LastNameFilter != null)
                throw new InvalidOperationException("Filter on this field was already set!");
            return new SimpleUserFilter(this) { LastNameFilter = BuildLambda(predicate) };
        }

        public SimpleUserFilter WhereUserName(Expression<Func<string, bool>> predicate)
        {
            if (UserNameFilter != null)
                throw new InvalidOperationException("Filter on this field was already set!");
            return new SimpleUserFilter(this) { UserNameFilter = BuildLambda(predicate) };
        }

        public SimpleUserFilter WhereParameter<T>(Expression<Func<T, bool>> predicate)
        {
            // The lambda's parameter name becomes the key, so WhereParameter<int>(age => age > 18)
            // filters the parameter "age".
            var key = predicate.Parameters.First().Name;
            // The existing dictionary is case-insensitive, so "Age" and "age" count as the same
            // key. This check reports the duplicate as InvalidOperationException before Add is
            // reached.
            if (ParameterFilters?.ContainsKey(key) == true)
                throw new InvalidOperationException("Filter on this parameter was already set!");

            var valueType = ValueTypeInfo.TypeFor(typeof(T));

            // Copying the entries into a new case-insensitive dictionary leaves this instance's
            // filters unchanged while the returned instance gets the extra entry.
            var newDict = ParameterFilters?.ToDictionary(StringComparer.InvariantCultureIgnoreCase) ?? new Dictionary<string, FunctionExpression<object, bool>>(StringComparer.InvariantCultureIgnoreCase);

            newDict.Add(key, BuildLambda(predicate, valueType));

            return new SimpleUserFilter(this)
            {
                ParameterFilters = newDict
            };
        }

        public SimpleUserFilter WhereAddress(Expression<Func<string, bool>> predicate)
        {
            var key = predicate.Parameters.First().Name;
            if (AddressFilters?.ContainsKey(key) == true)
                throw new InvalidOperationException("Filter on this addresstype was already set!");

            var newDict = AddressFilters?.ToDictionary(StringComparer.InvariantCultureIgnoreCase) ?? new Dictionary<string, FunctionExpression<string, bool>>(StringComparer.InvariantCultureIgnoreCase);

            newDict.Add(key, BuildLambda(predicate));

            return new SimpleUserFilter(this)
            {
                AddressFilters = newDict
            };
        }

        public SimpleUserFilter WhereAddress(IEnumerable<string> features, Expression<Func<string, bool>> predicate)
        {
            var key = predicate.Parameters.First().Name;
            // A discard parameter gives no prefix. With features x and y, (_ => ...) yields the
            // key "[x,y]" and (email => ...) yields "email[x,y]"; the feature order is part of the
            // key.
            key = (key == "_" ? "" : key) + "[" + string.Join(",", features) + "]";

            if (AddressFilters?.ContainsKey(key) == true)
                throw new InvalidOperationException("Filter on this addresstype and features was already set!");

            var newDict = AddressFilters?.ToDictionary(StringComparer.InvariantCultureIgnoreCase) ?? new Dictionary<string, FunctionExpression<string, bool>>(StringComparer.InvariantCultureIgnoreCase);

            newDict.Add(key, BuildLambda(predicate));

            return new SimpleUserFilter(this)
            {
                AddressFilters = newDict
            };
        }

        /// <summary>
        /// Compiles the tree once, and the resulting delegate serves every evaluation.
        /// </summary>
        FunctionExpression<string, bool> BuildLambda(Expression<Func<string, bool>> predicate)
        {
            // Invoke: a compiled lambda's own method has an unnamed Closure parameter first, which FunctionExpression cannot bind
            return new FunctionExpression<string, bool>(predicate.Compile().Invoke, ValueTypes.Boolean, "");
        }

        /// <summary>
        /// Adapts the typed predicate to object input by casting, so a value that is not a T makes
        /// the cast throw when the filter runs.
        /// </summary>
        FunctionExpression<object, bool> BuildLambda<T>(Expression<Func<T, bool>> predicate, ValueTypes valueType)
        {
            var func = predicate.Compile();

            bool Pred(object o)
            {
                return func.Invoke((T)o);
            }
            return new FunctionExpression<object, bool>(Pred, ValueTypes.Boolean, "");
        }

        /// <summary>
        /// Null means the field is not filtered; the Where methods rely on this to detect a second
        /// filter for the same field.
        /// </summary>
        public FunctionExpression<string, bool> FirstNameFilter { get; private set; }
        public FunctionExpression<string, bool> MiddleNameFilter { get; private set; }
        public FunctionExpression<string, bool> LastNameFilter { get; private set; }
        public FunctionExpression<string, bool> UserNameFilter { get; private set; }
        public IReadOnlyDictionary<string, FunctionExpression<object, bool>> ParameterFilters { get; private set; }
        public IReadOnlyDictionary<string, FunctionExpression<string, bool>> AddressFilters { get; private set; }
    }
}
