using System.Threading.Tasks;
using MiroNor.Common.Overlays;

namespace MiroNor.Common.Notifiers
{
    public sealed class LoadingOverlayNotifier : INotifier
    {
        public Task Notify(string message)
        {
            // Goes to whichever overlay is current at call time, or to the no-op overlay if none
            // was set.
            return LoadingOverlay.Current.UpdateMessage(message);
        }
    }
}
