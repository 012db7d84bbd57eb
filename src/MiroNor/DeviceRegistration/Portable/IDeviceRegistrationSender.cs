/*
 * Contract to start and stop sending registrations, schedule the next one, and raise late, lost
 * and registered events.
 */
using System;

namespace MiroNor.DeviceRegistration.Portable
{
	public interface IDeviceRegistrationSender
	{
		event Action RegistrationLate;
		event Action RegistrationLost;
		event Action Registered;
		void Start();
		void Stop();
		void ScheduleNextRegistration(TimeSpan interval);
	}
}
