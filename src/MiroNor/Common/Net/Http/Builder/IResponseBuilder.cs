/*
 * Creates service-side HTTP responses either from an operation's return value or from an
 * exception. The request may be null in both cases.
 */
namespace MiroNor.Common.Net.Http.Builder
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;

    using MiroNor.Common.Annotations;

    public interface IResponseBuilder
    {
        [NotNull]
        Task<HttpResponseMessage> BuildResponseAsync([CanBeNull] object result, [CanBeNull] HttpRequestMessage request);

        [NotNull]
        Task<HttpResponseMessage> BuildErrorResponseAsync([NotNull] Exception error, [CanBeNull] HttpRequestMessage request);
    }
}
