using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using MiroNor.Common.Annotations;
using MiroNor.Common.Collections;
using MiroNor.Common.Log;

namespace MiroNor.Common.Net
{

    /// <summary>
    /// Extension methods for <see cref="ILogContext" /> to make it easier to log diagnostics and events related to the NB.Common.Net API.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Each Lazy forces its parent first, so the context chain is created once, on first use,
        /// root before child.
        /// </summary>
        private static Lazy<ILogContext> NetRootContext { get; } = new Lazy<ILogContext>(() => LogContextFactory.ForRoot().Create(Module, "NB.Common.Net"));
        private static Lazy<ILogContext> ApiContext { get; } = new Lazy<ILogContext>(() => NetRootContext.Value.CreateChild(Module, "API"));
        private static Lazy<ILogContext> ApiConfigContext { get; } = new Lazy<ILogContext>(() => ApiContext.Value.CreateChild(Module, "Config"));

        /// <summary>
        /// Static initializers run in textual order, so Module is still null when the Lazy
        /// properties above are built. This works only because their factories run on first Value
        /// access. Making them eager would pass a null module.
        /// </summary>
        public static readonly string Module = "MiroNor.Common.Net";

        /// <summary>
        ///   <para>Gets the root context for the NB.Common.Net package.</para>
        ///   <para>The name of the root context is fixed to the 'NB.Common.Net' root context and cannot be changed.</para>
        /// </summary>
        [NotNull]
        public static ILogContext RootLogContext => NetRootContext.Value;

        [NotNull]
        public static ILogContext ApiConfigLogContext => ApiConfigContext.Value;

        /// <summary>
        /// These overloads supply Module, so callers inside the assembly only pass a title.
        /// </summary>
        [NotNull]
        internal static ILogContext CreateChild([NotNull]this ILogContext parent, [NotNull]string title) 
            => parent.CreateChild(Module, title);

        [NotNull]
        internal static ILogContext Create([NotNull]this ILogContextFactory logFactory, [NotNull]string title)
            => logFactory.Create(Module, title);

        public static bool IsEnabled([NotNull]this ILogContext log, [NotNull]Action<ILogContext, string, object[]> diagMethod)
        {
            // Dispatch is by method name only, so diagMethod should be a method group of this
            // class's diagnostic methods. A lambda or any other name throws.
            switch (diagMethod.Method.Name)
            {
                case nameof(ApiFunctional):
                    return log.IsDiagnosticEnabled(LogDiagnosticTypes.ApiFunctional);
                case nameof(ApiDetailed):
                    return log.IsDiagnosticEnabled(LogDiagnosticTypes.ApiDetailed);
                case nameof(ApiVerbose):
                    return log.IsDiagnosticEnabled(LogDiagnosticTypes.ApiVerbose);
                case nameof(ApiDebug):
                    // Debug diagnostics always report disabled, whatever the context's
                    // configuration.
                    return false;
                default:
                    throw new InvalidOperationException($"Only the diagnostic methods of this class are supported.");
            }
        }

        #region Events

        /// <summary>
        /// Log a message indicating the request dispatcher has been prepared.
        /// </summary>
        public static void RequestDispatcherPrepared([NotNull]this ILogContext log)
        {
            // This event carries no properties, so an empty payload is passed.
            log.LogEvent(LogEventTypes.RequestDispatcherPrepared, new ListDictionary<string, object>());
        }

        /// <summary>
        /// Log a message indicating an web-service has been added to the request dispatcher.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedParameter.Global")]
        public static void RequestDispatcherWcfServiceAdded([NotNull] this ILogContext log, string path, Type contract)
        {
            // contract must not be null, because its FullName is read unconditionally.
            log.LogEvent(LogEventTypes.RequestDispatcherWcfServiceAdded,
                new ListDictionary<string, object> { { "name", contract.FullName }, { "path", path } });
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// API diagnostic message at the functional level.
        /// </summary>
        [StringFormatMethod("format")]
        public static void ApiFunctional([NotNull]this ILogContext log, [NotNull] string format, [NotNull] params object[] args)
        {
            log.LogDiagnostics(LogDiagnosticTypes.ApiFunctional, format, args);
        }

        /// <summary>
        /// API diagnostic message at the detailed level.
        /// </summary>
        [StringFormatMethod("format")]
        public static void ApiDetailed([NotNull]this ILogContext log, [NotNull] string format, [NotNull] params object[] args)
        {
            log.LogDiagnostics(LogDiagnosticTypes.ApiDetailed, format, args);
        }

        /// <summary>
        /// API diagnostic message at the verbose level.
        /// </summary>
        [StringFormatMethod("format")]
        public static void ApiVerbose([NotNull]this ILogContext log, [NotNull] string format, [NotNull] params object[] args)
        {
            log.LogDiagnostics(LogDiagnosticTypes.ApiVerbose, format, args);
        }

        /// <summary>
        /// API diagnostic message at the debug level.
        /// </summary>
        [Conditional("DEBUG")]
        [StringFormatMethod("format")]
        public static void ApiDebug([NotNull]this ILogContext log, [NotNull] string format, [NotNull] params object[] args)
        {
            log.LogDiagnostics(LogDiagnosticTypes.ApiDebug, format, args);
        }

        #endregion
    }
}
