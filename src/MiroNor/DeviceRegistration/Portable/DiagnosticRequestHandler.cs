/*
 * Reacts to the user's answer to the diagnostic request notification. It subscribes to
 * ModuleAssets.DiagnosticResponseReceived when constructed, and when the submit action comes back
 * it uploads the settings and the logs together on a background thread. The cancel action and any
 * other response are ignored. Every outcome (success, fault, cancellation, or an exception while
 * starting the upload) is only written to the diagnostic log and is not reported back to the
 * notification.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.DeviceRegistration.Portable.Resources;

namespace MiroNor.DeviceRegistration.Portable
{
    /// <summary>
    /// Handles responses for <see cref="ModuleAssets.DiagnosticRequestNotificationTemplate"/>.
    /// </summary>
    sealed class DiagnosticRequestHandler : IInstantiateAtStartup, MiroNor.Common.Dependencies.IInstantiateAtStartup
    {
        private const string LogPrefix = nameof(DiagnosticRequestHandler);

        private readonly ILogsUploader _logsUploader;
        private readonly ISettingsUploader _settingsUploader;
        private readonly ILogging _logging;
        private readonly IBackgroundThread _backgroundThread;

        public DiagnosticRequestHandler([NotNull] ILogsUploader logsUploader,
                                        [NotNull] ISettingsUploader settingsUploader,
                                        [NotNull] ILogging logging,
                                        [NotNull] IBackgroundThread backgroundThread,
                                        [NotNull] ModuleAssets moduleAssets)
        {
            _logsUploader = logsUploader;
            _settingsUploader = settingsUploader;
            _logging = logging;
            _backgroundThread = backgroundThread;

            _logging.Diagnostic("DiagnosticRequestHandler Instantiated");

            // This subscription is what wires the handler in; ModuleAssets replays a response that
            // arrived before anyone subscribed.
            moduleAssets.DiagnosticResponseReceived += OnDiagnosticResponseReceived;
        }

        private void OnDiagnosticResponseReceived(INotification notification, string response)
        {
            _logging.Diagnostic($"DiagnosticRequestHandler Handling response {response} for diagnostic request...");

            // Catches exceptions thrown synchronously while the upload is being started; failures
            // of the upload task itself surface in the continuation instead.
            try
            {
                switch (response)
                {
                    case ModuleAssets.DiagnosticRequestTemplateCancelAction:
                        // no logic required here, simply glide by
                        break;

                    case ModuleAssets.DiagnosticRequestTemplateSubmitAction:
                        // Not awaited, so the event handler returns at once; the continuation only
                        // logs how the upload ended.
                        SendDiagnosticInfoAsync().ContinueWith(tr =>
                        {
                            if (tr.IsFaulted)
                            {
                                _logging.Diagnostic($"DiagnosticRequestHandler Caught exception during sending diagnostic info. Exception: {tr.Exception!.GetDisplayMessage()}");
                            }
                            else if (tr.IsCanceled)
                            {
                                _logging.Diagnostic("DiagnosticRequestHandler Sending diagnostic info was cancelled!");
                            }
                            else
                            {
                                _logging.Diagnostic("DiagnosticRequestHandler Sending diagnostic completed!");
                            }
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                _logging.Diagnostic($"DiagnosticRequestHandler Caught exception while handling response {response}. Exception: {ex.GetDisplayMessage()}");
            }
        }

        private Task SendDiagnosticInfoAsync()
        {
            // Both uploads start together, and WhenAll completes when both have finished; if
            // either fails, the combined task faults and the continuation above logs it. The log
            // upload gets CancellationToken.None, so nothing here can cancel it.
            return _backgroundThread.Run(() => Task.WhenAll(_settingsUploader.SendSettingsAsync(),
                                                            _logsUploader.UploadLogsAsync(CancellationToken.None)));
        }
    }
}
