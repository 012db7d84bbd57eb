/*
 * Declares the company lookups of ICompanyServiceContract as awaitable calls that also take
 * OptionalArguments and a CancellationToken, both optional. The application lookup takes a
 * System.Version where the route takes a string.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Net;

namespace MiroNor.Configuration.API.Common.Company
{
    public interface ICompanyService
    {
        Task<IEnumerable<CompanyInfoContract>> GetCompaniesAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default);

        Task<CompanyInfoDetailsContract> GetCompanyAsync(string cidOrAlias, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default);

        Task<CompanyApplicationContract> GetCompanyApplicationAsync(string cidOrAlias, string appKey, Version version, OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default);
    }
}
