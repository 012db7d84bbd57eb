using MiroNor.Common.Net;
using MiroNor.Configuration.API.Common.Company;
using MiroNor.Configuration.API.Common.Settings;
using MiroNor.Configuration.Common;

namespace MiroNor.Configuration.API.Common
{
    /// <summary>
    /// API with all configuration services, exported under the route of the *Configuration* module.
    /// </summary>
    [RouteHint(Module.ModuleKey)]
    public interface IService : ICompanyService, ISettingsService
    {
    }
}
