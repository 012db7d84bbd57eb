/*
 * Keeps a device registered by calling the registrar as soon as Start runs and then on a repeating
 * timer, counting consecutive failures against MaximumRegistrationAttempts. Each result is handled
 * in a continuation. It raises Registered, RegistrationLate or RegistrationLost, adds or removes a
 * fatal "registration lost" notification in the notifications channel, and reschedules the timer
 * with either the normal interval or the lost-registration restore interval. The timer field is
 * the shared state: Start installs it atomically, Stop clears it, and every rescheduling path does
 * nothing once it is null. The lost notification's resolve action lets registration be retried on
 * demand.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.Common;

namespace MiroNor.DeviceRegistration.Portable
{
    public class DeviceRegistrationSender : IDeviceRegistrationSender
    {
        private readonly IDeviceRegistrar _deviceRegistrar;
        private readonly ISettings _settings;
        private readonly INotificationsChannel _notificationsChannel;
        private readonly IClock _clock;
        /// <summary>
        /// Fallback period used wherever a configured or requested interval is zero or negative.
        /// </summary>
        private static readonly TimeSpan DefaultRegistrationInterval = TimeSpan.FromMinutes(30);

        private ITimer? _registrationTimer;
        /// <summary>
        /// Counts down on each failure from MaximumRegistrationAttempts and is reset to the maximum
        /// by Start and by every success. At zero the sender is in the lost state and stays there
        /// until a registration succeeds.
        /// </summary>
        private int _remainingRegistrationAttempts;

        public DeviceRegistrationSender([NotNull] IDeviceRegistrar deviceRegistrar, [NotNull] IClock clock,
            [NotNull] ISettings settings, [NotNull] INotificationsChannel notificationsChannel)
        {
            _deviceRegistrar = deviceRegistrar;
            _clock = clock;
            _settings = settings;
            _notificationsChannel = notificationsChannel;
        }

        public event Action? RegistrationLate;
        public event Action? RegistrationLost;
        public event Action? Registered;

        public void Start()
        {
            // Quick exit for repeated Start calls; the CompareExchange below settles races between
            // concurrent callers.
            if (_registrationTimer != null) return;

            var timer = _clock.CreateTimer(OnRegister);
            // Only the caller that swaps its timer into the empty field continues. A caller that
            // loses the race disposes the timer it just created, so at most one timer is
            // installed.
            if (System.Threading.Interlocked.CompareExchange(ref _registrationTimer!, timer, null) != null)
            {
                timer.Dispose();
                return;
            }

            // Reset before the first attempt so the continuation starts from a full budget.
            _remainingRegistrationAttempts = _settings.MaximumRegistrationAttempts;

            //Register immediately
            OnRegister();
        }

        public void Stop()
        {
            // Swaps the field to null and disposes the old timer in one step. Continuations still
            // pending then find no timer and skip rescheduling, and a later Start can create a new
            // one.
            System.Threading.Interlocked.Exchange(ref _registrationTimer, null)?.Dispose();
        }

        public void ScheduleNextRegistration(TimeSpan interval)
        {
            var timer = _registrationTimer;
            if (timer == null) return;

            // For example, TimeSpan.Zero becomes 30 minutes; the method does nothing while the
            // sender is not started.
            if (interval <= TimeSpan.Zero) interval = DefaultRegistrationInterval;

            timer.Change(interval);
        }

        private void OnRegister()
        {
            // Fire-and-forget: the timer callback does not wait for the registration to finish.
            _ = TryRegister();
        }

        private Task<bool> TryRegister()
        {
            var registerTask = _deviceRegistrar.TryRegisterAsync();
            // The method returns the registrar's own task, so awaiting callers get its success
            // flag while this bookkeeping runs independently of them.
            _ = registerTask.ContinueWith(t =>
            {
                // A faulted task and a false result are both treated as a failed attempt.
                if (t.IsFaulted || (t.IsCompleted && !t.Result))
                {
                    if (_remainingRegistrationAttempts <= 0)
                    {
                        var registrationLostConnection =
                            _notificationsChannel.FindByType(NotificationTypes
                                .RegistrationLostConnection);
                        // Checked before the notification is added, so RegistrationLost fires only
                        // when no such notification exists yet. Further failures in the lost state
                        // keep using the restore interval without raising it again.
                        if (registrationLostConnection == null)
                        {
                            RegistrationLost?.Invoke();
                        }

                        AddRegistrationLostConnectionNotificationIfNotExists();
                        RescheduleRegistrationTimerWithRestore();
                    }
                    else
                    {
                        var maximum = _settings.MaximumRegistrationAttempts;
                        // The post-decrement compares the value before it drops. With a maximum of
                        // 6, failures seen at 6, 5 and 4 stay silent, failures at 3, 2 and 1 raise
                        // RegistrationLate, and the next failure at 0 takes the lost branch.
                        if (_remainingRegistrationAttempts-- <= maximum / 2)
                        {
                            RegistrationLate?.Invoke();
                        }

                        RescheduleRegistrationTimer();
                    }
                }
                else
                {
                    Registered?.Invoke();
                    // Clears the lost state's notification, if there is one, and posts a success
                    // message.
                    RemoveRegistrationLostConnectionNotificationIfExists();
                    _remainingRegistrationAttempts = _settings.MaximumRegistrationAttempts;
                    RescheduleRegistrationTimer();
                }
            });

            return registerTask;
        }

        private void RescheduleRegistrationTimer()
        {
            var timer = _registrationTimer;
            if (timer == null) return;

            var interval = _settings.RegistrationInterval > TimeSpan.Zero
                ? _settings.RegistrationInterval
                : DefaultRegistrationInterval;
            timer.Change(interval);
        }

        private void RescheduleRegistrationTimerWithRestore()
        {
            var timer = _registrationTimer;
            if (timer == null) return;

            var interval = _settings.LostRegistrationRestoreInterval > TimeSpan.Zero
                ? _settings.LostRegistrationRestoreInterval
                : DefaultRegistrationInterval;
            timer.Change(interval);
        }

        private async Task<bool> TryResolveRegistrationLostConnection()
        {
            // Receives the registrar's result directly; the success branch of the continuation
            // separately removes the lost notification.
            var res = await TryRegister();

            if (res)
            {
                _notificationsChannel.NotifyWithMessage(Resources.Strings.RegistrationSucceeded);
            }

            return res;
        }

        private MiroNor.Common.Notification.IResolvableNotification? GetRegistrationLostConnectionNotification()
        {
            return _notificationsChannel.FindByType(NotificationTypes.RegistrationLostConnection);
        }

        private void AddRegistrationLostConnectionNotificationIfNotExists()
        {
            if (GetRegistrationLostConnectionNotification() != null) return;

            // The Id is the RegistrationLostConnection key that FindByType uses to find this
            // notification again. TryResolve lets whoever handles the notification retry
            // registration.
            _notificationsChannel.Add(new MiroNor.Common.Notification.ResolvableNotification()
            {
                Id = NotificationTypes.RegistrationLostConnection,
                Severity = MiroNor.Common.Notification.Severity.Fatal,
                Title = MiroNor.Common.Resources.FrameworkStrings.Error,
                Description = Resources.Strings.RegistrationLost,
                TryResolve = TryResolveRegistrationLostConnection
            });
        }


        private void RemoveRegistrationLostConnectionNotificationIfExists()
        {
            var notification = GetRegistrationLostConnectionNotification();
            if (notification == null) return;

            _notificationsChannel.Remove(notification);
            _notificationsChannel.NotifyWithMessage(Resources.Strings.RegistrationSucceeded);
        }
    }
}
