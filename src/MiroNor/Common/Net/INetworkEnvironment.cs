/*
 * Base addresses for this network environment under four names: base, public, local and external.
 */
namespace MiroNor.Common.Net
{
    using System;

    public interface INetworkEnvironment
    {
        Uri BaseAddress { get; }

        Uri PublicBaseAddress { get; }

        Uri LocalBaseAddress { get; }

        Uri ExternalBaseAddress { get; }
    }
}
