/*
 * Media types used for content negotiation, where Unspecified is the default value 0.
 */
namespace MiroNor.Common.Net.Http
{
    public enum MediaType
    {
        Unspecified = default,
        ApplicationJson,
        ApplicationXml,
        ApplicationOctetStream,
        ApplicationFormUrlEncoded,

        // Short names some callers use.
        Json = ApplicationJson,
        Binary = ApplicationOctetStream,
        FormUrlEncoded = ApplicationFormUrlEncoded
    }
}
