namespace MiroNor.Common.Net.Http
{
    public enum MediaType
    {
        Unspecified = default,
        ApplicationJson,
        ApplicationXml,
        ApplicationOctetStream,
        ApplicationFormUrlEncoded
    }
}
