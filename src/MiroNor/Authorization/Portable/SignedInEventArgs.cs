/*
 * Event data for a finished sign-in, telling whether the signed-in user differs from the previous
 * one.
 */
using System;

namespace MiroNor.Authorization.Portable
{
    public sealed class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(bool userChanged)
        {
            UserChanged = userChanged;
        }

        public bool UserChanged { get; }
    }
}
