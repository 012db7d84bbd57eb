/*
 * Tests two WCF client helpers. WcfBindingFactory maps binding names to bindings and rejects names
 * it does not support. A Robust proxy over a WcfChannelLifetime retries a call whose first attempt
 * failed. A local Kestrel endpoint plays a SOAP 1.1 service: it answers the first request with
 * 503, and for later requests it parses the Add envelope and replies with the sum.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MiroNor.Common.Net;
using MiroNor.Common.Proxy;
using Xunit;

namespace MiroNor.Tests.Net
{
    [ServiceContract]
    public interface ICalculator
    {
        [OperationContract]
        int Add(int a, int b);
    }

    /// <summary>WCF client helpers: bindings by name, and a channel lifetime that a robust retrying proxy renews.</summary>
    public class WcfTests
    {
        [Fact]
        public void BindingFactoryCreatesTheSupportedBindings()
        {
            // Every name in SupportedTypes must pass IsSupported and produce a non-null binding.
            Assert.All(WcfBindingFactory.SupportedTypes, type => Assert.True(WcfBindingFactory.IsSupported(type) && WcfBindingFactory.Create(type) != null));
            Assert.IsType<BasicHttpBinding>(WcfBindingFactory.Create("basicHttpBinding"));
            // An unsupported name throws ArgumentOutOfRangeException instead of returning null.
            Assert.Throws<ArgumentOutOfRangeException>(() => WcfBindingFactory.Create("netTcpBinding"));
        }

        [Fact]
        public void RobustProxyRenewsTheChannelAfterACommunicationErrorAndRetries()
        {
            // Counts the requests the endpoint receives; Interlocked keeps the count correct if
            // Kestrel runs handlers on different threads.
            var requests = 0;
            using var server = LocalKestrel.Start(app => app.Map("/calculator", async context =>
            {
                if (Interlocked.Increment(ref requests) == 1)
                {
                    context.Response.StatusCode = 503; // the first call meets a busy server
                    return;
                }

                var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, CancellationToken.None);
                // tempuri.org is WCF's default namespace for a contract without an explicit
                // Namespace, so the request elements and the AddResponse/AddResult reply must use
                // it for the client to read the result.
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", tempuri = "http://tempuri.org/";
                var add = envelope.Descendants(tempuri + "Add").Single();
                // The explicit XElement-to-int casts parse the arguments; for Add(2, 3) the reply
                // carries 5.
                var sum = (int)add.Element(tempuri + "a") + (int)add.Element(tempuri + "b");
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.WriteAsync(new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(tempuri + "AddResponse", new XElement(tempuri + "AddResult", sum))))).ToString());
            }));

            var lifetime = new WcfChannelLifetime<ICalculator>(
                WcfBindingFactory.Create("basicHttpBinding"), new EndpointAddress(new Uri(server.Address(), "/calculator")));
            using var proxy = Robust.New(lifetime).RetryLikeWcfChannel();

            Assert.Equal(5, proxy.Do(calculator => calculator.Add(2, 3)));
            // Exactly two requests means the 503 attempt was retried once on a renewed channel.
            Assert.Equal(2, requests);
        }
    }
}
