using System.Threading.Tasks;

namespace MiroNor.Common.Device
{
    /// <summary>
    /// Registers the device with the servers.
    /// </summary>
    public interface IRegistrar
    {
        /// <summary>
        /// Tries to register the device; returns whether it succeeded.
        /// </summary>
        Task<bool> TryRegister();
    }
}
