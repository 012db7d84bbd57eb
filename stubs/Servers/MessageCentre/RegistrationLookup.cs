// Part of the stand-in for the product's servers (not in the repository): how the MessageCentre finds the devices it
// sends to. The device registration server supplies the registrations; tests and a run without it use a dictionary.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Servers.MessageCentre
{
    /// <summary>A registered device as the MessageCentre needs it: who it belongs to and where its socket listens.</summary>
    public sealed class RegisteredDevice
    {
        public Guid RegistrationId { get; set; }
        public string CompanyId { get; set; }
        public string ApplicationKey { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }

        /// <summary>The device's address (as the registration call came from).</summary>
        public string Host { get; set; }

        /// <summary>The port the registration advertises as available (mc.CommunicationPort), or null.</summary>
        public int? CommunicationPort { get; set; }
    }

    /// <summary>The registrations the MessageCentre sends to.</summary>
    public interface IRegistrationLookup
    {
        /// <summary>The registrations of the company's application; of that user only when <paramref name="userId" /> is given.</summary>
        IEnumerable<RegisteredDevice> Find(string cid, string appKey, Guid? userId);

        /// <summary>The registration, or null when unknown.</summary>
        RegisteredDevice Get(Guid registrationId);
    }

    /// <summary>Registrations kept in a dictionary (tests, or a run without the device registration server).</summary>
    public sealed class RegistrationDictionary : IRegistrationLookup
    {
        private readonly ConcurrentDictionary<Guid, RegisteredDevice> _devices = new ConcurrentDictionary<Guid, RegisteredDevice>();

        public void Set(RegisteredDevice device) => _devices[device.RegistrationId] = device;

        public IEnumerable<RegisteredDevice> Find(string cid, string appKey, Guid? userId) =>
            _devices.Values.Where(d => string.Equals(d.CompanyId, cid, StringComparison.OrdinalIgnoreCase)
                                       && string.Equals(d.ApplicationKey, appKey, StringComparison.OrdinalIgnoreCase)
                                       && (userId == null || d.UserId == userId)).ToList();

        public RegisteredDevice Get(Guid registrationId) => _devices.TryGetValue(registrationId, out var device) ? device : null;
    }
}
