namespace MiroNor.Common.Net.Http.Client
{
    /// <summary>
    /// A web client that also invokes service contract operations (see <see cref="WebApiClient" />).
    /// </summary>
    public interface IWebApiClient : IWebClient, IWebApiClientOperations
    {
    }
}
