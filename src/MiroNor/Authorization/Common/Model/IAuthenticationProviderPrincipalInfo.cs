/*
 * Stored entity linking one provider to one principal, with provider-specific data kept as an XML
 * element.
 */
using System.Xml.Linq;
using MiroNor.Common;
using MiroNor.Common.Persistance;

namespace MiroNor.Authorization.Common.Model {
    public interface IAuthenticationProviderPrincipalInfo: IEntity {
        IProviderDetails Provider { get; }
        IPrincipalDetails Principal { get; }
        XElement ProviderData { get; }
    }
}
