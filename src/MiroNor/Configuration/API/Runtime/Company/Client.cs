/*
 * Issues company queries to a remote service contract through an injected web API client. Each
 * constructor stores the client and a cloned copy of the caller's request options, and can extend
 * them with the contract's route and version prefixes. The Uri overload first points the client at
 * the given address. Each query builds an expression naming one contract method with its
 * arguments, merges per-call optional arguments into the stored options, and returns the pending
 * response.
 */
namespace MiroNor.Configuration.API.Runtime.Company
{
    using MiroNor.Common.Annotations;
    using Common.Company;
    using MiroNor.Common.Net;
    using MiroNor.Common.Net.Http;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class Client : ICompanyService
    {
        readonly IWebApiClient _client;
        readonly RequestOptions _requestOptions;

        public Client(
            [NotNull]
            IWebApiClient client,
            [CanBeNull]
            RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            // The contract's route and version prefixes are added to the stored options only when
            // the flag is set, and every query below reuses those options.
            if (prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew()
                    .AddRoutePrefix<ICompanyServiceContract>()
                    .WithVersionPrefix<ICompanyServiceContract>();
        }

        public Client(
            [NotNull]
            IWebApiClient client,
            Uri relativeOrAbsoluteUri,
            [CanBeNull]
            RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        public Task<IEnumerable<CompanyInfoContract>> GetCompaniesAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            // The lambda is typed as an Expression, so InvokeAsync receives it as data describing
            // the contract call rather than running it here.
            Expression<Func<ICompanyServiceContract, Task<IEnumerable<CompanyInfoContract>>>> method =
                _ => _.GetCompaniesAsync();

            // Per-call optional arguments are combined with the stored options for this request
            // only, and the field is not reassigned.
            return _client
                .InvokeAsync(method, optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();
        }

        public Task<CompanyInfoDetailsContract> GetCompanyAsync(string cidOrAlias, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            Expression<Func<ICompanyServiceContract, Task<CompanyInfoDetailsContract>>> method =
                _ => _.GetCompanyAsync(cidOrAlias);

            return _client
                .InvokeAsync(method, optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();
        }

        public Task<CompanyApplicationContract> GetCompanyApplicationAsync(string cidOrAlias, string appKey, Version systemVersion, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            var version = systemVersion.ToString(2);
            Expression<Func<ICompanyServiceContract, Task<CompanyApplicationContract>>> method =
                _ => _.GetCompanyApplicationAsync(cidOrAlias, appKey, version);

            return _client
                .InvokeAsync(method, optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();
        }
    }
}
