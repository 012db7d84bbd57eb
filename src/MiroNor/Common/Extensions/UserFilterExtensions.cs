/*
 * Turns an IUserFilter into XML and back, and uses it to decide which users pass. GetFilteredUsers
 * checks IsNullOrEmpty, then runs each user through AppliesToFilter. AppliesToFilter tests the
 * four name filters through IsMatch, then the address filters, then the parameter filters, and
 * stops at the first failure. Address filter keys hold an address type, optionally followed by a
 * bracketed, comma-separated feature list, and the key helpers at the end split the two apart.
 * Deserialize rebuilds an InternalUserFilter, whose add methods accept only Boolean expressions.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Parameters;
using MiroNor.Common.Scripting.Expressions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MiroNor.Common.Extensions
{
    public static class UserFilterExtensions
    {
        /// <summary>
        /// Element and attribute names used by both Serialize and Deserialize, so renaming one
        /// changes the stored format and stops existing XML from being read back.
        /// </summary>
        private const string XElementUserFilter = "userFilter";
        private const string XElementUserFirstNameFilter = "firstName";
        private const string XElementUserLastNameFilter = "lastName";
        private const string XElementUserMiddleNameFilter = "middleName";
        private const string XElementUserUserNameFilter = "userName";
        private const string XElementUserParameters = "parameters";
        private const string XElementUserParameter = "parameter";
        private const string XElementUserAddresses = "addresses";
        private const string XElementUserAddress = "address";
        private const string XAttributeKey = "key";

        /// <summary>
        /// Concrete filter that Deserialize fills. Both dictionaries compare keys
        /// case-insensitively under the invariant culture, so "Email" and "email" name the same
        /// entry.
        /// </summary>
        internal class InternalUserFilter : IUserFilter
        {
            private readonly Dictionary<string, FunctionExpression<string, bool>> _addressFilters = new(StringComparer.InvariantCultureIgnoreCase);

            private readonly Dictionary<string, FunctionExpression<object, bool>> _parameterFilters = new(StringComparer.InvariantCultureIgnoreCase);

            public FunctionExpression<string, bool> FirstNameFilter { get; set; }

            public FunctionExpression<string, bool> MiddleNameFilter { get; set; }

            public FunctionExpression<string, bool> LastNameFilter { get; set; }

            public FunctionExpression<string, bool> UserNameFilter { get; set; }

            /// <summary>
            /// Replaces any filter already stored under the same key and returns the expression it
            /// was given.
            /// </summary>
            public FunctionExpression<object, bool> AddOrSetParameterFilter(string key, FunctionExpression<object, bool> expression)
            {
                // Only expressions whose ValueType is Boolean are accepted; any other type throws
                // ArgumentException, and no entry is stored.
                if (expression.ValueType != ValueTypes.Boolean)
                    throw new ArgumentException($"Expression must be of type {ValueTypes.Boolean}", nameof(ParameterFilters));
                _parameterFilters[key] = expression;
                return expression;
            }

            /// <summary>
            /// Same contract as AddOrSetParameterFilter, but for address filters keyed by address
            /// type and features.
            /// </summary>
            public FunctionExpression<string, bool> AddOrSetAddressFilter(string key, FunctionExpression<string, bool> expression)
            {
                if (expression.ValueType != ValueTypes.Boolean)
                    throw new ArgumentException($"Expression must be of type {ValueTypes.Boolean}", nameof(AddressFilters));
                _addressFilters[key] = expression;
                return expression;
            }

            public IReadOnlyDictionary<string, FunctionExpression<object, bool>> ParameterFilters => _parameterFilters;

            public IReadOnlyDictionary<string, FunctionExpression<string, bool>> AddressFilters => _addressFilters;
        }

        /// <summary>
        /// Writes each name filter only when it is set, wrapping the serializer's output in the
        /// matching named element.
        /// </summary>
        public static XElement Serialize(
            [NotNull]
            this IUserFilter userFilter,
            [NotNull]
            Func<Expression, XElement> expressionSerializer
        )
        {
            var userFilterElement = new XElement(XElementUserFilter);

            if (userFilter.FirstNameFilter != null)
                userFilterElement.Add(new XElement(XElementUserFirstNameFilter, expressionSerializer(userFilter.FirstNameFilter)));
            if (userFilter.LastNameFilter != null)
                userFilterElement.Add(new XElement(XElementUserLastNameFilter, expressionSerializer(userFilter.LastNameFilter)));
            if (userFilter.MiddleNameFilter != null)
                userFilterElement.Add(new XElement(XElementUserMiddleNameFilter, expressionSerializer(userFilter.MiddleNameFilter)));
            if (userFilter.UserNameFilter != null)
                userFilterElement.Add(new XElement(XElementUserUserNameFilter, expressionSerializer(userFilter.UserNameFilter)));

            // Each entry becomes a parameter element whose key attribute holds the dictionary key,
            // for example a key "dept" yields a parameter element with key="dept" around the
            // serialized expression. When the dictionary is null or empty, the wrapper element is
            // still written, just without children.
            userFilterElement.Add(new XElement(XElementUserParameters, userFilter.ParameterFilters?.Select(x =>
                    new XElement(XElementUserParameter, new XAttribute(XAttributeKey, x.Key), expressionSerializer(x.Value)))));

            userFilterElement.Add(new XElement(XElementUserAddresses, userFilter.AddressFilters?.Select(x =>
                    new XElement(XElementUserAddress, new XAttribute(XAttributeKey, x.Key), expressionSerializer(x.Value)))));

            return userFilterElement;
        }

        /// <summary>
        /// Returns null when the root is not a userFilter element, so callers can tell that the
        /// element is not a filter.
        /// </summary>
        public static IUserFilter Deserialize(
            [NotNull]
            this XElement xml,
            [NotNull]
            Func<XElement, Expression> expressionDeserializer
        )
        {
            if (xml.Name != XElementUserFilter)
                return null;

            var filter = new InternalUserFilter();

            // Only the first child of each name element is handed to the deserializer. A result
            // that is not a string-to-bool function expression leaves the property null, which
            // means that name is not filtered.
            filter.FirstNameFilter = expressionDeserializer(xml.Element(XElementUserFirstNameFilter)?.Elements()?.FirstOrDefault()) as FunctionExpression<string, bool>;
            filter.LastNameFilter = expressionDeserializer(xml.Element(XElementUserLastNameFilter)?.Elements()?.FirstOrDefault()) as FunctionExpression<string, bool>;
            filter.MiddleNameFilter = expressionDeserializer(xml.Element(XElementUserMiddleNameFilter)?.Elements()?.FirstOrDefault()) as FunctionExpression<string, bool>;
            filter.UserNameFilter = expressionDeserializer(xml.Element(XElementUserUserNameFilter)?.Elements()?.FirstOrDefault()) as FunctionExpression<string, bool>;

            // Takes every child of every parameters element, whatever its name. Entries whose
            // expression has the wrong type are skipped, and a repeated key overwrites the earlier
            // entry.
            foreach (var paramElement in xml.Elements(XElementUserParameters).Elements())
            {
                var key = paramElement.GetStringAttribute(XAttributeKey);
                if (expressionDeserializer(paramElement.Elements().FirstOrDefault()) is not FunctionExpression<object, bool> expression)
                    continue;
                filter.AddOrSetParameterFilter(key, expression);
            }

            foreach (var addressElement in xml.Elements(XElementUserAddresses).Elements())
            {
                var key = addressElement.GetStringAttribute(XAttributeKey);
                if (expressionDeserializer(addressElement.Elements().FirstOrDefault()) is not FunctionExpression<string, bool> expression)
                    continue;
                filter.AddOrSetAddressFilter(key, expression);
            }

            return filter;
        }

        /// <summary>
        /// True for a null filter, or for one with no name filter and with parameter and address
        /// dictionaries that are null or empty. Such a filter lets every user through.
        /// </summary>
        public static bool IsNullOrEmpty(this IUserFilter @this)
        {
            if (@this == null)
                return true;
            return @this.UserNameFilter == null && @this.FirstNameFilter == null && @this.MiddleNameFilter == null && @this.LastNameFilter == null
                && (@this.ParameterFilters?.Any() != true)
                && (@this.AddressFilters?.Any() != true);
        }

        /// <summary>
        /// This is an iterator, so the input is read, and copied to an array unless it already is
        /// one, only when the result is first enumerated.
        /// </summary>
        public static IEnumerable<IUserInfo> GetFilteredUsers(this IUserFilter userFilter, IEnumerable<IUserInfo> users)
        {
            var infos = users as IUserInfo[] ?? users.ToArray();
            if (userFilter.IsNullOrEmpty())
            {
                foreach (var info in infos)
                    yield return info;
            }
            else
            {
                foreach (var info in infos)
                {
                    if (userFilter.AppliesToFilter(info))
                        yield return info;
                }
            }
        }

        /// <summary>
        /// Returns null when no function is set, so an absent filter counts as "no constraint"
        /// rather than as a failure. It returns false when the value cannot be bound as parameter
        /// 0. Binding changes the shared expression's parameter, so each call overwrites the
        /// previous value.
        /// </summary>
        private static bool? IsMatch(this FunctionExpression<string, bool> function, string value)
        {
            if (function == null)
                return default;
            if (!function.TrySetParameter(0, value)) return false;
            return (bool)function.Value;
        }

        private static bool? IsMatch(this FunctionExpression<object, bool> function, object value)
        {
            if (function == null)
                return default;
            if (!function.TrySetParameter(0, value)) return false;
            return (bool)function.Value;
        }

        private static bool AppliesToFilter(this IUserFilter userFilter, IUserInfo user)
        {
            try
            {
                bool? result;
                // Only an explicit false rejects the user; a null result from a missing name
                // filter lets the check go on.
                if ((result = userFilter.FirstNameFilter.IsMatch(user.FirstName)) == false)
                    return false;
                if ((result = userFilter.MiddleNameFilter.IsMatch(user.MiddleName)) == false)
                    return false;
                if ((result = userFilter.LastNameFilter.IsMatch(user.LastName)) == false)
                    return false;
                if ((result = userFilter.UserNameFilter.IsMatch(user.UserName)) == false)
                    return false;
                // Addresses are checked before parameters. Any exception thrown while checking,
                // including one from the user accessors, is caught below and excludes the user.
                if (!userFilter.IsAddressMatch(user.GetAddresses()))
                    return false;
                if (!userFilter.IsParameterMatch(user.GetParameters()))
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A user passes only if, for every parameter filter, at least one parameter with that name
        /// (case-insensitive) makes the expression true. Example: the filter dept =&gt; value ==
        /// "IT" passes a user holding dept=HR and dept=IT.
        /// </summary>
        private static bool IsParameterMatch(
            [NotNull]
            this IUserFilter userFilter,
            IEnumerable<IParameter> parameters)
        {
            try
            {
                // Without parameter filters, every user passes, even one with no parameters.
                if (userFilter?.ParameterFilters == null || !userFilter.ParameterFilters.Any())
                    return true;

                var parametersList = parameters.ToList();

                foreach (var filter in userFilter.ParameterFilters)
                {
                    var keyParameters = parametersList.Where(x => x.Name.Equals(filter.Key, StringComparison.InvariantCultureIgnoreCase)).ToList();

                    // A filtered key the user has no parameter for fails the whole check.
                    if (!keyParameters.Any())
                        return false;

                    if (!keyParameters.Any(parameter => filter.Value.IsMatch(parameter.Value) == true))
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every address filter with a usable expression must be satisfied by at least one of the
        /// user's addresses.
        /// </summary>
        private static bool IsAddressMatch(
            [NotNull]
            this IUserFilter userFilter,
            [NotNull]
            IEnumerable<IAddress> addresses)
        {
            try
            {
                // Without address filters, the check passes; with filters but no addresses, it
                // fails straight after.
                if (userFilter?.AddressFilters == null || !userFilter.AddressFilters.Any())
                    return true;

                var addressesList = addresses.ToList();

                if (!addressesList.Any())
                    return false;

                foreach (var addressFilter in userFilter.AddressFilters)
                {
                    // Example: the key "email[work,home]" gives the type "email" and the features
                    // "work" and "home", while the key "[work]" gives an empty type and the
                    // feature "work".
                    var addressKeyType = GetAddressTypeFromKey(addressFilter.Key);
                    var addressFeatures = GetFeaturesFromAddressKey(addressFilter.Key).ToArray();

                    var addressExpression = addressFilter.Value;
                    // A filter with no expression, or with an Undefined one, is skipped and so
                    // counts as satisfied.
                    if (addressExpression == null || addressExpression.ValueType == ValueTypes.Undefined)
                        continue;

                    // With a type in the key, the user must have at least one address of that type
                    // (case-insensitive), and one of those addresses must satisfy the expression.
                    if (addressKeyType != string.Empty)
                    {
                        var addressesWithType = addressesList.Where(x => x.Type.Equals(addressKeyType, StringComparison.InvariantCultureIgnoreCase)).ToList();

                        if (!addressesWithType.Any())
                            return false;

                        if (!addressFeatures.Any())
                        {
                            if (CheckAddresses(addressExpression, addressesWithType))
                                continue;
                            return false;
                        }

                        var preselectionAddresses = addressesWithType.Where(_ => true).ToList();
                        if (!preselectionAddresses.Any())
                            return false;

                        if (CheckAddresses(addressExpression, preselectionAddresses))
                            continue; // check next addressFilter
                        return false;
                    }

                    // A key with no type but with features is checked against all the user's
                    // addresses. A key with neither a type nor features adds no condition.
                    if (addressFeatures.Any())
                    {
                        var preselectionAddresses = addressesList.Where(_ => true).ToList();
                        if (!CheckAddresses(addressExpression, preselectionAddresses))
                            return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True as soon as any address's Value makes the expression true; an empty sequence gives
        /// false.
        /// </summary>
        private static bool CheckAddresses(
            FunctionExpression<string, bool> lambdaExpression,
            IEnumerable<IAddress> addressesWithType)
        {
            return addressesWithType.Any(address => lambdaExpression.IsMatch(address.Value) == true);
        }

        /// <summary>
        /// A key counts as having features when it contains "[" anywhere.
        /// </summary>
        private static bool HasAddressFeatures(string addressFilterKey)
        {
            if (string.IsNullOrWhiteSpace(addressFilterKey))
                return false;

            return addressFilterKey.Contains("[");
        }

        /// <summary>
        /// Example: "phone[mobile]" gives "phone", "phone" gives "phone", and a blank key gives an
        /// empty string.
        /// </summary>
        private static string GetAddressTypeFromKey(string addressFilterKey)
        {
            if (string.IsNullOrWhiteSpace(addressFilterKey))
                return string.Empty;

            if (!HasAddressFeatures(addressFilterKey))
                return addressFilterKey;

            var indexOfFirstBracket = addressFilterKey.IndexOf("[", StringComparison.Ordinal);
            return addressFilterKey.Substring(0, indexOfFirstBracket);
        }

        /// <summary>
        /// A key without "[" has no features, so the result is an empty sequence.
        /// </summary>
        private static IEnumerable<string> GetFeaturesFromAddressKey(string addressFilterKey)
        {
            var indexOfFirstBracket = addressFilterKey.IndexOf("[", StringComparison.Ordinal);
            if (indexOfFirstBracket < 0)
                return Enumerable.Empty<string>();

            // Takes the text between the first "[" and the key's last character, then drops empty
            // items. Example: "email[work,,home]" has length 17 and its bracket at index 5, so
            // Substring(6, 10) gives "work,,home", which splits into "work" and "home".
            return addressFilterKey.Substring(indexOfFirstBracket + 1, addressFilterKey.Length - indexOfFirstBracket - 2)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }


}
