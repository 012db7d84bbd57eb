/*
 * Implements a log context for tests that writes messages to the console and reports them through
 * events. A context created by NewRoot is its own root; children made by CreateChild or the
 * factory interface keep a reference to that root. The root holds the console flag, the set of
 * enabled diagnostic ids and the event handlers, while each context keeps its own last message and
 * last diagnostic. Errors, warnings and events are always reported, and diagnostics only when
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace MiroNor.Common.Log
{
    public sealed class TestLogContext : ILogContext, IDisposable, ILogContextFactory
    {
        public sealed class ParameterizedMessageEventArgs : EventArgs
        {
            public MessageType Type { get; internal set; }
            public int Id { get; internal set; }
            public IReadOnlyDictionary<string, object> Parameters { get; internal set; }
        }

        public sealed class DiagnosticMessageEventArgs : EventArgs
        {
            public int Id { get; internal set; }
            public string Format { get; internal set; }
            public object[] Arguments { get; internal set; }
        }

        /// <summary>
        /// Only handlers on the root are invoked, with the logging context as sender; handlers
        /// added to a child context are never raised.
        /// </summary>
        public event EventHandler<ParameterizedMessageEventArgs> OnMessage;
        public event EventHandler<DiagnosticMessageEventArgs> OnDiagnostic;

        public static TestLogContext NewRoot(string title)
        {
            return new TestLogContext(title);
        }

        private readonly TestLogContext _root;
        /// <summary>
        /// Stored per context but only the root's set is read; an empty set enables every
        /// diagnostic id.
        /// </summary>
        private readonly HashSet<int> _enabledDiagnosticLevels = new HashSet<int>();
        private readonly Guid _id = Guid.NewGuid();
        private bool _outputToConsole;
        private readonly string _title;

        /// <summary>
        /// Set by the context that logged, not by the root, so a test must read it from the same
        /// context it logged through.
        /// </summary>
        public ParameterizedMessageEventArgs LastMessage;
        public DiagnosticMessageEventArgs LastDiagnostic;
        
        /// <summary>
        /// Reads and writes the root's flag, so all contexts in a tree share one setting.
        /// </summary>
        public bool OutputToConsole
        {
            get { return _root._outputToConsole; }
            set { _root._outputToConsole = value; }
        }

        public string Title => _title;

        private TestLogContext(string title, TestLogContext parent = null)
        {
            _root = parent == null ? this : parent._root;
            _title = title;

            // Must come after _root is assigned, because the setter writes through _root.
            OutputToConsole = true;
        }

        Guid ILogContext.Id => _id;

        /// <summary>
        /// Module is ignored; the child takes only the title and shares this context's root.
        /// </summary>
        ILogContext ILogContext.CreateChild(string module, string title)
        {
            return new TestLogContext(title, this);
        }

        ILogContextFactory ILogContext.ChildFactory => this;

        /// <summary>
        /// Renders parameters as "{\n\tkey=value\n}", for example "{\n\tuser=bob\n}".
        /// </summary>
        private string ParametersToString(IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var str = new StringBuilder();
            str.Append("{\n");
            foreach (var param in parameters)
            {
                str.AppendFormat("\t{0}={1}\n", param.Key, param.Value);
            }
            str.Append("}");
            return str.ToString();
        }

        void ILogContext.LogError(int messageId, IDictionary<string, object> parameters)
        {
            if (OutputToConsole)
            {
                Console.WriteLine("Error {0}", messageId);
                Console.WriteLine(ParametersToString(parameters));
            }
            // ReadOnlyDictionary wraps the caller's dictionary without copying, so later changes
            // to it show up in the event args.
            NotifyMessage(new ParameterizedMessageEventArgs
            {
                Id = messageId,
                Type = MessageType.Error,
                Parameters = new ReadOnlyDictionary<string, object>(parameters)
            });
        }

        void ILogContext.LogWarning(int messageId, IDictionary<string, object> parameters)
        {
            if (OutputToConsole)
            {
                Console.WriteLine("Warning {0}", messageId);
                Console.WriteLine(ParametersToString(parameters));
            }
            NotifyMessage(new ParameterizedMessageEventArgs
            {
                Id = messageId,
                Type = MessageType.Warning,
                Parameters = new ReadOnlyDictionary<string, object>(parameters)
            });
        }

        void ILogContext.LogEvent(int messageId, IDictionary<string, object> parameters)
        {
            if (OutputToConsole)
            {
                Console.WriteLine("Event {0}", messageId);
                Console.WriteLine(ParametersToString(parameters));
            }
            NotifyMessage(new ParameterizedMessageEventArgs
            {
                Id = messageId,
                Type = MessageType.Event,
                Parameters = new ReadOnlyDictionary<string, object>(parameters)
            });
        }

        /// <summary>
        /// A disabled id returns before any output, so no console line, event or LastDiagnostic is
        /// produced. The format string is applied only for console output; the event gets the raw
        /// format and arguments.
        /// </summary>
        void ILogContext.LogDiagnostics(int messageId, string format, params object[] data)
        {
            if (!((ILogContext)this).IsDiagnosticEnabled(messageId))
                return;
            if (OutputToConsole)
            {
                string formatted = string.Format(format, data);
                Console.WriteLine("{0} - {1}", _title, formatted);
            }
            NotifyDiagnostic(new DiagnosticMessageEventArgs
            {
                Id = messageId,
                Format = format,
                Arguments = data
            });
        }

        /// <summary>
        /// True when the root's set is empty or contains messageId.
        /// </summary>
        bool ILogContext.IsDiagnosticEnabled(int messageId)
        {
            return _root._enabledDiagnosticLevels.Count == 0 ||
                   _root._enabledDiagnosticLevels.Contains(messageId);
        }

        /// <summary>
        /// No-op: test contexts do not track links.
        /// </summary>
        void ILogContext.LinkTo(Guid contextTo)
        {
        }

        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Records the message on this context, then raises the root's handlers with this context
        /// as sender.
        /// </summary>
        private void NotifyMessage(ParameterizedMessageEventArgs evArgs)
        {
            LastMessage = evArgs;
            var handlers = _root.OnMessage;
            if (handlers != null)
                handlers(this, evArgs);
        }

        private void NotifyDiagnostic(DiagnosticMessageEventArgs evArgs)
        {
            LastDiagnostic = evArgs;
            var handlers = _root.OnDiagnostic;
            if (handlers != null)
                handlers(this, evArgs);
        }

        /// <summary>
        /// Same as CreateChild: a child of this context sharing its root.
        /// </summary>
        ILogContext ILogContextFactory.Create(string module, string title)
        {
            return new TestLogContext(title, this);
        }
    }
}
