/*
 * Declares an async call that sends the app's settings.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Diagnostic
{
    public interface ISettingsUploader
    {
        Task SendSettingsAsync();
    }
}
