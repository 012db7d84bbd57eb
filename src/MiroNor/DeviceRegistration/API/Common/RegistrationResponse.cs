/*
 * Result of RegisterAsync, carrying the registration id and a token. Only the public constructor
 * sets values, which leaves the private constructor and the private setters for a serializer.
 */
using System;
using System.Runtime.Serialization;

namespace MiroNor.DeviceRegistration.API.Common
{
    [DataContract(Namespace = "")]
    public sealed class RegistrationResponse
    {
        public RegistrationResponse(Guid registrationId, string token)
        {
            RegistrationId = registrationId;
            Token = token;
        }

        private RegistrationResponse()
        {
        }

        [DataMember]
        public Guid RegistrationId { get; private set; }

        [DataMember]
        public string Token { get; private set; }
    }
}
