/*
 * Copies caller identity details into the Data map of an Event or EventPrototype as three nested,
 * case-insensitive dictionaries under the User, Session and Domain keys, with a matching set of
 * overloads for each of the two types. StampOnEvent calls the Stamp* methods in the order user,
 * session, domain, taking the user id from GetUserOrPrincipalId. WithUserInfo and
 * WithCurrentUserInfo wrap the same work in a fluent call that returns the event. The Stamp*
 * methods fetch or create each sub-dictionary through GetOrAdd and write into it, whereas the
 * EventPrototype WithUserInfo assigns fresh sub-dictionaries with the indexer. Every additional
 * user field passes through one private filter that keeps the reserved Id and Name entries out of
 * reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Authorization;
using MiroNor.Common.Event;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class EventExtensions
    {
        /// <summary>
        /// Gets the key under which user information is stored in the Event Data
        /// </summary>
        public const string UserInfoKey = "User";

        /// <summary>
        /// Gets the key under which session information is stored in the Event Data
        /// </summary>
        public const string SessionInfoKey = "Session";

        /// <summary>
        /// Gets the key under which domain information is stored in the Event Data
        /// </summary>
        public const string DomainInfoKey = "Domain";

        /// <summary>
        /// Entry names inside each sub-dictionary; Id and Name are also the two keys
        /// TrySetUserField refuses, so additional fields cannot replace them through that path.
        /// </summary>
        public const string EventDataIdKey = "Id";
        public const string EventDataNameKey = "Name";
        /// <summary>
        /// Only the Session sub-dictionary uses PrincipalId, holding identity.Id next to the
        /// security-context id stored under Id.
        /// </summary>
        public const string EventDataPrincipalIdKey = "PrincipalId";

        /// <summary>
        /// Stamps user information retrieved from the specified <paramref name="identity"/> onto the <see cref="Event"/>
        /// </summary>
        /// <param name="identity">Identity from which user information is extracted and placed within the event.</param>
        [NotNull]
        public static Event WithUserInfo([NotNull] this Event @this, [NotNull] PrincipalIdentity identity)
        {
            // Delegates to StampOnEvent, so a null identity leaves the event untouched despite the
            // annotation, because an extension method can be called on a null receiver; the same
            // instance is returned for chaining.
            identity.StampOnEvent(@this);
            return @this;
        }

        /// <summary>
        /// Uses the ambient PrincipalIdentity.Current; when there is none the event is returned
        /// unchanged rather than failing.
        /// </summary>
        [NotNull]
        public static Event WithCurrentUserInfo([NotNull] this Event @this)
        {
            var identity = PrincipalIdentity.Current;
            if (identity != null)
                return @this.WithUserInfo(identity);

            return @this;
        }

        /// <summary>
        /// Fills the user block with GetUserOrPrincipalId and Name, then the session block, then
        /// the domain block; a null identity returns before anything is written.
        /// </summary>
        public static void StampOnEvent([CanBeNull] this PrincipalIdentity @this, [NotNull] Event @event)
        {
            if (@this == null)
                return;

            StampUserInfo(@event, @this.GetUserOrPrincipalId(), @this.Name);
            StampSessionInfo(@event, @this);
            StampDomainInfo(@event, @this.Domain);
        }

        /// <summary>
        /// A null domain returns before GetOrAdd runs, so no empty Domain sub-dictionary is
        /// created.
        /// </summary>
        public static void StampDomainInfo([NotNull] this Event @this, [CanBeNull] IDomain domain)
        {
            if (domain == null)
                return;

            @this.StampDomainInfo(domain.Huid, domain.Name);
        }

        public static void StampDomainInfo([NotNull] this Event @this, Guid domainId, string domainName)
        {
            // If the Data value under Domain is not an IDictionary<string, object>, the as cast
            // gives null and the ?. calls skip both fields.
            var domainInfo = @this.Data.GetOrAdd(DomainInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            domainInfo?.GetOrAdd(EventDataIdKey, _ => domainId);
            domainInfo?.GetOrAdd(EventDataNameKey, _ => domainName);
        }

        public static void StampSessionInfo([NotNull] this Event @this, PrincipalIdentity identity)
        {
            var sessionInfo = @this.Data.GetOrAdd(SessionInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            if (sessionInfo != null)
            {
                // Plain indexer writes replace any earlier session Id and PrincipalId, unlike the
                // GetOrAdd calls used for user and domain fields; identity must not be null, since
                // both lines dereference it.
                sessionInfo[EventDataIdKey] = identity.GetSecurityContextId();
                sessionInfo[EventDataPrincipalIdKey] = identity.Id;
            }
        }

        public static void StampUserInfo([NotNull] this Event @this, Guid userId, string userName)
        {
            // Passes an empty field map, so only Id and Name are written.
            @this.StampUserInfo(userId, userName, new Dictionary<string, object>());
        }

        public static void StampUserInfo([NotNull] this Event @this, Guid userId, string userName, [NotNull] IDictionary<string, object> additionalFields)
        {
            // Same lookup as the domain block: a Data value under User that is not a string-keyed
            // object dictionary makes userInfo null, and the method then writes nothing at all,
            // additional fields included.
            var userInfo = @this.Data.GetOrAdd(UserInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            userInfo?.GetOrAdd(EventDataIdKey, _ => userId);
            userInfo?.GetOrAdd(EventDataNameKey, _ => userName);

            if (userInfo != null)
                StampAdditionalUserInfo(userInfo, additionalFields);
        }

        /// <summary>
        /// Adds extra fields to the User block without touching Id or Name; called before
        /// StampUserInfo, the factory creates an empty block that then holds only the extra fields.
        /// </summary>
        public static void StampAdditionalUserInfo([NotNull] this Event @this, [NotNull] IDictionary<string, object> additionalFields)
        {
            var userInfo = @this.Data.GetOrAdd(UserInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            if (userInfo != null)
                StampAdditionalUserInfo(userInfo, additionalFields);
        }

        /// <summary>
        /// Stamps user information retrieved from the specified <paramref name="identity"/> onto the event prototype and returns it as an <see cref="Event"/>
        /// </summary>
        /// <param name="identity">Identity from which user information is extracted and placed within the event.</param>
        [NotNull]
        public static Event WithUserInfo([NotNull] this EventPrototype @this, [NotNull] PrincipalIdentity identity)
        {
            // Unlike the Stamp* overloads, these assignments put new dictionaries over the User
            // and Session entries, so fields stamped there earlier, such as extra user fields, are
            // not carried over.
            @this.Data[UserInfoKey] = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
                {
                    { EventDataIdKey, identity.GetUserOrPrincipalId() },
                    { EventDataNameKey, identity.Name }
                };

            @this.Data[SessionInfoKey] = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
                {
                    { EventDataIdKey, identity.GetSecurityContextId() },
                    { EventDataPrincipalIdKey, identity.Id }
                };

            // With no domain, an existing Domain entry is left as it was rather than cleared.
            if (identity.Domain != null)
                @this.Data[DomainInfoKey] = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
                {
                    { EventDataIdKey, identity.Domain.Huid },
                    { EventDataNameKey, identity.Domain.Name }
                };

            // The return value is the prototype passed through the explicit Event cast.
            return (Event)@this;
        }

        /// <summary>
        /// Prototype counterpart of the Event overload; with no current identity the prototype is
        /// cast to Event with no user, session or domain data added.
        /// </summary>
        [NotNull]
        public static Event WithCurrentUserInfo([NotNull] this EventPrototype @this)
        {
            var identity = PrincipalIdentity.Current;
            if (identity != null)
                return @this.WithUserInfo(identity);

            return (Event)@this;
        }

        /// <summary>
        /// Mirrors the Event overload but calls the EventPrototype Stamp* methods, which write
        /// through GetOrAdd instead of assigning fresh dictionaries as WithUserInfo does.
        /// </summary>
        public static void StampOnEvent([CanBeNull] this PrincipalIdentity @this, [NotNull] EventPrototype eventPrototype)
        {
            if (@this == null)
                return;

            eventPrototype.StampUserInfo(@this.GetUserOrPrincipalId(), @this.Name);
            eventPrototype.StampSessionInfo(@this);
            eventPrototype.StampDomainInfo(@this.Domain);
        }

        public static void StampDomainInfo([NotNull] this EventPrototype @this, [CanBeNull] IDomain domain)
        {
            if (domain == null)
                return;

            @this.StampDomainInfo(domain.Huid, domain.Name);
        }

        public static void StampDomainInfo([NotNull] this EventPrototype @this, Guid domainId, string domainName)
        {
            var domainInfo = @this.Data.GetOrAdd(DomainInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            domainInfo?.GetOrAdd(EventDataIdKey, _ => domainId);
            domainInfo?.GetOrAdd(EventDataNameKey, _ => domainName);
        }

        public static void StampSessionInfo([NotNull] this EventPrototype @this, PrincipalIdentity identity)
        {
            var sessionInfo = @this.Data.GetOrAdd(SessionInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            if (sessionInfo != null)
            {
                sessionInfo[EventDataIdKey] = identity.GetSecurityContextId();
                sessionInfo[EventDataPrincipalIdKey] = identity.Id;
            }
        }

        public static void StampUserInfo([NotNull] this EventPrototype @this, Guid userId, string userName)
        {
            @this.StampUserInfo(userId, userName, new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase));
        }

        public static void StampUserInfo([NotNull] this EventPrototype @this, Guid userId, string userName, [NotNull] IDictionary<string, object> additionalFields)
        {
            var userInfo = @this.Data.GetOrAdd(UserInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            userInfo?.GetOrAdd(EventDataIdKey, _ => userId);
            userInfo?.GetOrAdd(EventDataNameKey, _ => userName);

            if (userInfo != null)
                StampAdditionalUserInfo(userInfo, additionalFields);
        }

        public static void StampAdditionalUserInfo([NotNull] this EventPrototype @this, [NotNull] IDictionary<string, object> additionalFields)
        {
            var userInfo = @this.Data.GetOrAdd(UserInfoKey, s => new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)) as IDictionary<string, object>;
            if (userInfo != null)
                StampAdditionalUserInfo(userInfo, additionalFields);
        }


        /// <summary>
        /// Returns false and writes nothing when name is exactly Id or Name; string.Equals here is
        /// ordinal and case-sensitive, so the match depends on exact spelling. Any other key is set
        /// with the indexer, overwriting an earlier value.
        /// </summary>
        private static bool TrySetUserField(IDictionary<string, object> info, string name, object value)
        {
            if (string.Equals(EventDataIdKey, name) || string.Equals(EventDataNameKey, name))
                return false;

            info[name] = value;

            return true;
        }

        /// <summary>
        /// The bool from TrySetUserField is discarded, so reserved keys are dropped silently; for
        /// example, fields {Id: x, Email: y} leave Id unchanged and set Email to y.
        /// </summary>
        private static void StampAdditionalUserInfo(IDictionary<string, object> userInfo, IDictionary<string, object> additionalFields)
        {
            foreach (var item in additionalFields)
            {
                TrySetUserField(userInfo, item.Key, item.Value);
            }
        }

    }
}
