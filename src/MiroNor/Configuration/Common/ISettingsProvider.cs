using System.Collections.Generic;
using System.Linq;
using MiroNor.Common;
using MiroNor.Common.Device;
using MiroNor.Configuration.Common.Model;

namespace MiroNor.Configuration.Common
{
    /// <summary>
    /// Represents a SettingsProvider.
    /// <br/> The various Clients and/or other Modules can access configuration settings provided by the Configuration Module
    /// <br/> before any Synchronize() request, by using Modules' proper Implementation of ISettingsProvider interface.
    /// <br/> Configuration Module uses this to retrieve/figure out the proper values only. e.g. for other modules,
    /// <br/> it'll invoke GetSettings() function of the module's ISettingsProvider's Implementation, to get the
    /// <br/> (latest/current) values of the settings, from the module.
    /// <br/> *ModuleName* parameter determines the Module whose ISettingsProvider's implementation should be invoked.
    /// <br/> Otherwise, Configuration module follows the same process for its own settings.
    /// <br/> Each Implementation should support all Application Components and Module Integration level Settings,
    /// <br/>  because at runtime different Applications may make use of different Module Integration levels.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Retrieves Setting Values for the Specified <paramref name="scope"/> with the specified
        /// <paramref name="knownValues"/>.
        /// </summary>
        /// <param name="companyId">Required parameter.</param>
        /// <param name="applicationId">Required parameter.</param>
        /// <param name="version">Required parameter.</param>
        /// <param name="scope">Required parameter.</param>
        /// <param name="platform">This parameter is optional and in fact only used for Backend Settings.</param>
        /// <param name="knownValues">By Default should be <see langword="null"/>.</param>
        IDictionary<string, IDictionary<string, object>> GetSettings(
            string companyId,
            string applicationId,
            string version,
            SettingScope scope,
            OperatingSystems? platform,
            IDictionary<string, object> knownValues = null);
    }
}
