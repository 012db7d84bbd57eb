/*
 * Carries an exception to event handlers. SetObserved marks it handled, and nothing resets the
 * flag afterwards.
 */
using System;

namespace MiroNor.Common.Exceptions
{
  public sealed class UnobservedExceptionEventArgs : EventArgs
  {
    public UnobservedExceptionEventArgs(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; }
    public bool IsObserved { get; private set; }

    public void SetObserved()
    {
      IsObserved = true;
    }
  }
}
