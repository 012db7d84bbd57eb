using System;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// Base of the attributes that describe exported APIs (versions, routes, security, documentation).
    /// </summary>
    public abstract class ApiMetadataAttribute : Attribute
    {
    }
}
