/*
 * Extension method For wraps an IWebClient in a new private IWebClientOperations implementation
 * that holds that client, creating a fresh wrapper on each call.
 */
namespace MiroNor.Common.Net.Http.Client
{
    public static partial class WebClientOperations
    {
        public static IWebClientOperations For(this IWebClient @this)
        {
            return new WebClientOperationsImpl(@this);
        }

        private sealed partial class WebClientOperationsImpl : IWebClientOperations
        {
            private readonly IWebClient _client;

            public WebClientOperationsImpl(IWebClient client)
            {
                _client = client;
            }
        }
    }
}
