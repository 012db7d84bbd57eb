/*
 * Declares a manager with one call that refreshes the status notification immediately.
 */
namespace MiroNor.Common.Application.Status
{
    public interface IAppStatusNotificationManager
    {
        void UpdateNow();
    }
}
