/*
 * Keeps one socket connection open to a URI, exchanges serialized messages on it and reconnects
 * after a drop. Connecting opens a socket from the factory, then waits until the server sends a
 * ConnectionInfo message, or fails if it sends an ExceptionInfo. Both messages arrive through
 * OnMessageReceived, which also passes other payloads to subscribers and acknowledges them. The
 * current socket lives in _webSocket and is swapped with Interlocked, so close, reconnect and open
 * each work on their own instance. A null _connectionUri tells the reconnect loop that CloseAsync
 * was called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Net.WebSocket
{
	public class WebSocketClient<TDataIn, TDataOut> : IWebSocketClient<TDataIn, TDataOut>
	{
		private IWebSocket                    _webSocket;
		private Uri                           _connectionUri;

		private readonly IClock                               _clock;
		/// <summary>
		/// Kept only so StartAsync can tell whether the caller chose ReconnectAttempts; _options
		/// holds the values with defaults filled in.
		/// </summary>
		private readonly WebSocketClientOptions               _suppliedOptions;
		private readonly WebSocketClientOptions               _options;
		private readonly Func<IWebSocket>                     _webSocketFactory;
		/// <summary>
		/// A set, so subscribing the same delegate twice registers it once and runs it once per
		/// message.
		/// </summary>
		private readonly HashSet<Func<IWebSocketClient, TDataIn, Task>> _messageReceivedHandlers   = new HashSet<Func<IWebSocketClient, TDataIn, Task>>();
		private readonly DelegateQueue                        _messageReceivedPipeline = new DelegateQueue();

		public WebSocketClient([NotNull] Func<IWebSocket> webSocketFactory, [NotNull] IClock clock, [NotNull] WebSocketClientOptions options = null)
		{
			_webSocketFactory = webSocketFactory ?? throw new ArgumentNullException(nameof(webSocketFactory));
			_clock            = clock ?? throw new ArgumentNullException(nameof(clock));

			_suppliedOptions = options;
			// Missing or non-positive values fall back to defaults: null options give a 5 s
			// timeout, 3 attempts, a 5 s interval, XML and a fresh session id.
			_options         = new WebSocketClientOptions
			{
				ConnectionTimeout  = options?.ConnectionTimeout  > TimeSpan.Zero ? options.ConnectionTimeout : TimeSpan.FromSeconds(5),
				ReconnectAttempts  = options?.ReconnectAttempts  > 0             ? options.ReconnectAttempts : 3,
				ReconnectInterval  = options?.ReconnectInterval  > TimeSpan.Zero ? options.ReconnectInterval : TimeSpan.FromSeconds(5),
				MessageFormat      = options?.MessageFormat      ?? WebMessageFormat.Xml,
				GetAccessTokenAsync = options?.GetAccessTokenAsync,
				SessionId          = options?.SessionId          ?? Guid.NewGuid(),
			};
		}

		public event Func<IWebSocketClient, TDataIn, Task> MessageReceived
		{
			add    => _messageReceivedHandlers.Add(value);
			remove => _messageReceivedHandlers.Remove(value);
		}

		public event Action<IWebSocketClient, ExceptionInfo> ExceptionReceived;

		public event Action<IWebSocketClient, byte[]> InvalidDataReceived;

		public event Action<IWebSocketClient, ConnectionInfo> ConnectionUpdated;

		public bool IsOpen => _webSocket?.IsOpen ?? false;

		/// <summary>
		/// Waits for connection allowing detecting WebSocketException
		/// </summary>
		public async Task StartAsync([NotNull] Uri uri, CancellationToken cancellation)
		{
			// Without a positive count from the caller, later automatic reconnects retry without
			// limit, because ReconnectAsync never decrements int.MaxValue. Options with
			// ReconnectAttempts = 0 become unlimited here, but stay at 3 when only ConnectAsync is
			// used.
			if (!(_suppliedOptions?.ReconnectAttempts > 0))
				_options.ReconnectAttempts = int.MaxValue;
			
			// Retries the whole connect, waiting ReconnectInterval between tries, until one
			// succeeds or the token is cancelled; failures are reported through ExceptionReceived
			// instead of being thrown.
			while (!cancellation.IsCancellationRequested)
			{
				try
				{
					await ConnectAsync(uri, cancellation);
					return;
				}
				catch (OperationCanceledException)
				{
					// continue
					if (cancellation.IsCancellationRequested)
						break;
				}
				catch (WebSocketException wsex)
				{
					ExceptionReceived?.Invoke(this, new ExceptionInfo
					{
						ErrorMessage = wsex.Message, 
						StatusCode = wsex.StatusCode, 
						Timestamp = _clock.UtcNow
					});
				}
				catch (Exception ex)
				{
					ExceptionReceived?.Invoke(this, new ExceptionInfo
					{
						ErrorMessage = ex.Message, 
						StatusCode = System.Net.HttpStatusCode.InternalServerError, 
						Timestamp = _clock.UtcNow
					});
				}
				
				//так и не подключились попытаемся еще раз
				try
				{
					await _clock.SleepAsync(_options.ReconnectInterval, cancellation);
				}
				catch (OperationCanceledException)
				{
					// exit
					break;
				}
			}
		}

		/// <summary>
		/// Попытка установки соединения - может сработать после грейс период - и не быть откытем - чтобы этого не было использовать StartAsync где реализованы повторные попытки подключиться
		/// </summary>
		public Task<ConnectionInfo> ConnectAsync(Uri uri, CancellationToken cancellationToken)
		{
			// An already open socket returns ReConnected at once and leaves the stored URI
			// unchanged.
			if (_webSocket?.IsOpen ?? false)
				return Task.FromResult(new ConnectionInfo { SessionState = SessionState.ReConnected	});
			
			_connectionUri = uri ?? throw new ArgumentNullException(nameof(uri));
			return ConnectAsync(cancellationToken);
		}

		private async Task<ConnectionInfo> ConnectAsync(CancellationToken cancellationToken)
		{
			if (_webSocket?.IsOpen ?? false)
				return new ConnectionInfo { SessionState = SessionState.ReConnected };

			// Completed by whichever comes first: the server's ConnectionInfo, an ExceptionInfo,
			// or cancellation of the token.
			var      connectionInfo = TcsEx<ConnectionInfo>.Asynchronous;
			using (cancellationToken.Register(() => connectionInfo.TrySetCanceled()))
			{
				void ExceptionAction(IWebSocketClient sender, ExceptionInfo exInfo)
				{
					// The close runs before the fault, so the caller sees the error with the
					// socket already released. The status code in the WebSocketException lets
					// ReconnectAsync stop on 401 or 403.
					CloseAsync().ContinueWith(_ => connectionInfo.TrySetException(new WebSocketException(exInfo.StatusCode, exInfo.ErrorMessage)));
				}

				try
				{
					ExceptionReceived += ExceptionAction;
					ConnectionUpdated += Action;
					
					// Opening only brings up the transport; the result waits for the server's
					// ConnectionInfo message.
					await OpenConnectionAsync(cancellationToken);
					
					return await connectionInfo;
				}
				finally
				{
					// Handlers are removed even on failure, so later messages can't complete a
					// source that is already finished.
					ExceptionReceived -= ExceptionAction;
					ConnectionUpdated -= Action;
				}

				void Action(IWebSocketClient sender, ConnectionInfo connInfo)
				{
					connectionInfo.TrySetResult(connInfo);
				}
			}
		}

		public async Task CloseAsync()
		{
			// Swapping in null lets only one concurrent caller close a given socket; later calls
			// return at once.
			var webSocket = Interlocked.Exchange(ref _webSocket, null);
			if (webSocket == null)
				return;

			try
			{
				webSocket.MessageReceived -= OnMessageReceived;
				webSocket.Disconnected    -= OnDisconnected;

				// Clearing the URI makes a running ReconnectAsync return on its next pass instead
				// of reopening.
				_connectionUri            = null;

				await webSocket.CloseAsync(CancellationToken.None);

				webSocket.Dispose();
			}			
			catch
			{
				// ignored
			}
		}

		public async Task SendAsync(TDataOut content)
		{
			// With no socket the content is dropped without error; the Message wrapper stamps it
			// with the clock's current UTC time.
			var webSocket = _webSocket;
			if (webSocket == null)
				return;

			var message = new Message<TDataOut>(_clock.UtcNow, content);

			await webSocket.SendAsync(message.Serialize(_options.MessageFormat), CancellationToken.None);
		}
		
		/// <summary>
		/// Sends the acknowledgement for a received payload over the current socket, and does
		/// nothing when there is none.
		/// </summary>
		private Task ConfirmAsync(AcknowledgeMessage message)
		{
			var webSocket = _webSocket;
			if (webSocket == null)
				return Task.CompletedTask;

			return webSocket.SendAsync(message.Serialize(_options.MessageFormat), CancellationToken.None);
		}

		private void OnMessageReceived(byte[] receivedData)
		{
			if (receivedData.Length == 0)
				return; //empty message received optimize basic implementation
			
			// The base envelope is read first only to learn its Type, which selects the full type
			// to deserialize into.
			if (!receivedData.TryDeserializeMessageBase(_options.MessageFormat, out var messageBase))
			{
				InvalidDataReceived?.Invoke(this, receivedData); 
				return;
			}

			switch (messageBase.Type)
			{
				// Control messages feed outside subscribers and also the completion source waiting
				// in the private ConnectAsync.
				case nameof(ConnectionInfo):
					if (receivedData.TryDeserializeMessage<ConnectionInfo>(_options.MessageFormat, out var connInfo))
						ConnectionUpdated?.Invoke(this, connInfo);
					else
						InvalidDataReceived?.Invoke(this, receivedData);
					break;

				case nameof(ExceptionInfo):
					if (receivedData.TryDeserializeMessage<ExceptionInfo>(_options.MessageFormat, out var exInfo))
						ExceptionReceived?.Invoke(this, exInfo);
					else
						InvalidDataReceived?.Invoke(this, receivedData);
					break;
				
				default:
					if (receivedData.TryDeserializeWithContent<TDataIn>(_options.MessageFormat, out var message))
					{
						// All subscribers run together, and the acknowledgement is sent only after
						// every one completes. If any handler faults, WhenAll throws and no
						// acknowledgement goes out.
						_messageReceivedPipeline.DoAsync(async () =>
						{
							await Task.WhenAll(_messageReceivedHandlers.Select(h => h(this, message.Content)));
							await ConfirmAsync(AcknowledgeMessage.For(message, _clock));
						});
					}
					else
						InvalidDataReceived?.Invoke(this, receivedData);
					break;
			}
		}

		private void OnDisconnected(Exception ex)
		{
			// get off the disconnected task
			ReconnectAsync().Touch();
		}

		private async Task ReconnectAsync()
		{
			var attemptsLeft = _options.ReconnectAttempts;
			// With ReconnectAttempts 3 this tries three times: failures leave 2, then 1, then 0,
			// which breaks. int.MaxValue is never decremented, so it retries forever.
			while (attemptsLeft >= 0)
			{
				try
				{
					if (_connectionUri == null)
						return; // we are already disconnected

					await ConnectAsync(CancellationToken.None); // connection timeout
					return;
				}
				catch (WebSocketException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized || ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
				{
					break;
				}
				catch {
					if (attemptsLeft != int.MaxValue && --attemptsLeft <= 0)
						break;
				}
				await _clock.SleepAsync(_options.ReconnectInterval);
			}
			// Reached whenever retrying stops without success and tells subscribers the session is
			// gone; a CloseAsync during the loop returns earlier without this notice.
			ConnectionUpdated?.Invoke(this, new ConnectionInfo { SessionState = SessionState.None });
		}
		
		private async Task OpenConnectionAsync(CancellationToken externalCancellation)
		{
			// Any earlier socket is detached and disposed first, so its events stop reaching this
			// client.
			SafeDispose(Interlocked.Exchange(ref _webSocket, null));
			var webSocket = _webSocketFactory();
			
			webSocket.MessageReceived += OnMessageReceived;
			_webSocket = webSocket; // messages may arrive before ConnectAsync returns: their acknowledgements go out on it
			try
			{
				// The connection timeout bounds only the transport handshake; a cancellable
				// external token is linked in, so either one aborts it.
				var timeout = new CancellationTokenSource(_options.ConnectionTimeout).Token;
				var cancellation = externalCancellation.CanBeCanceled
					? CancellationTokenSource.CreateLinkedTokenSource(externalCancellation, timeout).Token
					: timeout;
				
				await webSocket.ConnectAsync(_connectionUri, _options, cancellation);
			}
			catch
			{
				// Resets _webSocket only if it still holds this socket, so a newer socket set in
				// the meantime is kept.
				Interlocked.CompareExchange(ref _webSocket, null, webSocket);
				webSocket.MessageReceived -= OnMessageReceived;
				webSocket.Dispose();				
				throw;
			}
			// Disconnected is subscribed only after a successful open, so a failed attempt never
			// starts ReconnectAsync.
			webSocket.Disconnected += OnDisconnected;
			// If another socket replaced this one during the handshake, this one is put back and
			// the other is disposed.
			var previous = Interlocked.Exchange(ref _webSocket, webSocket);
			if (previous != webSocket)
				SafeDispose(previous);
		}

		private void SafeDispose(IWebSocket webSocket)
		{
			if (webSocket == null) 
				return;

			try
			{
				// Handlers come off before Dispose, so nothing the old socket raises afterwards
				// reaches this client.
				webSocket.Disconnected    -= OnDisconnected;
				webSocket.MessageReceived -= OnMessageReceived;
				webSocket.Dispose();
			}			
			catch
			{
				// ignored
			}
		}
		
	}

	/// <summary>
	/// The same client for when incoming and outgoing payloads share one type.
	/// </summary>
	public class WebSocketClient<TData> : WebSocketClient<TData, TData>, IWebSocketClient<TData>
	{
		public WebSocketClient([NotNull] Func<IWebSocket> webSocketFactory, [NotNull] IClock clock, [NotNull] WebSocketClientOptions options = null) 
			: base(webSocketFactory, clock, options)
		{
		}
	}
}
