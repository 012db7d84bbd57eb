using Guards;
using MiroNor.Common;

namespace MiroNor.Authorization.Common.Model {
    public interface IProviderDetails : IProviderInfo, IEntity  {
        string Configuration { get; }

        bool IsPrimaryPrincipalSource { get; }
    }
}
