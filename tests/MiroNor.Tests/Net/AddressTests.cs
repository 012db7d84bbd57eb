/*
 * Checks how IPSubnetAddress parses subnets and tests whether they contain addresses. Also checks
 * how ValueBasedPublicUriHelper maps addresses of a local server to its public proxy address.
 */
using System;
using System.Net;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Utility;
using Xunit;

namespace MiroNor.Tests.Net
{
    /// <summary>IP subnets (CIDR) and public addresses behind a proxy.</summary>
    public class AddressTests
    {
        [Theory]
        [InlineData("10.1.0.0/16", "10.1.200.3", true)]
        [InlineData("10.1.0.0/16", "10.2.0.1", false)]
        [InlineData("192.168.1.77/28", "192.168.1.79", true)]
        [InlineData("192.168.1.77/28", "192.168.1.80", false)]
        [InlineData("192.168.1.5", "192.168.1.5", true)]
        [InlineData("192.168.1.5", "192.168.1.6", false)]
        [InlineData("fe80::/10", "fe80::1:2", true)]
        [InlineData("fe80::/10", "fec0::1", false)]
        [InlineData("10.0.0.0/8", "::ffff:10.0.0.1", false)]
        public void SubnetContainsTheAddressesOfItsNetwork(string subnet, string address, bool contained)
        {
            Assert.Equal(contained, IPSubnetAddress.Parse(subnet).Contains(IPAddress.Parse(address)));
        }

        [Fact]
        public void SubnetIsTheMaskedNetworkAddressAndBadInputIsRefused()
        {
            // The 20-bit mask keeps only the top four bits of the third octet, which are 0 for 1,
            // and clears the last octet, so the network becomes 192.168.0.0.
            var subnet = IPSubnetAddress.Parse("192.168.1.77/20");

            Assert.Equal(("192.168.0.0", 20), (subnet.ToString(), subnet.NetworkBits));
            // A non-numeric prefix length or a host name makes TryParse return false, while Parse
            // throws ArgumentException.
            Assert.False(IPSubnetAddress.TryParse("10.0.0.0/abc", out _));
            Assert.False(IPSubnetAddress.TryParse("intranet/8", out _));
            Assert.Throws<ArgumentException>(() => IPSubnetAddress.Parse("gateway"));
        }

        [Theory]
        [InlineData("/api/other", "https://example.com/miroNor/api/other")]
        [InlineData("other?a=1", "https://example.com/miroNor/api/other?a=1")]
        [InlineData("~/signin?u=1", "https://example.com/miroNor/signin?u=1")]
        [InlineData("http://localhost:8731/api/x", "https://example.com/miroNor/api/x")]
        [InlineData("https://other.org/a", null)]
        public void AddressesOfTheLocalServerAreRewrittenToThePublicOne(string target, string expected)
        {
            // The public and local URIs share the /api/items?x=1 tail, so the local root maps to
            // the public one under /miroNor/. A target on any other host is returned unchanged.
            var helper = ValueBasedPublicUriHelper.For(
                new Uri("https://example.com/miroNor/api/items?x=1"), new Uri("http://localhost:8731/api/items?x=1"), null);

            var rewritten = helper.NeedsRewrite(new Uri(target, UriKind.RelativeOrAbsolute), out var result);

            Assert.Equal(expected != null, rewritten);
            Assert.Equal(expected ?? target, result.ToString());
        }

        [Fact]
        public void NothingIsRewrittenWithoutAProxy()
        {
            var local = new Uri("http://localhost:8731/api/items");
            // Identical public and local URIs give no rewrite, even for a target on the local
            // host.
            var helper = ValueBasedPublicUriHelper.For(local, local, null);

            Assert.False(helper.NeedsRewrite(new Uri("http://localhost:8731/api/x"), out var result));
            Assert.Equal("http://localhost:8731/api/x", result.ToString());
        }
    }
}
