/*
 * Exposes the app's pause state as a status notification. It takes a snapshot of IAppControl's
 * IsPaused, Trigger and LastChange at construction, then refreshes that copy from the OnPause and
 * OnResume handlers and raises Updated after each refresh. The notification is visible only while
 * paused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Resources;

namespace MiroNor.Common.Application
{
    public sealed class AppPauseStatusNotificationInfo : IAppStatusNotificationInfo
    {
        private const string PauseTriggerKey = "Trigger";
        private const string StateLastChangeTimeKey = "LastChangeTime";

        private readonly IAppControl _appControl;

        private bool _isPaused;
        private string _trigger;
        private DateTime _lastChange;

        public AppPauseStatusNotificationInfo([NotNull] IAppControl appControl)
        {
            _appControl = appControl ?? throw new ArgumentNullException(nameof(appControl));

            _appControl.OnPause += OnPause;
            _appControl.OnResume += OnResume;

            // Initial snapshot, so an instance created while the app is already paused is visible
            // at once.
            _isPaused = _appControl.IsPaused;
            _trigger = _appControl.Trigger;
            _lastChange = _appControl.LastChange;
        }

        public bool IsVisible => _isPaused;

        public bool? Urgency => true;

        /// <summary>
        /// Built lazily, so the field values are read when the sequence is enumerated, not when
        /// Data is fetched.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> Data => GetData();

        public string StatusLine => FrameworkStrings.Caption_PauseAppStatusInfo;

        public event Action<IAppStatusNotificationInfo> Updated;

        private IEnumerable<KeyValuePair<string, object>> GetData()
        {
            yield return new KeyValuePair<string, object>(PauseTriggerKey, _trigger);
            yield return new KeyValuePair<string, object>(StateLastChangeTimeKey, _lastChange);
        }

        /// <summary>
        /// Returns a completed task, so it adds no delay to AppControl's InvokeAll.
        /// </summary>
        private Task OnPause()
        {
            _isPaused = _appControl.IsPaused;
            _trigger = _appControl.Trigger;
            _lastChange = _appControl.LastChange;

            ReportUpdate();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Trigger is left untouched, so Data keeps reporting the trigger of the last pause.
        /// </summary>
        private Task OnResume()
        {
            _isPaused = _appControl.IsPaused;
            _lastChange = _appControl.LastChange;

            ReportUpdate();
            return Task.CompletedTask;
        }

        private void ReportUpdate()
        {
            Updated?.Invoke(this);
        }
    }
}
