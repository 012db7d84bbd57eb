/*
 * Declares logging levels from diagnostic to error, with enable and disable switches; it is marked
 * Obsolete in favour of ILogContext.
 */
using System;

namespace MiroNor.Common.Log
{
    [Obsolete("Should use normal ILogContext")]
    public interface ILogging
    {
        void Enable();

        void Disable();

        void Diagnostic(string message);

        void Event(string message);

        void Warning(string message);

        void Error(Exception exception);
    }
}
