/*
 * Creates a new log context from a module name and title.
 */
namespace MiroNor.Common.Log
{
  public interface ILogContextFactory
  {
    ILogContext Create(string module, string title);
  }
}
