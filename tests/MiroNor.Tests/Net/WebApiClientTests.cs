/*
 * Runs WebApiClient.InvokeAsync end to end against the shared ItemsServer fixture. Each test
 * builds a call from a lambda over IItemsContract plus request options, then asserts on the whole
 * response (status, headers, exception) or on the content returned by GetResponseAsync. One
 * client, pointed at the fixture's base address, is reused by every test except the cancellation
 * test, which points its own client at a listener that never replies. xUnit shares one fixture
 * instance across the tests of this class through IClassFixture, so fixture state lasts between
 * tests, such as the Store that the POST test writes to.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using Xunit;

namespace MiroNor.Tests.Net
{
    /// <summary>The app's client (WebApiClient.InvokeAsync) against contracts served by RequestDispatcher over HTTP.</summary>
    public class WebApiClientTests : IClassFixture<ItemsServer>
    {
        private readonly ItemsServer _server;
        private readonly IWebApiClient _client;

        public WebApiClientTests(ItemsServer server)
        {
            _server = server;
            // AbsoluteUri gives the fixture's base address as a string, and every test but the
            // cancellation one sends through this single client.
            _client = new WebApiClient().WithAddress(server.Host.BaseAddress.AbsoluteUri);
        }

        [Fact]
        public async Task GetFillsTemplateAndQueryValues()
        {
            // The same lookup is made with and without the third argument, so comparing the two
            // results shows how a null query value is handled.
            var item = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 2, "en"), ItemsServer.Options()).GetResponseAsync();
            var withoutLang = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 2, null), ItemsServer.Options()).GetResponseAsync();

            // Served is expected to be "1.0", the version prefix of this operation, as the version
            // test below also checks.
            Assert.Equal(("books", 2, "Emma", "en", "1.0"), (item.Category, item.Id, item.Name, item.Lang, item.Served));
            Assert.Equal(("Emma", null), (withoutLang.Name, withoutLang.Lang)); // a null query value is left out and arrives as null
        }

        [Fact]
        public async Task PostSendsTheUnusedArgumentAsJsonBody()
        {
            // GetResponseAsync is not called here, so the whole response is kept and its status
            // code can be checked.
            var response = await _client.InvokeAsync<IItemsContract, Item>(c => c.AddAsync("films", new Item { Name = "Alien" }), ItemsServer.Options());

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            Assert.Equal(("films", 1, "Alien"), (response.Content.Category, response.Content.Id, response.Content.Name));
            // The test reads the fixture's Store directly to show the posted item was saved under
            // ("films", 1), the same id the service returned.
            Assert.Equal("Alien", _server.Store[("films", 1)].Name);
        }

        /// <summary>
        /// Each row pairs an input that makes the service throw with the status and message
        /// expected back: a negative id, id 0, and the "secret" category.
        /// </summary>
        [Theory]
        [InlineData(-1, "books", HttpStatusCode.BadRequest, "The id must not be negative.")]
        [InlineData(0, "books", HttpStatusCode.InternalServerError, "The item store is closed.")]
        [InlineData(1, "secret", HttpStatusCode.Unauthorized, "No access to secrets.")]
        public async Task ServiceExceptionComesBackAsErrorResponseInTheResponse(int id, string category, HttpStatusCode status, string message)
        {
            var response = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync(category, id, null), ItemsServer.Options());

            // The failure comes back inside the response rather than as a thrown exception, so the
            // call above is awaited without a try.
            Assert.False(response.IsSucceed);
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(message, response.Exception.Message);
            // Unauthorized is expected as UnauthorizedAccessException. For the other rows the cast
            // throws InvalidCastException, failing the test, unless the exception implements
            // IHasDisplayMessage.
            if (status == HttpStatusCode.Unauthorized)
                Assert.IsType<UnauthorizedAccessException>(response.Exception);
            else
                Assert.Equal(message, ((IHasDisplayMessage)response.Exception).Message);
        }

        [Fact]
        public async Task CancellingTheTokenEndsAnInvocationThatWaitsForTheServer()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0); // takes the connection, never answers
            silent.Start();
            try
            {
                // Port 0 given above is replaced by a free port chosen by the system, which
                // LocalEndpoint reports.
                var client = new WebApiClient().WithAddress($"http://localhost:{((IPEndPoint)silent.LocalEndpoint).Port}/");
                // The token cancels itself 200 ms after creation, while the request is still
                // waiting for an answer that never comes.
                using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));
                var call = client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 1, null), ItemsServer.Options(), cancellation.Token);

                // The 10-second delay bounds the wait, so a call that ignored cancellation fails
                // the assertion instead of hanging the test.
                await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(10)));
                Assert.True(call.IsCanceled);
            }
            finally
            {
                // Stopping the listener in finally releases the port even when an assertion
                // throws.
                silent.Stop();
            }
        }

        [Fact]
        public async Task NotModifiedWhenTheETagMatches()
        {
            var first = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 1, null), ItemsServer.Options());
            // The expected tag is the quoted text "1-Dune", the id and name of book 1.
            Assert.Equal("\"1-Dune\"", first.ResponseHeaders.ETag?.Tag);

            var options = ItemsServer.Options();
            // Sending the tag back in If-None-Match asks the server to answer 304 Not Modified
            // when book 1 is unchanged.
            options.Headers["If-None-Match"] = first.ResponseHeaders.ETag.Tag;
            var second = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 1, null), options);

            // A 304 counts as success, but it carries no body, so Content stays null.
            Assert.True(second.IsSucceed);
            Assert.Equal(HttpStatusCode.NotModified, second.StatusCode);
            Assert.Null(second.Content);
        }

        [Fact]
        public async Task PagingAndFilteringGoAsQueryArgumentsAndDoNotStayInSharedOptions()
        {
            var shared = ItemsServer.Options(); // held by a client for all its calls, as the project's API clients do
            var paging = new OptionalArguments();
            // Skip 1, Take 2 passes over the first book and keeps the next two, so Emma and
            // Dracula are expected.
            paging.Set(new OptionalArguments.Paging { Skip = 1, Take = 2 });
            var filtering = new OptionalArguments();
            filtering.Set(new OptionalArguments.Filtering { FilterField = "Name", FilterPattern = "u" });

            var page = await _client.InvokeAsync<IItemsContract, System.Collections.Generic.IEnumerable<Item>>(c => c.ListAsync("books"), paging.ToRequestOptions(shared)).GetResponseAsync();
            // This call uses the same shared options after the paging call. If Skip 1 had been
            // written into them, Dune would be dropped from this result.
            var filtered = await _client.InvokeAsync<IItemsContract, System.Collections.Generic.IEnumerable<Item>>(c => c.ListAsync("books"), filtering.ToRequestOptions(shared)).GetResponseAsync();

            Assert.Equal(new[] { "Emma", "Dracula" }, page.Select(i => i.Name));
            Assert.Equal(new[] { "Dune", "Dracula" }, filtered.Select(i => i.Name));
        }

        [Fact]
        public async Task MinorVersionOfTheOperationChoosesTheVersionPrefix()
        {
            // GetLatestAsync is expected under the 1.1 prefix and GetAsync under 1.0, so Served
            // shows which prefix each call took.
            var latest = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetLatestAsync("books"), ItemsServer.Options()).GetResponseAsync();
            var item = await _client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 1, null), ItemsServer.Options()).GetResponseAsync();

            Assert.Equal(("Ulysses", "1.1"), (latest.Name, latest.Served));
            Assert.Equal("1.0", item.Served);
        }

        [Fact]
        public async Task StringResultArrivesAsTheString()
        {
            // With string as the result type, the content is expected to be the bare name, Dracula
            // for book 3.
            var name = await _client.InvokeAsync<IItemsContract, string>(c => c.GetNameAsync("books", 3), ItemsServer.Options()).GetResponseAsync();

            Assert.Equal("Dracula", name);
        }

        [Fact]
        public async Task AddressIsKeptWhenUserDataWrapsTheClient()
        {
            // WithUserData returns a client wrapping _client, so the call succeeding at all shows
            // the base address was carried over.
            var client = _client.WithUserData("caller");

            var item = await client.InvokeAsync<IItemsContract, Item>(c => c.GetAsync("books", 4, null), ItemsServer.Options()).GetResponseAsync();

            Assert.Equal("Ulysses", item.Name);
        }
    }
}
