/*
 * Covers the UI library's setup object and its markdown renderer. The first test puts a recording
 * HttpMessageHandler behind a WebApiClient, lets Setup register its services and initialize, then
 * checks that each request carries the current UI culture as Accept-Language. The second test
 * swaps the static MarkdownStyle.Default and checks the generated HTML and CSS. Both change
 * ambient state (CurrentUICulture, MarkdownStyle.Default) and restore it in finally blocks, so
 * later tests see the original values.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Net.Http;
using MiroNor.UI.Common.Markdown;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class MarkdownAndSetupTests
    {
        /// <summary>
        /// The handler never touches the network: it stores the request and answers 204 No Content
        /// with RequestMessage set.
        /// </summary>
        private sealed class RecordingHandler : HttpMessageHandler
        {
            /// <summary>
            /// Each send overwrites Last, so assertions read the most recent request.
            /// </summary>
            public HttpRequestMessage Last;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Last = request;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent) { RequestMessage = request });
            }
        }

        [Fact]
        public async Task SetupRegistersTheUiServicesAndSendsTheUiLanguage()
        {
            var handler = new RecordingHandler();
            var client = new WebApiClient(handler);
            // The locator starts with only the web client; Setup is expected to register
            // everything else.
            var locator = new SimpleServiceLocator().Register<IWebApiClient>(client);
            var setup = MiroNor.UI.Common.Application.Setup;
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                await setup.RegisterServices(locator);
                // Every type listed in RequiredServices must be resolvable after registration.
                Assert.All(setup.RequiredServices, type => Assert.True(locator.Supports(type)));
                Assert.NotNull(locator.GetService<IMarkdownRenderer>().Instance);
                // Initialize runs after RegisterServices, against the same locator.
                await setup.Initialize(locator);

                CultureInfo.CurrentUICulture = new CultureInfo("de-CH");
                await client.GetAsync<string>("http://localhost/first");
                // The culture is set before the request, and exactly one Accept-Language value,
                // the culture name, is expected.
                Assert.Equal("de-CH", handler.Last.Headers.AcceptLanguage.Single().Value);

                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                await client.GetAsync<string>("http://localhost/second");
                Assert.Equal("fr-FR", handler.Last.Headers.AcceptLanguage.Single().Value); // the language follows the UI
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void RendererTurnsMarkdownIntoHtmlStyledByTheGivenStyleAndTheDefault()
        {
            var renderer = new MarkdownRenderer();
            var saved = MarkdownStyle.Default;
            // The default supplies colour, accent and font size. The per-call style below
            // overrides Color and adds a bold font.
            MarkdownStyle.Default = new MarkdownStyle { Color = "#111", AccentColor = "#00f", FontSize = "14px" };
            try
            {
                var style = new MarkdownStyle
                {
                    Color = "#222",
                    BoldFont = new MarkdownStyle.FontFamily { Name = "Main Bold", FontFace = new MarkdownStyle.FontFace { FontFamily = "Main Bold", Src = "url('b.otf')" } }
                };
                var html = renderer.RenderToHtmlDocument("# Title\n\nSome **bold** [link](http://x/)", style);

                Assert.Contains("<h1>Title</h1>", html);
                Assert.Contains("<strong>bold</strong>", html);
                // BoldFont's FontFace becomes an @font-face rule with the family name quoted.
                Assert.Contains("@font-face { font-family: 'Main Bold'; src: url('b.otf'); }", html);
                Assert.Contains("body { color: #222; font-size: 14px; }", html); // unset in the style: from the default
                // Bold elements use the bold family and have font-weight reset to normal.
                Assert.Contains("strong, b { font-family: 'Main Bold'; font-weight: normal; }", html);
                // The style leaves AccentColor unset, so links take the default's accent colour.
                Assert.Contains("a { color: #00f; }", html);
            }
            finally
            {
                MarkdownStyle.Default = saved;
            }
        }
    }
}
