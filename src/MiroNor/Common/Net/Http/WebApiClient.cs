/*
 * Supplies the base client with HttpClient instances that all share one message handler, either a
 * default HttpClientHandler or one passed in, and always uses the wrapped body style.
 */
using System;
using System.Net.Http;
using System.ServiceModel.Web;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
  public sealed class WebApiClient : WebApiClientBase
  {
    /// <summary>
    /// Null when the supplied handler is not an HttpClientHandler.
    /// </summary>
    [CanBeNull]
    internal HttpClientHandler MessageHandler => _messageHandler as HttpClientHandler;

    private readonly HttpMessageHandler _messageHandler;

    public WebApiClient(WebMessageFormat messageFormat = WebMessageFormat.Json)
      : base(messageFormat, WebMessageBodyStyle.Wrapped)
    {
      _messageHandler = new HttpClientHandler();
    }

    public WebApiClient([NotNull] HttpMessageHandler messageHandler, WebMessageFormat messageFormat = WebMessageFormat.Json)
      : base(messageFormat, WebMessageBodyStyle.Wrapped)
    {
      // Rejected at construction so that every HttpClient made later has a handler.
      _messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));
    }

    protected override HttpClient CreateHttpClient()
    {
      // Do not dispose, as the handler will, in turn, be reused
      return new HttpClient(_messageHandler, false);
    }
  }
}
