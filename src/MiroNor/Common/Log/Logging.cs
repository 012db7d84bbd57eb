/*
 * Sends log lines to a log service under one root context registered per instance. Diagnostics and
 * events pass only while an atomic enabled flag is set; warnings and errors always pass. Each line
 * is tagged with the UI thread or the managed thread id and stamped with the injected clock's UTC
 * time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Log
{
    /// <summary>
    /// Writes the app's log lines to an <see cref="ILogService"/> under one root context. Diagnostics and events are
    /// written only while enabled (<see cref="Enable"/>, e.g. when the settings allow logging); warnings and errors always.
    /// Each line tells whether it was written on the UI thread.
    /// </summary>
#pragma warning disable 618
    public sealed class Logging : ILogging
    {
        /// <summary>
        /// A logging that writes nowhere.
        /// </summary>
        [NotNull]
        public static ILogging Null { get; } = new Logging(LogService.Null, Clock.Default, () => false);

        private readonly ILogService _logService;
        private readonly IClock _clock;
        private readonly Func<bool> _isUiThread;
        private readonly Guid _context = Guid.NewGuid();
        /// <summary>
        /// Holds 1 when enabled and 0 otherwise; it is an int so it can be read and set through
        /// Interlocked from any thread.
        /// </summary>
        private int _enabled;

        public Logging([NotNull] ILogService logService, [NotNull] IClock clock, [NotNull] Func<bool> isUiThread)
        {
            _logService = logService ?? throw new ArgumentNullException(nameof(logService));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _isUiThread = isUiThread ?? throw new ArgumentNullException(nameof(isUiThread));

            // The context is registered once here with a fresh id, so every line from this
            // instance shares it.
            _logService.ContextRootRegister(_context, "MiroNor", "MiroNor.Common", "App", Environment.MachineName);
        }

        /// <summary>
        /// CompareExchange with equal values works as an atomic read; it never changes the flag.
        /// </summary>
        public bool IsEnabled => Interlocked.CompareExchange(ref _enabled, 0, 0) == 1;

        public void Enable()
        {
            Interlocked.Exchange(ref _enabled, 1);
        }

        public void Disable()
        {
            Interlocked.Exchange(ref _enabled, 0);
        }

        public void Diagnostic(string message)
        {
            if (IsEnabled)
                Write(MessageType.Diagnostic, message);
        }

        public void Event(string message)
        {
            if (IsEnabled)
                Write(MessageType.Event, message);
        }

        public void Warning(string message)
        {
            Write(MessageType.Warning, message);
        }

        public void Error(Exception exception)
        {
            Write(MessageType.Error, exception.GetDescriptiveMessage());
        }

        private void Write(MessageType type, string text)
        {
            string thread = _isUiThread() ? "UI" : Thread.CurrentThread.ManagedThreadId.ToString();
            // Only diagnostic messages carry the text, prefixed with the thread, e.g. "[UI] saved"
            // or "[7] saved". Other types get a message with id 0 and rely on the Text and Thread
            // parameters.
            IMessage message = type == MessageType.Diagnostic
                ? new DiagnosticMessage { FormattedMessage = $"[{thread}] {text}" }
                : (IMessage)new Message(type, 0);
            var parameters = new Dictionary<string, object> { { "Text", text }, { "Thread", thread } };

            _logService.Log(_context, message, parameters, _clock.UtcNow);
        }
    }
#pragma warning restore 618
}
