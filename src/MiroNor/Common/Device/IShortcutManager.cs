/*
 * Declares handling shortcuts by key and publishing or suppressing them, marked for startup
 * instantiation by two marker interfaces.
 */
using System.Threading.Tasks;

namespace MiroNor.Common.Device
{
    public interface IShortcutManager : IInstantiateAtStartup, MiroNor.Common.Dependencies.IInstantiateAtStartup
    {
        void Handle(string shortcutKey);
        Task Publish();
        Task Suppress();
    }
}
