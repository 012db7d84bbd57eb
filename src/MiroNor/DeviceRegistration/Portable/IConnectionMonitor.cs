/*
 * Contract for adding and removing the connection handlers a monitor keeps.
 */
namespace MiroNor.DeviceRegistration.Portable
{
	public interface IConnectionMonitor
	{
		void Register(IConnectionHandler handler);

		void Unregister(IConnectionHandler handler);
	}
}
