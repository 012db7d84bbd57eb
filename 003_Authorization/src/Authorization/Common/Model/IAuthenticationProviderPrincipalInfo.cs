using System.Xml.Linq;
using Guards;
using MiroNor.Common;

namespace MiroNor.Authorization.Common.Model {
    public interface IAuthenticationProviderPrincipalInfo: IEntity {
        IProviderDetails Provider { get; }
        IPrincipalDetails Principal { get; }
        XElement ProviderData { get; }
    }
}
