/*
 * Loads or refreshes settings for a settable user principal, optionally into a given options
 * collection, with cancellation support.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Configuration {
  public interface ISettingsLoader {
    IPrincipal User { get; set; }
    bool ReloadAdvised { get; }
    Task Load(IOptions options = null, CancellationToken cancellation = default);
    Task Refresh(IOptions options = null, CancellationToken cancellation = default);
  }
}
