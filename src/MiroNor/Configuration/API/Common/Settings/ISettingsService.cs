/*
 * Declares the settings lookup by cid, app key, version and platform; its SettingsResult adds
 * HasChanges and ETag to the settings.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Device;
using MiroNor.Configuration.API.Common.Settings;

namespace MiroNor.Configuration.API.Common.Settings
{
    public interface ISettingsService
    {
        Task<SettingsResult> GetSettingsAsync(string cid, string appKey, string version, OperatingSystems platform, CancellationToken cancellationToken = default);
    }
}
