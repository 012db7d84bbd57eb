/*
 * Fault details exposed to callers: an HTTP status, error name, description, message, stack trace
 * and inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MiroNor.Common.Net.Http.Fault
{
    public interface IFaultInfo
    {
        HttpStatusCode StatusCode { get; }

        string Error { get; }

        string Description { get; }

        string Message { get; }

        string StackTrace { get; }

        IEnumerable<Exception> InnerExceptions { get; }
    }
}
