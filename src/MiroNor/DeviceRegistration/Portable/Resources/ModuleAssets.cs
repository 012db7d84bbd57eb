/*
 * Supplies the diagnostic request notification template and turns the user's answers to it into
 * the DiagnosticResponseReceived event. The template is built on the first GetTemplates call and
 * reused after that. It has submit and cancel actions whose callback is
 * OnDiagnosticResponseReceived. An answer that arrives before anyone has subscribed is held back
 * and replayed after a short delay once a subscriber attaches.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;

namespace MiroNor.DeviceRegistration.Portable.Resources
{
    /// <summary>
    /// Assets used in this portable module, such as notification templates.
    /// </summary>
    public sealed class ModuleAssets : IHasNotificationTemplates
    {
        public const string DiagnosticRequestTemplateKey = "DIAGNOSTIC_REQUEST";
        public const string DiagnosticRequestTemplateSubmitAction = "DIAGNOSTIC_REQUEST_SUBMIT";
        public const string DiagnosticRequestTemplateCancelAction = "DIAGNOSTIC_REQUEST_CANCEL";

        public ActionableNotificationTemplate? DiagnosticRequestNotificationTemplate { get; private set; }

        public IEnumerable<IActionableNotificationTemplate> GetTemplates()
        {
            if (DiagnosticRequestNotificationTemplate == null)
            {
                // Submit may be chosen while the device is locked; cancel has no options.
                DiagnosticRequestNotificationTemplate = new ActionableNotificationTemplate(
                    DiagnosticRequestTemplateKey, string.Empty, string.Empty, new[]
                    {
                        new NotificationAction(DiagnosticRequestTemplateSubmitAction, Strings.Caption_DiagnosticRequest_Submit,
                                               NotificationActionOptions.AllowWhileLocked),
                        new NotificationAction(DiagnosticRequestTemplateCancelAction, Strings.Caption_DiagnosticRequest_Cancel,
                                               null)
                    }, OnDiagnosticResponseReceived, null, null);
            }

            yield return DiagnosticRequestNotificationTemplate;
        }

        readonly Guid _diagnosticRequestNotification = new Guid("3929EBAF-9155-4017-8A9F-176018F32D46");
        /// <summary>
        /// A fixed id, unlike the ids in NotificationTypes, which change on every run.
        /// </summary>
        public Guid DiagnosticRequestNotification => _diagnosticRequestNotification;

        /// <summary>
        /// Holds only the latest unhandled response; a second one arriving before any subscriber
        /// overwrites the first.
        /// </summary>
        private Tuple<INotification, string>? _pendingDiagnosticResponse;

        // Workaround for the problem that IModule are instantiated after notification sent, so there are no subscribers
        private event Action<INotification, string>? InternalDiagnosticResponseReceived;

        public event Action<INotification, string>? DiagnosticResponseReceived
        {
            add
            {
                // Exchange takes the pending response exactly once, so only the first subscriber
                // to arrive triggers a replay and later ones do not repeat it.
                var pending = Interlocked.Exchange(ref _pendingDiagnosticResponse, null);
                InternalDiagnosticResponseReceived += value;

                if (pending != null)
                {
                    // Replayed after 1.Seconds() to every subscriber present by then, so handlers
                    // that attach in the meantime receive it too.
                    _ = Task.Delay(1.Seconds()).ContinueWith(tr =>
                    {
                        InternalDiagnosticResponseReceived?.Invoke(pending.Item1, pending.Item2);
                    });
                }
            }
            remove => InternalDiagnosticResponseReceived -= value;
        }

        private void OnDiagnosticResponseReceived(INotification notification, string response)
        {
            Console.WriteLine("OnDiagResponse " + response);
            // With no subscribers yet, the response is parked for the add accessor to replay.
            if (InternalDiagnosticResponseReceived == null)
            {
                _pendingDiagnosticResponse = new Tuple<INotification, string>(notification, response);
            }
            else
            {
                InternalDiagnosticResponseReceived.Invoke(notification, response);
            }
        }
    }
}
