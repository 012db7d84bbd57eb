namespace MiroNor.Common.Net.WebSocket
{
    /// <summary>
    /// A web socket client that receives and sends the same kind of data.
    /// </summary>
    public interface IWebSocketClient<TData> : IWebSocketClient<TData, TData>
    {
    }
}
