/*
 * Coordinates pausing and resuming the whole app. Requests arrive from the pause and resume
 * shortcuts, from charger plug and unplug events when the settings allow pausing while charging,
 * and from the public TryPauseAsync and TryResumeAsync. Each request first awaits the restore
 * task, which is created when the lifetime Initialized event fires. It then walks
 * PauseStateMachine into a transitional state, may ask for confirmation in a dialog, runs every
 * OnPause or OnResume handler and switches the shortcuts. Each time the machine settles in Paused
 * or Active, that state and Trigger are saved to settings, and they are read back on the next
 * start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Resources;
using MiroNor.Common.Text;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;

using IDialogFeature = MiroNor.Common.Interfaces.IDialogFeature;
using ConfirmationDialogOptions = MiroNor.Common.Interfaces.Dialogs.ConfirmationDialogOptions;
using AlertDialogOptions = MiroNor.Common.Interfaces.Dialogs.AlertDialogOptions;

namespace MiroNor.Common.Application
{
    public sealed class AppControl : IAppControl, MiroNor.Common.Device.IInstantiateAtStartup, MiroNor.Common.Dependencies.IInstantiateAtStartup
    {
        /// <summary>
        /// Settable so a host can replace the dialog texts. The manual and automatic pause messages
        /// start from the same resource.
        /// </summary>
        public static MultiLingualText PauseConfirmationTitle { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Header_Confirmation));

        public static MultiLingualText ManualPauseConfirmationMessage { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Caption_PauseConfirmation));
        
        public static MultiLingualText AutoPauseConfirmationMessage { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Caption_PauseConfirmation));

        public static MultiLingualText ResumeConfirmationTitle { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Header_Confirmation));

        public static MultiLingualText ResumeConfirmationMessage { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Caption_ResumeConfirmation));

        public static MultiLingualText PausingFailedAlertMessage { get; set; } = FrameworkStrings.ResourceManager.MakeMultiLingualText(nameof(FrameworkStrings.Caption_PausingIsNotAllowed));

        /// <summary>
        /// Settings key built from the full type name, for example
        /// "MiroNor.Common.Application.AppControl.AppPauseState". It holds the last settled state.
        /// </summary>
        internal static readonly string RestoringAppPauseStateKey = $"{typeof(AppControl).FullName}.AppPauseState";
        /// <summary>
        /// Settings key that stores Trigger next to the state, so a restored pause keeps its
        /// origin.
        /// </summary>
        internal static readonly string RestoringAppTriggerStateKey = $"{typeof(AppControl).FullName}.AppPauseTrigger";
        public const string TriggeredByUser = "manual";
        public const string TriggeredByCharging = "charging";

        private readonly IBaseSettings _baseSettings;
        private readonly IDialogFeature _dialogFeature;
        private readonly IAppLifetime _appLifetime;
        private readonly IPowerManager _powerManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IClock _clock;
        private readonly ILogging _logging;
        private readonly PauseStateMachine _stateMachine;
        /// <summary>
        /// Null until Initialized fires. Both private TryPauseAsync and TryResumeAsync await it
        /// before they touch the state machine.
        /// </summary>
        private Task _restoreTask;

        /// <summary>
        /// Checks run before each public pause request. Because this is a HashSet, adding an equal
        /// delegate twice keeps only one entry.
        /// </summary>
        private readonly HashSet<Func<string>> _onBeforePauseFunctions = new HashSet<Func<string>>();
        
        public AppControl([NotNull] IBaseSettings baseSettings, [NotNull] IDialogFeature dialogFeature
            , [NotNull] IAppLifetime appLifetime, [NotNull] IPowerManager powerManager
            , [NotNull] ISettingsManager settingsManager
            , [NotNull] IClock clock, [NotNull] ILogging logging)
        {
            // Stays MinValue until the machine first settles in Paused or Active.
            LastChange = DateTime.MinValue;

            _baseSettings = baseSettings;
            _dialogFeature = dialogFeature;
            _appLifetime = appLifetime;
            _powerManager = powerManager;
            _settingsManager = settingsManager;
            _clock = clock;
            _logging = logging;
            _stateMachine = new PauseStateMachine(logging);

            _appLifetime.Initialized += OnApplicationInitialized;
            
            // Shortcut presses count as user requests, so resuming is allowed whatever trigger
            // caused the pause.
            ModuleAssets.PauseShortcutPressed += () => TryPauseAsync(TriggeredByUser);
            ModuleAssets.ResumeShortcutPressed += () =>TryResumeAsync(TriggeredByUser);

            _stateMachine.Changed += OnStateChanged;
        }

        private void OnApplicationInitialized()
        {
            // Completed by a continuation when RestoreAsync ends, whether it succeeded or not.
            // Awaiting _restoreTask therefore only waits for the restore and never rethrows its
            // failure.
            var tcs = TcsEx<bool>.Asynchronous;
            
            // Only the first call installs the restore task and subscribes to Started and Stopped.
            // Any later call returns here without doing anything.
            if (Interlocked.CompareExchange(ref _restoreTask, tcs.Task, null) != null)
                return;

            _appLifetime.Initialized -= OnApplicationInitialized;

            _appLifetime.Started += OnApplicationStarted;
            _appLifetime.Stopped += OnApplicationStopped;

            RestoreAsync().ContinueWith(_ => tcs.TrySetResult(true));
        }

        private void OnApplicationStarted()
        {
            // Unsubscribing first means repeated Started events never attach the charger handlers
            // twice.
            _powerManager.Plugged -= OnChargerConnected;
            _powerManager.Unplugged -= OnChargerDisconnected;

            if (_stateMachine.CurrentState == PauseStateMachine.States.Active)
                SetActiveStateForShortcuts();

            // The setting is read once per start to decide whether to subscribe. The handlers
            // check it again on each event, because it can change while the app runs.
            if (CanPauseWhileCharging())
            {
                _powerManager.Plugged += OnChargerConnected;
                _powerManager.Unplugged += OnChargerDisconnected;
            }
        }

        private void OnApplicationStopped()
        {
            _powerManager.Plugged -= OnChargerConnected;
            _powerManager.Unplugged -= OnChargerDisconnected;
        }

        /// <summary>
        /// Restores the saved state. If nothing was stored, Active is the default, so a first
        /// launch runs the resume handlers and ends active.
        /// </summary>
        private async Task RestoreAsync()
        {
            if (!_stateMachine.TryWalk(PauseStateMachine.Transitions.Start))
            {
                _logging.Diagnostic($"Cannot start restoring process.  Current state:{_stateMachine.CurrentState}.");
                return;
            }

            _logging.Diagnostic("App pause state restoring process has been started.");

            if (GetStoredStateOrDefault(PauseStateMachine.States.Active, out var trigger) == PauseStateMachine.States.Active)
            {
                _logging.Diagnostic("Restore application in active stated.");
                await ExecuteResumeAsync().ConfigureAwait(false);
                
                _stateMachine.TryWalk(PauseStateMachine.Transitions.UnPaused);
                _logging.Diagnostic("Application has been resumed.");
            }
            else
            {
                _logging.Diagnostic("Restore application in paused stated (trigger:" + trigger + ").");
                // Set before the pause handlers run and before the Paused transition, so that
                // handlers and the persisted record both see the stored trigger.
                Trigger = trigger;
                
                await ExecutePauseAsync().ConfigureAwait(false);
                
                _stateMachine.TryWalk(PauseStateMachine.Transitions.Paused);
                _logging.Diagnostic("Application has been paused.");
            }

            _logging.Event("Restoring app pause state called.");
        }

        private void OnStateChanged()
        {
            var currentState = _stateMachine.CurrentState;

            // Transitional states are never written. The stored value and LastChange therefore
            // always describe the last settled state.
            if (currentState == PauseStateMachine.States.Paused || currentState == PauseStateMachine.States.Active)
            {
                LastChange = _clock.UtcNow;
                PersistState(currentState);
            }
        }

        private PauseStateMachine.States GetStoredStateOrDefault(PauseStateMachine.States defaultState, out string trigger)
        {
            // An empty string is returned when no trigger was stored.
            trigger = _settingsManager.GetOrDefault(RestoringAppTriggerStateKey, "");
            return _settingsManager.GetOrDefault(RestoringAppPauseStateKey, defaultState);
        }

        private void PersistState(PauseStateMachine.States state)
        {
            // Both the add path and the update path write the new value, so this is a plain
            // overwrite.
            _settingsManager.AddOrUpdate(RestoringAppPauseStateKey, state, (key, current) => state);
            _settingsManager.AddOrUpdate(RestoringAppTriggerStateKey, Trigger, (key, current) => Trigger);

            _logging.Diagnostic($"Application control state `{state}` (Trigger:{Trigger}) has been persisted.");
        }

        /// <summary>
        /// Returns a task that completes with true when the user picks Yes and false when they pick
        /// No.
        /// </summary>
        private Task<bool> TryGetConfirmation(MultiLingualText title, MultiLingualText message)
        {
            var tcs = TcsEx<bool>.Asynchronous;
            _dialogFeature.ShowConfirmation(new ConfirmationDialogOptions(title.Text, message.Text
                , FrameworkStrings.Caption_Yes, () =>
                {
                    tcs.TrySetResult(true);
                    return Task.CompletedTask;
                }
                , FrameworkStrings.Caption_No, () =>
                {
                    tcs.TrySetResult(false);
                    return Task.CompletedTask;
                }));
            return tcs.Task;
        }

        public void AddOnBeforePauseFunc(Func<string> func)
        {
            _onBeforePauseFunctions.Add(func);
        }
        
        public DateTime LastChange { get; private set; }

        public bool IsPaused { get; private set; }

        public string Trigger { get; private set; }

        public event Func<Task> OnPause;

        public event Func<Task> OnResume;

        /// <summary>
        /// A null trigger counts as a user request. The manual-pause setting and the before-pause
        /// checks apply to every call through this method.
        /// </summary>
        public Task<bool> TryPauseAsync([CanBeNull] string trigger)
        {
            trigger = trigger ?? TriggeredByUser;
            
            _logging.Event($"Pause ({trigger}) has been called.");

            if (!CanPauseManually()) return Task.FromResult(false);
            
            // The first check that returns a non-empty message aborts the pause and shows that
            // message in an alert. Checks after it are not called, and HashSet enumeration order
            // is not defined.
            foreach (var func in _onBeforePauseFunctions)
            {
                var msg = func.Invoke();

                if (string.IsNullOrEmpty(msg)) continue;

                ShowPauseFailedDialog(msg);
                return Task.FromResult(false);
            }

            return TryPauseAsync(trigger, ManualPauseConfirmationMessage);
        }

        public Task<bool> TryResumeAsync([CanBeNull] string trigger)
        {
            trigger = trigger ?? TriggeredByUser;
            
            _logging.Event($"Resume ({trigger}) has been called.");

            // Resume requests through the public API always ask for confirmation.
            return TryResumeAsync(trigger, true);
        }

        private bool CanPauseManually()
        {
            var canPause = _baseSettings.PauseManuallyEnabled.IsAllowed();

            if (!canPause)
                _logging.Diagnostic("Manual pause is not allowed.");

            return canPause;
        }

        private void ShowPauseFailedDialog(string message)
        {
            _dialogFeature.ShowAlert(new AlertDialogOptions((string)PausingFailedAlertMessage, message, () => Task.CompletedTask));
        }

        private bool CanPauseWhileCharging()
        {
            var canPause = _baseSettings.PauseWhileCharging.IsAllowed();

            if (!canPause)
                _logging.Diagnostic("Pause while charging pause is not allowed.");

            return canPause;
        }

        private void OnChargerConnected()
        {
            // Checked again because the setting may have been turned off after the handlers were
            // subscribed.
            if (!CanPauseWhileCharging()) return;

            // A charger pause still asks for confirmation, but with the automatic-pause message.
            // The returned task is not awaited here.
            TryPauseAsync(TriggeredByCharging, AutoPauseConfirmationMessage).Touch();
        }

        private void OnChargerDisconnected()
        {
            if (!CanPauseWhileCharging()) return;

            // Resumes without asking. The trigger check in TryResumeAsync lets this through only
            // when the current pause came from charging.
            TryResumeAsync(TriggeredByCharging, false).Touch();
        }

        private async Task<bool> TryPauseAsync(string trigger, MultiLingualText confirmationMessage)
        {
            await _restoreTask.ConfigureAwait(false);

            _logging.Diagnostic("Try pausing the app..");

            // Fails when the state machine rejects a Pause transition from its current state.
            if (!_stateMachine.TryWalk(PauseStateMachine.Transitions.Pause))
            {
                _logging.Diagnostic($"Pausing application failed. Current application state {_stateMachine.CurrentState}");
                return false;
            }

            try
            {
                _logging.Diagnostic("Showing Ask pause confirmation");

                if (!await TryGetConfirmation(PauseConfirmationTitle, confirmationMessage).ConfigureAwait(false))
                {
                    _logging.Diagnostic("User rejected pausing...");
                    return false;
                }

                _logging.Diagnostic("User confirmed pausing, start internal pausing procedure...");

                Trigger = trigger;
                
                // The ContinueWith walks Paused once ExecutePauseAsync has finished, whatever its
                // outcome. The Paused transition then fires OnStateChanged, which persists the
                // Trigger set just above.
                await ExecutePauseAsync()
                        .ContinueWith(_ => _stateMachine.TryWalk(PauseStateMachine.Transitions.Paused))
                        .ConfigureAwait(false);
                
                _logging.Diagnostic("Pausing completed...");

                return true;
            }
            finally
            {
                // Runs on every exit, including when the user declines. Whether Rollback is
                // accepted in the reached state is decided by PauseStateMachine.
                _stateMachine.TryWalk(PauseStateMachine.Transitions.Rollback);
            }
        }

        private Task ExecutePauseAsync()
        {
            // Set before the handlers run, so OnPause subscribers already read IsPaused as true.
            IsPaused = true;

            // The shortcuts are swapped only after every pause handler's task has completed:
            // resume becomes active and pause inactive.
            return InvokeAll(OnPause).ContinueWith(_ =>
            {
                ModuleAssets.ResumeShortcut?.SetActive(true);
                ModuleAssets.PauseShortcut?.SetActive(false);
            });
        }

        private async Task<bool> TryResumeAsync(string trigger, bool askForConfirmation)
        {
            await _restoreTask.ConfigureAwait(false);

            _logging.Diagnostic("Try resuming application...");

            if (!_stateMachine.TryWalk(PauseStateMachine.Transitions.UnPause))
            {
                _logging.Diagnostic($"Resuming application failed. Current application state {_stateMachine.CurrentState}");
                return false;
            }

            try
            {
                // A user request may always resume, but any other trigger must match the one that
                // caused the pause. For example, after a "manual" pause a "charging" unplug is
                // refused, while after a "charging" pause a "manual" resume is allowed.
                if (Trigger != trigger && trigger != TriggeredByUser)
                {
                    _logging.Diagnostic("Resuming application is not allowed for trigger '" + trigger + "' as pausing was triggered by '" + Trigger + "'");
                    return false;
                }

                if (askForConfirmation)
                {
                    _logging.Diagnostic("Showing Ask pause confirmation");

                    if (!await TryGetResumeConfirmation().ConfigureAwait(false))
                    {
                        _logging.Diagnostic("User rejected resuming the app...");
                        return false;
                    }
                }

                _logging.Diagnostic("Start internal application resume procedure.. ");
                await ExecuteResumeAsync().ConfigureAwait(false);

                if (!_stateMachine.TryWalk(PauseStateMachine.Transitions.UnPaused))
                {
                    _logging.Diagnostic("Application activation couldn't complete! (state: " + _stateMachine.CurrentState + ")");
                    return false;
                }

                _logging.Diagnostic("Application has been resumed");
                return true;
            }
            finally
            {
                _stateMachine.TryWalk(PauseStateMachine.Transitions.Rollback);
            }
        }

        private Task ExecuteResumeAsync()
        {
            IsPaused = false;

            return InvokeAll(OnResume).ContinueWith(_ => SetActiveStateForShortcuts());
        }

        /// <summary>
        /// Calls each subscribed handler in invocation order and waits for all their tasks
        /// together. With no subscribers the array is empty and the task completes at once, and a
        /// handler that returns null counts as completed.
        /// </summary>
        private static Task InvokeAll(Func<Task> handlers)
        {
            return Task.WhenAll(Array.ConvertAll(handlers?.GetInvocationList() ?? new Delegate[0], h => ((Func<Task>)h)() ?? Task.CompletedTask));
        }

        private void SetActiveStateForShortcuts()
        {
            ModuleAssets.ResumeShortcut?.SetActive(false);
            // The pause shortcut is enabled only while the manual-pause setting allows it.
            ModuleAssets.PauseShortcut?.SetActive(CanPauseManually());
        }

        private Task<bool> TryGetResumeConfirmation()
        {
            _logging.Diagnostic("Ask resume confirmation");
            return TryGetConfirmation(ResumeConfirmationTitle, ResumeConfirmationMessage);
        }
    }
}
