/*
 * Runs the runtime settings and company clients over a WebApiClient whose handler is
 * ConfigurationStandIn's in-process recorder, so no request leaves the process. Clients are built
 * against one API base URI, with or without a bearer Authorization header. The tests compare what
 * anonymous and signed-in callers get, and check the settings hash that drives conditional
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Device;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Configuration.API.Common.Company;
using MiroNor.Configuration.API.Common.Settings;
using Xunit;
using CompanyClient = MiroNor.Configuration.API.Runtime.Company.Client;
using SettingsClient = MiroNor.Configuration.API.Runtime.Settings.Client;

namespace MiroNor.Tests.Configuration
{
    /// <summary>014's settings and companies clients (route and version prefixes of the 013 contracts) against the stand-in.</summary>
    public class ConfigurationClientTests : IDisposable
    {
        /// <summary>
        /// The path matches the server's default path, so requests reach the main
        /// ConfigurationServer rather than the regional one.
        /// </summary>
        private static readonly Uri Api = new Uri("http://config.test/miroNor/configuration/api");
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own host, which
        /// Dispose shuts down.
        /// </summary>
        private readonly ConfigurationStandIn _standIn = new ConfigurationStandIn();
        private readonly IWebApiClient _client;

        public ConfigurationClientTests()
        {
            _client = new WebApiClient(_standIn.Handler);
        }

        public void Dispose() => _standIn.Dispose();

        /// <summary>
        /// The options carry a bearer token, plus If-None-Match when an earlier ETag is passed.
        /// </summary>
        private static RequestOptions SignedIn(string ifNoneMatch = null)
        {
            var options = new RequestOptions();
            options.Headers["Authorization"] = "Bearer token-of-alice";
            if (ifNoneMatch != null)
                options.Headers["If-None-Match"] = ifNoneMatch;
            return options;
        }

        [Fact]
        public async Task SettingsClientGetsTheSectionsWithTheirHashAndNothingWhenTheHashIsCurrent()
        {
            // The three calls differ only in options: anonymous, signed in, and signed in with the
            // previous hash.
            var open = await new SettingsClient(_client, Api, null, true).GetSettingsAsync("acme", "Notification.Receiver", "1.2.0", OperatingSystems.Android);
            var all = await new SettingsClient(_client, Api, SignedIn(), true).GetSettingsAsync("acme", "Notification.Receiver", "1.2.0", OperatingSystems.Android);
            // Sending the current ETag yields a result with no changes.
            var again = await new SettingsClient(_client, Api, SignedIn(all.ETag), true).GetSettingsAsync("acme", "Notification.Receiver", "1.2.0", OperatingSystems.Android);

            // Ordinal ordering puts uppercase keys before lowercase ones, so "Auth" precedes
            // "base".
            Assert.Equal(new[] { "Auth", "base" }, ((IDictionary<string, IDictionary<string, object>>)open).Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "Auth", "DR", "Notification.Receiver", "base" }, ((IDictionary<string, IDictionary<string, object>>)all).Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.True(all.HasChanges);
            // Anonymous and signed-in callers get different sections, so their hashes differ.
            Assert.NotEqual(open.ETag, all.ETag);
            Assert.False(again.HasChanges);
            Assert.Equal("acme", ((IDictionary<string, IDictionary<string, object>>)all)["base"]["cid"]);
        }

        [Fact]
        public async Task CompanyClientListsFindsByAliasAndGetsTheApplicationForSignedInCallers()
        {
            var companies = new CompanyClient(_client, Api, SignedIn(), true);
            var paged = new OptionalArguments();
            // Sorting by Name descending and taking 1 leaves only the last company by name.
            paged.Set(new OptionalArguments.Sorting { OrderBy = "Name", OrderDescending = true });
            paged.Set(new OptionalArguments.Paging { Take = 1 });

            Assert.Equal(new[] { "globex" }, (await companies.GetCompaniesAsync(paged)).Select(c => c.Cid));
            Assert.Equal(new[] { "acme", "globex" }, (await companies.GetCompaniesAsync()).Select(c => c.Cid));

            // The alias resolves to the same company as its id.
            var acme = await companies.GetCompanyAsync("acme.local");
            Assert.Equal(("acme", "Acme"), (acme.Cid, acme.Name));
            Assert.Equal(new[] { "Notification.Receiver" }, acme.Applications);
            Assert.NotEqual(Guid.Empty, acme.Domain);

            // Asking for version 1.2.0 returns the application entry whose FromVersion is 1.0.
            var application = await companies.GetCompanyApplicationAsync("acme", "Notification.Receiver", new Version(1, 2, 0));
            Assert.Equal(("acme", "Notification.Receiver", new Version(1, 0)), (application.Company.Cid, application.Application.Key, application.Application.FromVersion));
            Assert.Equal(new[] { OperatingSystems.Android }, application.Application.Platforms);

            // Company lookups without a token throw UnauthorizedAccessException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new CompanyClient(_client, Api, null, true).GetCompanyAsync("acme"));
        }
    }
}
