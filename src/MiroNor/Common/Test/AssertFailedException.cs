/*
 * An exception type that carries only a message, used to report a failed assertion.
 */
using System;

namespace MiroNor.Common.Test
{
    public sealed class AssertFailedException : Exception
    {
        public AssertFailedException(string message)
            : base(message)
        {
        }
    }
}
