/*
 * Accepts TCP connections and turns each non-blank line a peer sends into a notification for the
 * NotificationReceived handlers. Start binds the listener under _sync and launches an accept loop;
 * each accepted client gets its own read loop, so several peers are read at once. One cancellation
 * token is shared by the accept loop and all read loops of a run, so Stop ends them together.
 * State goes Closed, Opening, then Open, or Failed when the bind fails, and back to Closed on
 * Stop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Log;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// Listens on TCP <see cref="ISettings.CommunicationPort"/> of all the device's interfaces (the MessageCentre connects
    /// to the port the device registration advertises) and takes each line a peer writes as one raw message.
    /// </summary>
    public sealed class SocketNotificationReceiver : ISocketNotificationReceiver
    {
        private const string LogPrefix = nameof(SocketNotificationReceiver);

        private readonly ILogging _logging;
        private readonly ISettings _settings;
        private readonly object _sync = new object();

        /// <summary>
        /// Null while not listening, which includes after a failed bind, so Start tries to bind
        /// again.
        /// </summary>
        private TcpListener _listener;
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// The port actually bound: with CommunicationPort 0 the system picks a free port, read
        /// back from LocalEndpoint.
        /// </summary>
        private int _boundPort;

        public SocketNotificationReceiver([NotNull] ILogging logging, [NotNull] ISettings settings)
        {
            _logging = logging;
            _settings = settings;
        }

        public event Func<INotification, Task> NotificationReceived;

        /// <summary>
        /// The port listened on while open, otherwise the configured one.
        /// </summary>
        public int Port => State == SocketState.Open ? _boundPort : _settings.CommunicationPort;

        public SocketState State { get; private set; } = SocketState.Closed;

        public void Start()
        {
            lock (_sync)
            {
                if (_listener != null)
                    return;

                State = SocketState.Opening;
                var listener = new TcpListener(IPAddress.Any, _settings.CommunicationPort);
                try
                {
                    listener.Start();
                }
                catch (SocketException e)
                {
                    State = SocketState.Failed;
                    _logging.Diagnostic($"{LogPrefix} cannot listen on port '{_settings.CommunicationPort}': {e.Message}");
                    return;
                }

                _listener = listener;
                _boundPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                _cancellation = new CancellationTokenSource();
                State = SocketState.Open;
                _logging.Diagnostic($"{LogPrefix} listens on port '{_boundPort}'");
                // Not awaited: the loop runs on its own until cancellation or a listener error.
                AcceptAsync(listener, _cancellation.Token);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                // Cancelling first ends the accept loop and every open read loop; a read loop
                // ended this way logs its cancellation as a closed connection.
                _cancellation?.Cancel();
                _listener?.Stop();
                _listener = null;
                _cancellation = null;
                State = SocketState.Closed;
            }
            _logging.Diagnostic($"{LogPrefix} stopped");
        }

        private async void AcceptAsync(TcpListener listener, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    // Cancellation, a stopped listener or a socket error ends the loop quietly.
                    // Each accepted client is read without waiting, so the next accept starts at
                    // once.
                    client = await listener.AcceptTcpClientAsync(cancellation);
                }
                catch (Exception e) when (e is OperationCanceledException || e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
                ReadAsync(client, cancellation);
            }
        }

        private async void ReadAsync(TcpClient client, CancellationToken cancellation)
        {
            try
            {
                // The client and the reader are both disposed when the peer closes (ReadLineAsync
                // returns null), on cancellation or on an error.
                using (client)
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(cancellation)) != null)
                    {
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // A line such as N007A'Accept' gives a notification; a line outside the
                        // raw format gives null and is only logged.
                        var notification = Notification.New(line, GetType().Name);
                        if (notification == null)
                        {
                            _logging.Diagnostic($"{LogPrefix} ignores the message '{line}'");
                            continue;
                        }
                        // Awaited, so the lines of one connection are handed over in order, and
                        // the next line is read only after every handler has finished.
                        await NotificationReceived.RaiseAsync(notification, _logging, LogPrefix);
                    }
                }
            }
            catch (Exception e)
            {
                _logging.Diagnostic($"{LogPrefix} connection closed: {e.Message}");
            }
        }
    }
}
