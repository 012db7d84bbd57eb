/*
 * Provider entity that adds a configuration string and a flag for being the primary principal
 * source.
 */
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IProviderDetails : IProviderInfo, IEntity  {
        string Configuration { get; }

        bool IsPrimaryPrincipalSource { get; }
    }
}
