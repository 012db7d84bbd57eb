/*
 * Kinds of log message, matching ILogContext's four logging methods.
 */
namespace MiroNor.Common.Log
{
  public enum MessageType
  {
    Diagnostic,

    Error,

    Warning,

    Event
  }
}
