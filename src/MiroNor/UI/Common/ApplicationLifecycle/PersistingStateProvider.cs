using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Dependencies;
using MiroNor.UI.Common.Dispatcher;
using MiroNor.UI.Common.Window;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    /// <summary>
    /// Hands state persistence on to the main window's content, when that content itself implements
    /// ISupportStatePersisting.
    /// </summary>
    public sealed class PersistingStateProvider : ISupportStatePersisting
    {
        private readonly IServiceLocator _services;
        /// <summary>
        /// Set only inside the dispatched restore. Stays null until that work has run and found
        /// suitable window content.
        /// </summary>
        private ISupportStatePersisting _windowState;
        public PersistingStateProvider(IServiceLocator services)
        {
            _services = services ?? throw new System.ArgumentNullException(nameof(services));
        }

        [NotNull]
        XElement ISupportStatePersisting.GetState()
        {
            if (_windowState is not null)
            {
                return _windowState.GetState();
            }

            // Placeholder element, so callers always get a non-null state even when no window
            // content was captured.
            return new XElement("no-state");
        }

        /// <summary>
        /// Does not need to be restored before the UI is loaded.
        /// </summary>
        bool ISupportStatePersisting.RestoreBeforeUiIsLoaded
        {
            get { return false; }
        }

        bool ISupportStatePersisting.RestoreState(XElement element)
        {
            // this needs to happen on the main UI thread.
            // the disptacher service should be set up, because the application has already launched
            // the main window might be taking a long time to load
            var dispatcher = _services.GetService<IDispatcher>()?.Instance;
            // With no dispatcher registered, nothing is restored and the element is dropped.
            dispatcher?.InvokeAsync(() =>
            {
                // the main window has been set, so its content is available
                var w = _services.GetService<IMainWindow>().Instance;
                // Content that does not implement ISupportStatePersisting leaves this null, so
                // GetState keeps returning the placeholder.
                _windowState = w?.Content as ISupportStatePersisting;
                _windowState?.RestoreState(element);
            });

            return _windowState is not null;
        }
    }
}
