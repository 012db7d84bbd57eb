/*
 * Asynchronous start/stop contract that raises EventReceived with events and InvalidDataReceived
 * with raw byte payloads.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Event.Web
{
    public interface IWebSocketEventClient
    {
        event Action<Event> EventReceived;
        event Action<byte[]> InvalidDataReceived;
        Task StartAsync();
        Task StopAsync();
    }
}
