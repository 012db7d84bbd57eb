/*
 * Settings that can write themselves back through an asynchronous Persist call.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Configuration {
  public interface IMutableAppSettings {
    Task Persist();
  }
}
