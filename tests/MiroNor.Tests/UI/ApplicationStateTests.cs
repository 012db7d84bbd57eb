/*
 * Tests ApplicationStateFeature through its lifecycle handler. When the app ends, the feature
 * takes each registered ISupportStatePersisting service's XML and stores it in the settings under
 * the service's type name. When the app starts, it restores states marked RestoreBeforeUiIsLoaded
 * at OnStarting and the rest at OnStarted. The Settings double keeps the stored element in memory,
 * so a second feature built on the same object reads what the first one wrote.
 */
using System.Xml.Linq;
using MiroNor.Common.Dependencies;
using MiroNor.UI.Common.ApplicationLifecycle;
using MiroNor.UI.Common.ApplicationLifecycle.Commands;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class ApplicationStateTests
    {
        private sealed class StateFeature : ApplicationStateFeature
        {
            public StateFeature(IServiceLocator services) : base(services) { }
            /// <summary>
            /// Both commands are null; the tests drive the feature only through the lifecycle
            /// calls.
            /// </summary>
            protected override ICaptureApplicationStateCommand CaptureApplicationStateCommand => null;
            protected override IRestoreApplicationStateCommand RestoreApplicationStateCommand => null;
        }

        private sealed class Settings : IApplicationStateSettings
        {
            /// <summary>
            /// Shared by the ending and the starting feature; it carries the state from one to the
            /// other.
            /// </summary>
            public XElement Stored;
            public XElement GetApplicationStates() => Stored;
            public void PersistApplicationStates(XElement applicationStates) => Stored = applicationStates;
        }

        private abstract class State : ISupportStatePersisting
        {
            public string Value;
            /// <summary>
            /// The state is an element named "value" holding Value; RestoreState reads its text
            /// back and reports success.
            /// </summary>
            public XElement GetState() => new XElement("value", Value);
            public abstract bool RestoreBeforeUiIsLoaded { get; }
            public bool RestoreState(XElement element) { Value = element.Value; return true; }
        }

        /// <summary>
        /// Restored at OnStarting, before the UI loads.
        /// </summary>
        private sealed class Layout : State { public override bool RestoreBeforeUiIsLoaded => true; }

        /// <summary>
        /// Restored only at OnStarted, after the UI loads.
        /// </summary>
        private sealed class Selection : State { public override bool RestoreBeforeUiIsLoaded => false; }

        /// <summary>
        /// Registers the settings and both state services, which the feature finds through the
        /// locator.
        /// </summary>
        private static IApplicationLifecycleHandler Feature(Settings settings, Layout layout, Selection selection)
        {
            return new StateFeature(new SimpleServiceLocator()
                .Register<IApplicationStateSettings>(settings).Register(layout).Register(selection));
        }

        [Fact]
        public void StateCapturedAtTheEndIsRestoredBeforeAndAfterTheUiLoads()
        {
            var settings = new Settings();
            var ending = Feature(settings, new Layout { Value = "wide" }, new Selection { Value = "item 3" });
            Assert.True(ending.OnEnding());
            ending.OnEnded();
            // The stored element has one child per service, named after its type, here "Layout".
            Assert.Equal("wide", settings.Stored.Element("Layout")?.Value);

            var layout = new Layout();
            var selection = new Selection();
            var starting = Feature(settings, layout, selection);
            starting.OnStarting();
            // After OnStarting, only Layout has its value back; Selection is still empty.
            Assert.Equal(("wide", null), (layout.Value, selection.Value)); // the UI-bound state waits for the UI

            starting.OnStarted();
            Assert.Equal(("wide", "item 3"), (layout.Value, selection.Value));
        }

        // ApplicationStateFeature.cs: a persisting service not created yet (no instance) made the capture at the end throw.
        [Fact]
        public void AServiceNotCreatedYetIsLeftOutOfTheStateCapturedAtTheEnd()
        {
            var settings = new Settings();
            // The factory yields a Selection registration with no instance, so only Layout has a
            // state to give.
            IApplicationLifecycleHandler ending = new StateFeature(new SimpleServiceLocator().Register<IApplicationStateSettings>(settings)
                .Register(new Layout { Value = "wide" }).RegisterFactory(() => LifeTimeInstance.Never<Selection>()));
            Assert.True(ending.OnEnding());
            ending.OnEnded();
            // Layout is stored as before, and no Selection element exists at all.
            Assert.Equal(("wide", null), (settings.Stored.Element("Layout")?.Value, settings.Stored.Element("Selection")));
        }
    }
}
