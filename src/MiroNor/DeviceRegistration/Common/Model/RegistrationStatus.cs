/*
 * Declares registration states as bit flags so that one status can combine several; NotRegistered
 * is zero, meaning no bit is set.
 */
using System;

namespace MiroNor.DeviceRegistration.Common.Model
{
    [Flags]
    public enum RegistrationStatus
    {
        NotRegistered = 0x00,

        Registered = 0x01,
        Permanent = 0x02,
        Active = 0x04,
        Late = 0x08,
        Lost = 0x10,
        Deregistered = 0x20,
    }
}
