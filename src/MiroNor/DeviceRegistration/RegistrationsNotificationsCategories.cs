/*
 * String constant naming the diagnostic request notification category.
 */
namespace MiroNor.DeviceRegistration;

public sealed class RegistrationsNotificationsCategories
{
	public const string DiagnosticRequest = "DIAGNOSTIC_REQUEST";
}
