/*
 * Declares this module's application definition with a constant key.
 */
using MiroNor.Common.Application;

namespace MiroNor.Sense.PushNotification.Portable
{
	public class Application : IAppDefinition
	{
		public string ApplicationKey => "PushNotification";
	}
}
