/*
 * Matches a user against name/value filters, wraps a user so that fields it lacks are filled from
 * delegates or a user provider, and formats display and full names. IsMatching resolves each
 * filter key in turn against a public property of IUserInfo, then a user parameter, then an
 * address type. The Extend overload taking a provider feeds the overload taking delegates, which
 * chooses per field between the user's own value and the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MiroNor.Common.Parameters;
using MiroNor.Common.Primitives;

#pragma warning disable 659

namespace MiroNor.Common.Interfaces
{
    /// <summary>
    /// Provides extensions that simplifies the construction of <see cref="IUserInfo"/>.
    /// </summary>
    public static class UserInfoExtensions
    {
        /// <summary>
        /// A null or empty filter matches nothing. Every entry must match for a true result, so the
        /// first failing key ends the check.
        /// </summary>
        public static bool IsMatching(this IUserInfo user, IDictionary<string, object> filterParameters)
        {
            if (filterParameters == null || filterParameters.Count == 0) return false;

            foreach (var parameter in filterParameters)
            {
                // Finds only properties declared on IUserInfo itself, by case-insensitive name.
                // Once a property matches by name, parameters and addresses are not consulted for
                // that key.
                var property = typeof(IUserInfo).GetProperty(parameter.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null)
                {
                    var value = property.GetValue(user);
                    if (parameter.Value == null && value == null) continue;

                    // The runtime type must equal the property type exactly, so an int filter
                    // value never matches a long property.
                    if (parameter.Value == null || parameter.Value.GetType() != property.PropertyType) return false;

                    if (property.PropertyType == typeof(string))
                    {
                        // String properties compare case-insensitively, so a filter value "ADMIN"
                        // matches a user name "admin".
                        if (string.Equals(value?.ToString(), parameter.Value.ToString(), StringComparison.InvariantCultureIgnoreCase)) continue;
                    }
                    else
                    {
                        if (Equals(value, parameter.Value)) continue;
                    }
                    return false;
                }

                var realParameter = user.GetParameters().FirstOrDefault(p => p.Name.Equals(parameter.Key, StringComparison.InvariantCultureIgnoreCase));
                if (realParameter != null)
                {
                    // The filter value is converted to the parameter's type in up to three tries:
                    // assign it directly, parse its string form, and as a last resort use a newly
                    // created TypedValue of that type.
                    TypedValue compareValue;
                    try
                    {
                        compareValue = TypedValue.New(realParameter.Type);
                        compareValue.Value = parameter.Value;
                    }
                    catch
                    {
                        try
                        {
                            compareValue = TypedValue.Parse(realParameter.Type, parameter.Value?.ToString());
                        }
                        catch
                        {
                            compareValue = TypedValue.New(realParameter.Type);
                        }
                    }

                    if (Comparer.Default.Compare(realParameter.Type, CompareType.IgnoreCase | CompareType.Equal, realParameter.Value, compareValue.Value)) continue;
                    else return false;
                }
                var compareString = parameter.Value?.ToString();
                // A key that names neither a property nor a parameter is treated as an address
                // type, whose value must equal the filter's string case-insensitively.
                // SingleOrDefault throws if the user holds two such equal addresses.
                var address = user.GetAddresses().SingleOrDefault(a => a.Type.Equals(parameter.Key, StringComparison.InvariantCultureIgnoreCase) && a.Value.Equals(compareString, StringComparison.InvariantCultureIgnoreCase));
                if (address == null) return false;
            }
            return true;
        }

        /// <summary>
        /// Extends the given <see cref="IUserInfo"/> object using the provider.
        /// </summary>
        public static IUserInfo Extend(this IUserInfo @this, IUserProvider userProvider)
        {
            #region Lazy Background Loading
            // Lazy runs the lookup by Id at most once, when a delegate first reads it. If the
            // provider finds nothing, the user itself is used instead.
            var userLookup = new Lazy<IUserInfo>(() =>
            {
                if (!userProvider.TryGet(new Dictionary<string, object> { { nameof(IUserInfo.Id), @this.Id } }, out var foundUser))
                {
                    return @this;
                }

                return foundUser;
            });

            #endregion
            // Every delegate reads from the looked-up user, so for a plain IUserInfo the
            // provider's values are used for all of these fields.
            return @this.Extend(
                       () => userLookup.Value.FirstName,
                       () => userLookup.Value.MiddleName,
                       () => userLookup.Value.LastName,
                       () => userLookup.Value.Language,
                       () => userLookup.Value.Roles,
                       () => userLookup.Value.AllowedDomains,
                       () => userLookup.Value.GetAddresses(),
                       () => userLookup.Value.GetParameters());
        }

        /// <summary>
        /// Extends the <see cref="IUserInfo"/> by basing on the provided parameters and providers of additional information.
        /// </summary>
        public static IUserInfo Extend(this IUserInfo @this, Func<string> getFirstName = null,
            Func<string> getMiddleName = null, Func<string> getLastName = null, Func<string> getLanguage = null, Func<IEnumerable<IRole>> getRoles = null,
            Func<IEnumerable<IDomain>> getDomains = null, Func<IEnumerable<IAddress>> getAddresses = null, Func<IEnumerable<IParameter>> getParameters = null)
        {
            // Fields flagged in ValidFields keep the user's own value; the others use the delegate
            // when one is given. For a user that is not an IPartialUserInfo the null-conditional
            // test yields null, which is not true, so every supplied delegate wins.
            var partialInfo = @this as IPartialUserInfo;
            return UserInfo.Build(@this.Id, @this.UserName, @this.Domain, null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.FirstName) != true && getFirstName != null ? getFirstName() : @this.FirstName,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.MiddleName) != true && getMiddleName != null ? getMiddleName() : @this.MiddleName,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.LastName) != true && getLastName != null ? getLastName() : @this.LastName,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.Language) != true && getLanguage != null ? getLanguage() : @this.Language,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.Roles) != true && getRoles != null ? getRoles() : @this.Roles,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.AllowedDomains) != true && getDomains != null ? getDomains() : @this.AllowedDomains,
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.Addresses) != true && getAddresses != null ? getAddresses() : @this.GetAddresses(),
                null,
                () => partialInfo?.ValidFields.HasFlag(UserInfoFields.Parameters) != true && getParameters != null ? getParameters() : @this.GetParameters());
        }

        /// <summary>
        /// Formats "Last, First Middle" and skips blank parts. A last name alone gives "Berg",
        /// first and last give "Berg, Ann", and no last name gives "Ann Lee". With no names at all,
        /// the user name is returned.
        /// </summary>
        public static string GetDisplayName(this IUserInfo @this)
        {
            var displayName = new StringBuilder();

            if (!string.IsNullOrEmpty(@this.LastName))
            {
                // Returning here avoids a trailing ", " when only the last name is known.
                if (string.IsNullOrWhiteSpace(@this.FirstName) && string.IsNullOrWhiteSpace(@this.MiddleName))
                    return @this.LastName;

                displayName.Append(@this.LastName);
                displayName.Append(", ");
            }
            displayName.Append(@this.FirstName);
            if (!string.IsNullOrWhiteSpace(@this.MiddleName))
            {
                if (!string.IsNullOrWhiteSpace(@this.FirstName))
                    displayName.Append(" ");

                displayName.Append(@this.MiddleName);
            }

            if(displayName.Length == 0) return @this.UserName;

            return displayName.ToString();
        }

        public static string GetFullName(this IUserInfo @this)
        {
            return GetFullName(@this.FirstName, @this.MiddleName, @this.LastName, @this.UserName);
        }

        public static string GetFullName(string firstName, string middleName, string lastName, string userName)
        {
            // Joins the non-blank parts with single spaces, so (Ann, null, Berg) gives "Ann Berg".
            // If all three parts are blank, the user name is returned, even when it is null or
            // empty.
            var fullName = string.Join(" ", new[] { firstName, middleName, lastName }.Where(namePart => !string.IsNullOrWhiteSpace(namePart)));

            if (!string.IsNullOrEmpty(fullName)) return fullName;

            return userName;
        }

    }
}
