/*
 * Two states passed to connection handlers: the connection is lost or it is active.
 */
namespace MiroNor.DeviceRegistration.Portable
{
	public enum ConnectionMonitoringState
	{
		Lost,
		Active,
	}
}
