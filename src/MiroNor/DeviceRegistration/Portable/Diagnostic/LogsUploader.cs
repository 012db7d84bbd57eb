/*
 * Uploads local files matching log_*.log to the registration service, newest name first, stopping
 * at the file the service reports as last uploaded. UploadLogsAsync lets concurrent callers share
 * one in-flight TaskCompletionSource through _uploadLogsTask. The background UploadLogs run
 * completes that shared task and clears the field, so the next call starts a fresh upload. App
 * shutdown or the first caller's token cancels the shared task, and any upload failure surfaces as
 * a generic sending-failed exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Common.Extensions;
using MiroNor.DeviceRegistration.Portable.Resources;

namespace MiroNor.DeviceRegistration.Portable.Diagnostic
{
	class LogsUploader : ILogsUploader
	{
		readonly IRegistrationService _registrationService;
		readonly IFileManager _fileManager;
		readonly IClock _clock;
		readonly IAppLifetime _appLifetime;
		TaskCompletionSource<string> _uploadLogsTask;

		public LogsUploader([NotNull] IRegistrationService registrationService, [CanBeNull] IFileManager fileManager, [NotNull] IAppLifetime appLifetime, [CanBeNull] IClock clock)
		{
			_registrationService = registrationService ?? throw new ArgumentNullException(nameof(registrationService));
			_fileManager = fileManager;
			_appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
			_clock = clock ?? Clock.Default;
			// CompareExchange with null/null is an atomic read of the in-flight task. This cancels
			// what callers await, but the running upload itself is not stopped.
			_appLifetime.Stopped += () => Interlocked.CompareExchange(ref _uploadLogsTask, null, null)?.TrySetCanceled();
		}

		public Task<string> UploadLogsAsync(CancellationToken cancellation)
		{
			var tcs = TcsEx<string>.Asynchronous;
			// The new tcs is installed only when the field is null; otherwise the existing
			// upload's task is returned and this tcs is discarded.
			var task = Interlocked.CompareExchange(ref _uploadLogsTask, tcs, null);

			if (task != null)
				return task.Task;

			// Only the starting caller's token is registered, so later callers joining the same
			// upload cannot cancel it.
			cancellation.Register(() => tcs.TrySetCanceled());

			UploadLogs(cancellation).ContinueWith(t =>
			{
				// Clearing the field first lets a call arriving during completion start a new
				// upload instead of joining the finished one.
				var tcs = Interlocked.Exchange(ref _uploadLogsTask, null);

				if (tcs.Task.IsCanceled || t.IsCanceled)
					tcs.TrySetCanceled();
				else if (t.IsFaulted)
					tcs.TrySetException(new Exception(Strings.Caption_SendingLogsFailed));
				else
					tcs.TrySetResult(t.Result);
			});

			return tcs.Task;
		}

		async Task<string> UploadLogs(CancellationToken cancellation)
		{
			await Task.Yield();

			if (_fileManager == null)
				throw new Exception(Strings.NoLogs);

			// The files are sorted by name in descending order.
			var logFiles = _fileManager.TryGetFiles(@"log_*.log", out var files)
				? files.OrderByDescending(f => f).ToList()
				: null;

			if (logFiles == null || logFiles.Count == 0)
				throw new Exception(Strings.NoLogs);

			var lastLogFileName = await _registrationService.GetLastLogAsync().ConfigureAwait(false);
			var uploadedLogCounter = 0;

			// The last uploaded file itself is included and sent again. For example, files [log_3,
			// log_2, log_1] with last log_2 send log_3 and log_2. If no name matches, every file
			// is sent.
			if (!string.IsNullOrWhiteSpace(lastLogFileName))
				logFiles = GetLogsUntilLastLogUploaded(logFiles, lastLogFileName).ToList();

			foreach (var file in logFiles)
			{
				if (cancellation.IsCancellationRequested)
					return null;

				uploadedLogCounter++;

				if (!await SendLogAsync(file))
					uploadedLogCounter--;
			}

			// A result message is produced only when every listed file was sent.
			if (uploadedLogCounter == logFiles.Count)
				return string.Format(Strings.Caption_UploadedLogFilesSuccessfully_Template, _clock.UtcNow.ToLocalTimeWithFormat(_clock), uploadedLogCounter);

			return null;
		}

		async Task<bool> SendLogAsync(string file)
		{
			// A read failure throws and aborts the remaining files.
			if (!_fileManager.TryRead(file, out var data))
				throw new Exception(string.Format(Strings.FileCannotBeRead, file));

			try
			{
				await _registrationService.UploadLogAsync(file, new MemoryStream(data)).ConfigureAwait(false);
				return true;
			}
			catch (Exception)
			{
				// The service's exception is replaced, so its detail is lost to callers.
				throw new Exception(Strings.Caption_SendingLogsFailed);
			}
		}

		internal static IEnumerable<string> GetLogsUntilLastLogUploaded(IEnumerable<string> logFiles, string lastLogFileName)
		{
			foreach (var file in logFiles)
			{
				yield return file;
				if (string.Equals(lastLogFileName, file))
					break;
			}
		}
	}
}
