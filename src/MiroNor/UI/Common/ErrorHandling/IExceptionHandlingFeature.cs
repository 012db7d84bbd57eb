/*
 * Takes exceptions in two ways, fatal and non-fatal. Neither call returns a result.
 */
using System;

namespace MiroNor.UI.Common.ErrorHandling
{
    public interface IExceptionHandlingFeature
    {
        void ReportFatalException(Exception exception);

        void ReportNonFatalException(Exception exception);
    }
}
