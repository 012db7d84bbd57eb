/*
 * Drives the descriptor-based WebApiClient of MiroNor.Common.Net.Http.Client against the same
 * ItemsServer contract. An invocation can be unwrapped with GetResponseAsync to its content, or
 * awaited directly so that IsFaulted and FaultInfo can be read. The second test registers an
 * IResponseProcessor for 401 that puts a bearer header on the outgoing request and returns Retry;
 * the call then succeeds, which shows the request was sent again.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using MiroNor.Common.Net.Http.Client;
using Xunit;

namespace MiroNor.Tests.Net
{
    /// <summary>The descriptor-based client family (MiroNor.Common.Net.Http.Client) against the same served contract.</summary>
    public class SecondClientFamilyTests : IClassFixture<ItemsServer>
    {
        private readonly ItemsServer _server;

        public SecondClientFamilyTests(ItemsServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task InvokesTheContractAndReadsFaults()
        {
            // The relative path "1.0/items" is resolved against the base address with Uri rather
            // than joined as a string.
            var client = new WebApiClient().WithAddress(new Uri(_server.Host.BaseAddress, "1.0/items").AbsoluteUri);

            var item = await client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 2, "de")).GetResponseAsync();
            var name = await client.InvokeAsync<IItemsContract, string>(c => c.GetNameAsync("books", 3)).GetResponseAsync();
            // The call is awaited without GetResponseAsync, so the fault details stay readable on
            // the result.
            var missing = await client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 9, "de"));

            Assert.Equal(("Emma", "de"), (item.Name, item.Lang));
            Assert.Equal("Dracula", name);
            Assert.True(missing.IsFaulted);
            Assert.Equal(HttpStatusCode.NotFound, missing.FaultInfo.StatusCode);
            // FaultInfo carries the server-side exception type name and message as well as the
            // status.
            Assert.Equal(("KeyNotFoundException", "No item books/9."), (missing.FaultInfo.Error, missing.FaultInfo.Message));
        }

        [Fact]
        public async Task RetryFromAResponseProcessorSendsTheRequestAgain()
        {
            var client = new WebApiClient().WithAddress(new Uri(_server.Host.BaseAddress, "1.0/items").AbsoluteUri);
            client.AddResponseBehavior(HttpStatusCode.Unauthorized, new RenewProcessor());

            var secret = await client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("secret", 1, "de")).GetResponseAsync();

            Assert.Equal("Plans", secret.Name);
        }

        private sealed class RenewProcessor : IResponseProcessor
        {
            public ProcessorOrder Order => ProcessorOrder.Normal;

            public Task<ResponseProcessorAction> ProcessAsync(IClientOperationContext operationContext)
            {
                // The header is set on the context's outgoing request, and the test expects the
                // retried send to carry it.
                operationContext.OutgoingRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "open");
                return Task.FromResult(ResponseProcessorAction.Retry);
            }
        }
    }
}
