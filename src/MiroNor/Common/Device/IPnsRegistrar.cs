/*
 * Declares push registration and unregistration, with events reporting a received token or a
 * registration failure.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Device
{
    public interface IPnsRegistrar
    {
        Task Register();
        Task Unregister();

        event Action<string> TokenReceived;
        event Action<Exception> RegisterFailed;
    }
}
