/*
 * Reports a successful authentication for one request id, flattening the user into Guid and string
 * fields. The UserInfo property builds a new user object from those fields.
 */
using System;
using System.Security.Authentication;

using MiroNor.Common.Interfaces;
using MiroNor.Common.Primitives;

namespace MiroNor.Common.Event
{
    public sealed class AuthenticationSuccessEvent : EventPrototype
    {
        public const string EventName = "nb.event.auth.success";

        [Obsolete("This constructor is only used for reflection.", true)]
        public AuthenticationSuccessEvent()
            : base(EventName)
        {
        }

        /// <summary>
        /// userInfo and its Domain are dereferenced without checks, so a null user or domain throws
        /// here.
        /// </summary>
        public AuthenticationSuccessEvent(IUserInfo userInfo, Guid requestId)
            : base(EventName, requestId)
        {
            UserId = userInfo.Id;
            Username = userInfo.UserName;
            // Only the display name is carried; the separate name parts of the source user are not
            // stored.
            Name = userInfo.GetDisplayName();
            DomainId = userInfo.Domain.Huid;
            DomainName = userInfo.Domain.Name;
        }

        public Guid UserId { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public Guid DomainId { get; set; }
        public string DomainName { get; set; }

        [EventBuilder.Ignore]
        public IUserInfo UserInfo
        {
            get
            {
                // The display name comes back as LastName, so a round trip yields a user whose
                // LastName holds the whole display name.
                return new Primitives.UserInfo(UserId, Username, Domain.New(DomainName, DomainId)) { LastName = Name };
            }
        }
    }
}
