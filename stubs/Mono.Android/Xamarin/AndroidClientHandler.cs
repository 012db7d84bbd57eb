// Stand-in for Xamarin.Android.Net.AndroidClientHandler (Mono.Android): the HTTP handler over Android's URL
// connection, here .NET's handler; the connect and read timeouts together bound each exchange.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    /// <summary>An HTTP message handler with connect and read timeouts.</summary>
    public class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromMinutes(2);

        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromHours(24);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // One deadline here; Android times connecting and each read separately.
            timeout.CancelAfter(ConnectTimeout + ReadTimeout);
            return await base.SendAsync(request, timeout.Token);
        }
    }
}
