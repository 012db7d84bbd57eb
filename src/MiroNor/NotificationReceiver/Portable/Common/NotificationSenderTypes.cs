/*
 * Flag values naming the reply senders that the settings may allow.
 */
using System;

namespace MiroNor.NotificationReceiver.Portable.Common
{
    [Flags]
    public enum NotificationSenderTypes
    {
        None = 0,
        MessageCentre = 1
    }
}
