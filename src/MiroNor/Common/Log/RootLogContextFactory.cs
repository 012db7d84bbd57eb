/*
 * Creates root log contexts. Each constructor captures a delegate that fixes the host name, the
 * optional log service, and how a diagnostic evaluator is obtained for a module; Create only
 * invokes that delegate. The host name and the application id are each computed once per process
 * on first use. The application id has the form "processId@host", for example "4312@buildbox", and
 * is passed to every context created.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace MiroNor.Common.Log
{
    public sealed class RootLogContextFactory : ILogContextFactory
    {
        /// <summary>
        /// Looked up on first use only, so constructing a factory with an explicit host never
        /// queries DNS.
        /// </summary>
        private static readonly Lazy<string> HostName = new Lazy<string>(() => Dns.GetHostName());

        private static readonly Lazy<string> AppId =
            new Lazy<string>(() => $"{Process.GetCurrentProcess().Id}@{HostName.Value}");

        private readonly Func<string, string, ILogContext> _logContextCreator;

        public RootLogContextFactory()
        {
            // Uses the machine host name and a per-module evaluator from
            // DiagnosticEvaluator.GetOrCreate.
            _logContextCreator = (module, title) => Create(module, title, HostName.Value, DiagnosticEvaluator.GetOrCreate);
        }

        public RootLogContextFactory(IDiagnosticEvaluator diagnosticEvaluator)
        {
            if (diagnosticEvaluator == null)
                throw new ArgumentNullException(nameof(diagnosticEvaluator));
            // Every module shares the one evaluator passed in.
            _logContextCreator = (module, title) => Create(module, title, HostName.Value, m => diagnosticEvaluator);
        }

        public RootLogContextFactory(string host)
        {
            _logContextCreator = (module, title) => Create(module, title, host, DiagnosticEvaluator.GetOrCreate);
        }

        public RootLogContextFactory(ILogService logService, IDiagnosticEvaluator diagnosticEvaluator)
        {
            // Passes an empty host with the given service and a single shared evaluator.
            _logContextCreator = (module, title) => Create(logService, module, title, "", m => diagnosticEvaluator);
        }

        /// <summary>
        /// Empty host, with per-module evaluators from DiagnosticEvaluator.GetOrCreate.
        /// </summary>
        public RootLogContextFactory(ILogService logService)
            : this(logService, string.Empty)
        {
        }

        public RootLogContextFactory(ILogService logService, string host)
        {
            _logContextCreator = (module, title) => Create(logService, module, title, host, DiagnosticEvaluator.GetOrCreate);
        }

        public ILogContext Create(string module, string title)
        {
            return _logContextCreator(module, title);
        }

        internal static ILogContext Create(string module, string title, string host, Func<string, IDiagnosticEvaluator> diagnosticEvaluatorCreator)
        {
            return new LogContext(module, title, host, AppId.Value, diagnosticEvaluatorCreator);
        }

        internal static ILogContext Create(ILogService logService, string module, string title, string host, Func<string, IDiagnosticEvaluator> diagnosticEvaluatorCreator)
        {
            return new LogContext(logService, module, title, host, AppId.Value, diagnosticEvaluatorCreator);
        }
    }
}
