/*
 * A handler receives the sending monitor and its new connection state asynchronously.
 */
using System.Threading.Tasks;

namespace MiroNor.DeviceRegistration.Portable
{
	public interface IConnectionHandler
	{
		Task OnReceive(IConnectionMonitor sender, ConnectionMonitoringState state);
	}
}
