/*
 * Carries per-service UI state across runs: it loads XML at startup and writes it back at
 * shutdown. OnStarting builds the shared dictionary from IApplicationStateSettings and restores
 * the services that ask to be restored before the UI loads. OnStarted restores the rest from the
 * same dictionary. OnEnding replaces the dictionary with a fresh snapshot of every
 * ISupportStatePersisting instance, and OnEnded writes that snapshot out, so OnStarting must run
 * first to create the dictionary. The capture and restore commands come from subclasses and are
 * served through the command-handler members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Extensions;
using MiroNor.UI.Common.ApplicationLifecycle.Commands;
using MiroNor.UI.Common.Command;
using MiroNor.UI.Common.Dispatcher;
using MiroNor.UI.Common.Window;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public abstract class ApplicationStateFeature : IInstantiateAtStartup, IApplicationStateFeature,
                                                    IApplicationLifecycleHandler, ICommandHandler
    {
        private readonly IServiceLocator _services;
        /// <summary>
        /// Holds the loaded states from OnStarting through OnStarted, then the snapshot taken in
        /// OnEnding for OnEnded; keys are type names.
        /// </summary>
        private IDictionary<string, XElement> _tempApplicationStateStorage;
        [NotNull]
        protected abstract ICaptureApplicationStateCommand CaptureApplicationStateCommand { get; }

        [NotNull]
        protected abstract IRestoreApplicationStateCommand RestoreApplicationStateCommand { get; }

        protected ApplicationStateFeature([NotNull] IServiceLocator services)
        {
            _services = services ?? throw new ArgumentNullException(nameof(services));
        }

        void IApplicationLifecycleHandler.OnStarting()
        {
            _tempApplicationStateStorage = new Dictionary<string, XElement>();

            var applicationStateSettings = _services.GetService<IApplicationStateSettings>()?.Instance;

            // Runs only when the settings service exists and returns a non-null root element.
            if (applicationStateSettings?.GetApplicationStates() is { } applicationStateElement)
            {
                try
                {
                    // The expected shape is one child per type name with its state nested inside,
                    // the same shape OnEnded writes; for example, a MainView child holding one
                    // State element gives the entry MainView mapped to that State.
                    foreach (var className in applicationStateElement.Elements())
                    {
                        var name = className.Name.LocalName;
                        foreach (var stateElement in className.Elements())
                        {
                            // Add throws on a repeated key, such as a type element with two
                            // children; the empty catch then stops loading but keeps the entries
                            // already added.
                            _tempApplicationStateStorage.Add(name, stateElement);
                        }
                    }
                }
                catch
                {
                }
            }

            // Passing false restores only services whose RestoreBeforeUiIsLoaded is true.
            RestoreApplicationState(DictionaryExtensions.AsReadOnly(_tempApplicationStateStorage), false);
        }

        void IApplicationLifecycleHandler.OnStarted()
        {
            RestoreApplicationState(DictionaryExtensions.AsReadOnly(_tempApplicationStateStorage), true);
        }

        bool IApplicationLifecycleHandler.OnEnding()
        {
            // Always returns true after taking the snapshot.
            _tempApplicationStateStorage = GenerateApplicationState();
            return true;
        }

        void IApplicationLifecycleHandler.OnEnded()
        {
            var applicationStateSettings = _services.GetService<IApplicationStateSettings>()?.Instance;

            if (applicationStateSettings is null)
            {
                return;
            }

            var elements = new XElement("ApplicationStates");
            foreach (var (key, state) in _tempApplicationStateStorage)
            {
                // Each state is copied and wrapped in an element named by its key, which is the
                // shape OnStarting reads back.
                elements.Add(new XElement(key, new XElement(state)));
            }

            applicationStateSettings.PersistApplicationStates(elements);
        }

        IEnumerable<IAsyncCommand> ICommandHandler.HandledCommands
        {
            get
            {
                yield return CaptureApplicationStateCommand;
                yield return RestoreApplicationStateCommand;
            }
        }

        void ICommandHandler.OnCanExecuteCommand(object? sender, CanExecuteCommandEventArgs args)
        {
            if (ReferenceEquals(args.Command, CaptureApplicationStateCommand))
            {
                args.Handled = true;
                args.CanExecute = true;
                args.ContinueExecution = false;
                return;
            }

            if (ReferenceEquals(args.Command, RestoreApplicationStateCommand))
            {
                args.Handled = true;
                // Restore is enabled only while the capture command holds states.
                args.CanExecute = CaptureApplicationStateCommand.States is not null;
                args.ContinueExecution = false;
            }
        }

        void ICommandHandler.OnExecuteCommand(object? sender, ExecutedCommandEventArgs args)
        {
            if (ReferenceEquals(args.Command, CaptureApplicationStateCommand))
            {
                // Capture runs with a freshly generated snapshot rather than the stored
                // dictionary.
                CaptureApplicationStateCommand.ExecuteAsync(GenerateApplicationState()).Touch();
                args.Handled = true;
                return;
            }

            if (ReferenceEquals(args.Command, RestoreApplicationStateCommand))
            {
                RestoreApplicationStateCommand.ExecuteAsync(this).Touch();
                args.Handled = true;
            }
        }

        public IDictionary<string, XElement> GenerateApplicationState()
        {
            // Keys are the simple runtime type names, and null instances are skipped; two
            // instances whose types share a name make ToDictionary throw.
            return _services.GetServicesOfType<ISupportStatePersisting>().Where(item => item.Instance is not null).ToDictionary(
                item => item.Instance.GetType().Name, item => item.Instance.GetState());
        }

        public void RestoreApplicationState(IReadOnlyDictionary<string, XElement>? states, bool uiIsLoaded)
        {
            if (states is null)
            {
                return;
            }

            var persistingServices = _services.GetServicesOfType<ISupportStatePersisting>().Select(i => i.Instance);
            foreach (var item in persistingServices)
            {
                // Skips services that aren't loaded and those in the other phase: with uiIsLoaded
                // false only RestoreBeforeUiIsLoaded services run, and with true only the others
                // run.
                if (item is null                                 //the state is not even loaded yet
                    || item.RestoreBeforeUiIsLoaded && uiIsLoaded //the state had already been loaded during startup
                    || !item.RestoreBeforeUiIsLoaded && !uiIsLoaded)
                {
                    continue;
                }

                var name = item.GetType().Name;
                // A service with no saved entry gets an empty element named after its type, so
                // every service in the phase is still called; the bool that RestoreState returns
                // is ignored.
                if (!states.TryGetValue(name, out var state))
                {
                    state = new XElement(name);
                }

                item.RestoreState(state);
            }
        }
    }
}
