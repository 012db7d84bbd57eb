/*
 * Exercises the WebApiClient from MiroNor.Common.Net.Http against the shared ItemsServer fixture.
 * It covers plain GET, POST, PUT and DELETE by absolute URL, a default If-None-Match header, a
 * client timeout, and request and response behaviours. Each test builds its own client from the
 * base address that the constructor reads once. The two private behaviours stand in for the app's
 * own: one throws during the request stage, and the other sets a bearer header and asks for a
 * retry on 401 unless the request carries user data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using Xunit;

namespace MiroNor.Tests.Net
{
    /// <summary>Plain verbs, default headers, timeout and per-status response behaviours of the app's client.</summary>
    public class PlainVerbsAndBehaviorsTests : IClassFixture<ItemsServer>
    {
        /// <summary>
        /// Absolute URL of the books collection, built from the base address plus
        /// "1.0/items/books"; tests append "/" and an id.
        /// </summary>
        private readonly string _books;
        private readonly string _base;

        public PlainVerbsAndBehaviorsTests(ItemsServer server)
        {
            // The concatenation below assumes that the base address ends in a slash.
            _base = server.Host.BaseAddress.AbsoluteUri;
            _books = _base + "1.0/items/books";
        }

        [Fact]
        public async Task PlainVerbsReachTheServedOperations()
        {
            // No address is set, so each plain verb is given a full URL.
            var client = new WebApiClient();

            var got = await client.GetAsync<Item>(_books + "/1");
            var posted = await client.PostAsync<Item>(_books, new Item { Name = "Walden" });
            var put = await client.PutAsync<Item>(_books + "/5", new Item { Name = "Walden Two" });
            var deleted = await client.DeleteAsync(_books + "/5");
            // Id 5 is deleted twice: the first call succeeds, and the second must come back as a
            // NotFound response with IsSucceed false instead of throwing.
            var deletedAgain = await client.DeleteAsync(_books + "/5");

            Assert.Equal("Dune", got.Content.Name);
            // The tuple compares the Created status and the id the server assigned in one
            // assertion.
            Assert.Equal((HttpStatusCode.Created, 5), (posted.StatusCode, posted.Content.Id));
            Assert.Equal("Walden Two", put.Content.Name);
            Assert.True(deleted.IsSucceed);
            Assert.Equal((false, HttpStatusCode.NotFound), (deletedAgain.IsSucceed, deletedAgain.StatusCode));
        }

        [Fact]
        public async Task DefaultHeadersGoWithEveryRequest()
        {
            // The tag is expected to match the server's current tag for item 1, so the default
            // header turns the GET into a 304.
            var client = new WebApiClient().WithDefaultHeaders(new Dictionary<string, object> { ["If-None-Match"] = "\"1-Dune\"" });

            var response = await client.GetAsync<Item>(_books + "/1");

            Assert.Equal(HttpStatusCode.NotModified, response.StatusCode);
        }

        [Fact]
        public async Task TimeoutEndsASlowRequest()
        {
            // The 200 ms timeout is far shorter than the 10000 delay requested below, and
            // WithAddress gives the contract call its base.
            var client = new WebApiClient().WithAddress(_base).WithTimeout(TimeSpan.FromMilliseconds(200));
            var watch = Stopwatch.StartNew();

            var response = await client.InvokeAsync<IItemsContract, int>(c => c.DelayAsync(10000, default), ItemsServer.Options());

            // The 5 s bound shows that the timeout cut the request short; the timeout surfaces as
            // a 408 response carrying an exception, not as a thrown exception.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
            Assert.Equal(HttpStatusCode.RequestTimeout, response.StatusCode);
            Assert.Contains("Connection timeout", response.Exception.Message);
        }

        [Fact]
        public async Task UnauthorizedBehaviorRenewsAndRetriesUnlessTheCallIsTheAuthorizationsOwn()
        {
            var client = new WebApiClient().WithAddress(_base + "1.0/items");
            client.AddResponseBehavior(HttpStatusCode.Unauthorized, new RenewBehavior());
            var authorizationsOwn = client.WithUserData("authorization"); // as the app's AuthorizationService wraps the client
            // These two calls go through the user-data client and are only awaited; they must
            // complete without throwing, both with and without options.
            await authorizationsOwn.GetAsync<Item>(_books + "/1"); // calls without options
            await authorizationsOwn.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 1, null));

            // The plain client gets a 401 for "secret". RenewBehavior then swaps in bearer options
            // and retries, and the retried call returns the item.
            var secret = await client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("secret", 1, null));
            // The same call through the user-data client makes the behaviour return Continue, so
            // the 401 is handed back as the result.
            var refused = await authorizationsOwn.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("secret", 1, null));

            Assert.Equal("Plans", secret.Content?.Name);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        [Fact]
        public async Task RequestErrorWithoutInnerExceptionComesBackAsErrorResponse()
        {
            var client = new WebApiClient();
            // This request behaviour throws an HttpRequestException with no inner exception before
            // anything is sent.
            client.AddRequestBehavior(new OfflineBehavior());

            var response = await client.GetAsync<Item>(_books + "/1");

            // The client is expected to turn that exception into an unsuccessful 500 response
            // rather than let it escape.
            Assert.Equal((false, HttpStatusCode.InternalServerError), (response.IsSucceed, response.StatusCode));
        }

        private sealed class OfflineBehavior : IWebApiRequestBehavior
        {
            public Task Apply(WebApiRequestContext context) => throw new HttpRequestException("offline");
        }

        /// <summary>Like the app's OAuth behaviour: on 401 it renews the token and retries, but not for the authorization's own calls.</summary>
        private sealed class RenewBehavior : IWebApiResponseBehavior
        {
            public Task<IWebApiBehaviorResponse> Apply<T>(WebApiRequest request, HttpResponseMessage response)
            {
                // A non-null UserData marks the authorization's own calls, which are passed on
                // unchanged.
                if (request.Options.UserData != null)
                    return Task.FromResult(WebApiBehaviorResponse.Continue);

                // The existing options are replaced, not edited, so on the retried request this
                // Authorization header is the only option set here.
                request.Options = new RequestOptions();
                request.Options.Headers["Authorization"] = "Bearer open";
                return Task.FromResult(WebApiBehaviorResponse.Retry);
            }
        }
    }
}
