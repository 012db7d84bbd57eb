// Part of the stand-in for the product's servers (not in the repository): the configuration API (013's settings and
// companies contracts) over the ConfigurationServer's data, served through 011's RequestDispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using MiroNor.Common.Device;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Configuration.API.Common.Company;
using MiroNor.Configuration.API.Common.Settings;

namespace MiroNor.Servers.Configuration
{
    /// <summary>Settings with their hash as ETag; 304 when If-None-Match names the current hash.</summary>
    public sealed class SettingsService : ISettingsServiceContract
    {
        private readonly ConfigurationServer _server;

        public SettingsService(ConfigurationServer server) => _server = server;

        public Task<SettingsData> GetSettingsAsync(string cid, string appKey, string version, OperatingSystems platform)
        {
            var context = HttpRequestContext.Current;
            var authenticated = !string.IsNullOrWhiteSpace(context.RequestHeaders["Authorization"]);
            var server = context.RequestUri.RequestUri.GetLeftPart(UriPartial.Authority);
            var settings = _server.GetSettings(cid, appKey, version, platform, authenticated, server, out var hash);

            var etag = "\"" + hash + "\"";
            context.ResponseHeaders["ETag"] = etag;
            var known = (context.RequestHeaders["If-None-Match"] ?? "").Split(',').Select(t => t.Trim());
            if (known.Any(t => t == etag || t == "W/" + etag || t == "*"))
            {
                context.ResponseStatusCode = HttpStatusCode.NotModified;
                return Task.FromResult<SettingsData>(null);
            }

            return Task.FromResult(settings);
        }
    }

    /// <summary>Companies for signed-in callers (the contract is [SecuredBy]: an Authorization header is required).</summary>
    public sealed class CompanyService : ICompanyServiceContract
    {
        private readonly ConfigurationServer _server;

        public CompanyService(ConfigurationServer server) => _server = server;

        public Task<IEnumerable<CompanyInfoContract>> GetCompaniesAsync()
        {
            var context = Authorize();
            var arguments = new OptionalArguments(typeof(ICompanyServiceContract).GetMethod(nameof(GetCompaniesAsync)).GetCustomAttributes<OptArgsAttribute>());
            arguments.Parse(HttpUtility.ParseQueryString(context.RequestUri.RequestUri.Query));
            var paging = arguments.Get<OptionalArguments.Paging>();
            var sorting = arguments.Get<OptionalArguments.Sorting>();
            var filtering = arguments.Get<OptionalArguments.Filtering>();

            Func<CompanyInfoContract, string> field = c => string.Equals(sorting.OrderBy.OrElse(""), "Name", StringComparison.OrdinalIgnoreCase) ? c.Name : c.Cid;
            var companies = _server.GetCompanies().Select(c => CompanyInfoContract.New(c));
            companies = sorting.OrderDescending.OrElse(false) ? companies.OrderByDescending(field, StringComparer.OrdinalIgnoreCase) : companies.OrderBy(field, StringComparer.OrdinalIgnoreCase);
            if (filtering.FilterPattern.HasValue)
            {
                var name = string.Equals(filtering.FilterField.OrElse(""), "Name", StringComparison.OrdinalIgnoreCase);
                companies = companies.Where(c => (name ? c.Name : c.Cid).IndexOf(filtering.FilterPattern.OrElse(""), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            return Task.FromResult(companies.Skip(paging.Skip.OrElse(0)).Take(paging.Take.OrElse(int.MaxValue)).ToList().AsEnumerable());
        }

        public Task<CompanyInfoDetailsContract> GetCompanyAsync(string cidOrAlias)
        {
            Authorize();
            return Task.FromResult(_server.GetCompany(cidOrAlias));
        }

        public Task<CompanyApplicationContract> GetCompanyApplicationAsync(string cidOrAlias, string appKey, string version)
        {
            Authorize();
            return Task.FromResult(_server.GetCompanyApplication(cidOrAlias, appKey, version));
        }

        private static IHttpRequestContext Authorize()
        {
            var context = HttpRequestContext.Current;
            if (string.IsNullOrWhiteSpace(context.RequestHeaders["Authorization"]))
                throw new UnauthorizedAccessException("The companies are for signed-in callers only.");
            return context;
        }
    }
}
