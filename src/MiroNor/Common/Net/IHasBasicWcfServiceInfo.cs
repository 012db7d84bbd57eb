/*
 * Exposes the basic WCF service information of its implementer.
 */
namespace MiroNor.Common.Net
{
    public interface IHasBasicWcfServiceInfo
    {
        BasicWcfServiceInfo ServiceInfo { get; }
    }
}
