/*
 * Exercises the logging layer through RecordingLogService, which turns each registration,
 * deregistration and message into a line of text. One test sends a root and a child context
 * through a composite of two recorders. Others flip the process-wide diagnostic switches per
 * module and globally, and load module definitions from XML files where one file extends another.
 * The last test registers a composite as the process's global sink and checks that factories
 * created without a service write to it, both before and after a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MiroNor.Common.Log;
using Xunit;

namespace MiroNor.Tests.Log
{
    // One class: the diagnostic switches and the global sink are process-wide, so these tests must not run in parallel.
    public class LoggingTests
    {
        /// <summary>
        /// Modules maps each context id to its module name so that child, end and message lines can
        /// show it; a context must be registered before it logs or ends, or the lookup throws.
        /// </summary>
        private sealed class RecordingLogService : ILogService
        {
            public readonly List<string> Lines = new List<string>();
            public readonly Dictionary<Guid, string> Modules = new Dictionary<Guid, string>();

            public void ContextRootRegister(Guid context, string appId, string module, string title, string host)
            {
                Modules[context] = module;
                Lines.Add("root " + module + "/" + title);
            }

            public void ContextRegister(Guid context, string appId, string module, string title, Guid parentContext)
            {
                Modules[context] = module;
                Lines.Add("child " + module + "/" + title + " of " + Modules[parentContext]);
            }

            public void ContextDeregister(Guid context) => Lines.Add("end " + Modules[context]);

            public void ContextLink(Guid contextFrom, Guid contextTo) { }

            /// <summary>
            /// A DiagnosticMessage appears as its formatted text; any other message appears as its
            /// parameters in key=value form joined with ';', which is empty when there are none.
            /// </summary>
            public void Log(Guid context, IMessage message, IDictionary<string, object> parameters, DateTime timestamp) =>
                Lines.Add(Modules[context] + " " + message.Type + " " + message.Id + " " +
                          ((message as DiagnosticMessage)?.FormattedMessage ?? string.Join(";", parameters.Select(p => p.Key + "=" + p.Value))));
        }

        [Fact]
        public void FactoryWritesContextsAndMessagesThroughACompositeService()
        {
            var one = new RecordingLogService();
            var two = new RecordingLogService();
            // The composite passes every call to both recorders, so both must hold the same lines.
            var factory = LogContextFactory.ForRoot(new CompositeLogService(new ILogService[] { one, two }));

            using (var root = factory.Create("T1.App", "main"))
            {
                root.LogError(7, new Dictionary<string, object> { ["code"] = 42 });
                // The child is disposed before the root, so its end line comes first.
                using (var child = root.ChildFactory.Create("T1.Net", "request"))
                    child.Started("up");
            }

            // Started is recorded as an Event whose only parameter is message=up.
            var expected = new[]
            {
                "root T1.App/main", "T1.App Error 7 code=42", "child T1.Net/request of T1.App",
                "T1.Net Event 108 message=up", "end T1.Net", "end T1.App",
            };
            Assert.Equal(expected, one.Lines);
            Assert.Equal(expected, two.Lines);
        }

        [Fact]
        public void DiagnosticSwitchesTurnLevelsOnAndOffPerModule()
        {
            var log = new RecordingLogService();
            var factory = LogContextFactory.ForRoot(log);
            var app = factory.Create("T1.Diag.App", "t");
            var net = factory.Create("T1.Diag.Net", "t");
            try
            {
                // Functional logging is off at this point, so this call writes nothing, which is
                // why the final assertion finds a single Diagnostic line.
                app.Functional("off {0}", 1);
                Assert.False(app.IsDiagnosticEnabled(100));

                DiagnosticEvaluator.SetEnableFunctional("T1.Diag.App", true);
                // Logged with id 100; the four-item list is written as its first three items plus
                // a count of the rest.
                app.Functional("items {0}", new List<int> { 1, 2, 3, 4 });
                // Enabling functional output for the app leaves 101 off and does not affect the
                // net module.
                Assert.False(app.IsDiagnosticEnabled(101));
                Assert.False(net.IsDiagnosticEnabled(100));

                DiagnosticEvaluator.SetDiagLevel("T1.Diag.App", 101, true);
                Assert.True(app.IsDiagnosticEnabled(101));
                // null removes the per-id override, which turns 101 off again.
                DiagnosticEvaluator.SetDiagLevel("T1.Diag.App", 101, null);
                Assert.False(app.IsDiagnosticEnabled(101));

                // A global switch reaches every module, unless the module says otherwise.
                DiagnosticEvaluator.SetEnableVerbose(true);
                DiagnosticEvaluator.SetEnableAll("T1.Diag.App", false);
                Assert.True(net.IsDiagnosticEnabled(102));
                Assert.False(app.IsDiagnosticEnabled(102));

                // ResetDiagLevels clears both the global switch and the per-module settings.
                DiagnosticEvaluator.ResetDiagLevels();
                Assert.False(net.IsDiagnosticEnabled(102));
                Assert.False(app.IsDiagnosticEnabled(100));
                Assert.Equal(new[] { "T1.Diag.App Diagnostic 100 items [1, 2, 3, <1 more items>]" }, log.Lines.Where(l => l.Contains("Diagnostic")));
            }
            finally
            {
                // The switches are process-wide, so they are cleared even when an assertion fails.
                DiagnosticEvaluator.ResetDiagLevels();
            }
        }

        [Fact]
        public void ModuleDefinitionsGiveDefaultLevelsAndInheritBelowTheirRange()
        {
            // A temporary folder holds the two definition files, and one file refers to the other
            // by full path.
            var folder = Directory.CreateTempSubdirectory("t1log").FullName;
            try
            {
                var basePath = Path.Combine(folder, "T1Base.xml");
                File.WriteAllText(basePath,
                    "<logging module='T1Base' firstId='100' lastId='199'><diagnostic id='150' name='b' defaultEnabled='true'/></logging>");
                var modulePath = Path.Combine(folder, "T1Module.xml");
                // The module extends the base by file path; 201 is on by default, and 202, which
                // has no defaultEnabled, is off.
                File.WriteAllText(modulePath,
                    $"<logging module='T1Module' extends='{basePath}' firstId='200' lastId='299'>" +
                    "<diagnostic id='201' name='on' defaultEnabled='true'/><diagnostic id='202' name='off'/></logging>");

                // The module is named by its definition file's path, and SetDiagLevel below uses
                // the same path.
                var log = LogContextFactory.ForRoot(new RecordingLogService()).Create(modulePath, "t");

                Assert.True(log.IsDiagnosticEnabled(201));
                Assert.False(log.IsDiagnosticEnabled(202));
                // 150 lies below the module's own range, so it takes the base module's default.
                Assert.True(log.IsDiagnosticEnabled(150));
                DiagnosticEvaluator.SetDiagLevel(modulePath, 201, false);
                Assert.False(log.IsDiagnosticEnabled(201));
            }
            finally
            {
                DiagnosticEvaluator.ResetDiagLevels();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Keeps a strong reference to the registered sink for the rest of the process, so the
        /// collection below cannot remove it.
        /// </summary>
        private static ILogService _globalSink;

        /// <summary>
        /// Not inlined, so the factory and context created inside stay out of the test method's
        /// frame while GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogThroughTheGlobalSink(string module)
        {
            // ForRoot() without a service writes to the globally registered sink.
            using (var log = LogContextFactory.ForRoot().Create(module, "t"))
                log.LogWarning(3, new Dictionary<string, object>());
        }

        [Fact]
        public void RegisteredServiceIsTheGlobalSinkForFactoriesWithoutOne()
        {
            var one = new RecordingLogService();
            var two = new RecordingLogService();
            // Combining two services with Null yields a CompositeLogService.
            _globalSink = LogService.Combine(one, two, LogService.Null);
            Assert.IsType<CompositeLogService>(_globalSink);

            // The first registration in the process wins.
            Assert.True(LogService.TrySet(_globalSink));
            // A later TrySet returns false and leaves the first sink in place.
            Assert.False(LogService.TrySet(new RecordingLogService()));

            LogThroughTheGlobalSink("T1.Global.A");
            // The sink is held weakly, but it must last as long as its owner keeps it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            LogThroughTheGlobalSink("T1.Global.B");

            // Each Warning line ends in a space because the message has no parameters to join.
            var expected = new[] { "root T1.Global.A/t", "T1.Global.A Warning 3 ", "end T1.Global.A", "root T1.Global.B/t", "T1.Global.B Warning 3 ", "end T1.Global.B" };
            Assert.Equal(expected, one.Lines);
            Assert.Equal(expected, two.Lines);
        }
    }
}
