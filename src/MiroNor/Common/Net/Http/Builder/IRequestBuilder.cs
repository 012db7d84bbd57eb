/*
 * Builds the outgoing HTTP request for one operation from a base URI, call arguments and a request
 * content type.
 */
namespace MiroNor.Common.Net.Http.Builder
{
    using System.Net.Http;
    using System.Threading.Tasks;

    using MiroNor.Common.Annotations;

    public interface IRequestBuilder
    {
        [NotNull]
        Task<HttpRequestMessage> BuildRequestAsync([NotNull] string baseUri, [CanBeNull] object[] parameters, MediaType requestContentType = MediaType.ApplicationJson);
    }
}
