/*
 * Applies visibility and editing rules to domains kept by a subclass, which supplies storage
 * through the five protected abstract methods. Each public method runs its checks first and only
 * then calls the matching storage hook, so the hooks see only requests that passed. New domains
 * get an identifier built from the parent and the next child address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Resources;
using MiroNor.Common;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Runtime.Domains
{
    public abstract class DomainsServiceBase : IDomainsService
    {
        /// <summary>
        /// Anchor of the visible tree: listing and adding accept it and its descendants, while
        /// updating and deleting accept only its strict descendants.
        /// </summary>
        public static readonly Huid RootVisibleDomain = Huid.Customers;

        /// <summary>
        /// optionalArguments is accepted here but not applied.
        /// </summary>
        public async Task<IEnumerable<DomainInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            Guid userDomain = MiroNor.Authorization.Common.Domain.Current.Huid;

            // Keeps the domains under RootVisibleDomain plus the current user's own domain, even
            // when that domain lies outside it.
            return (await GetDomainsAsync(cancellationToken)).Where(d => ((Huid)d.Huid).IsDescendantOrSelfOf(RootVisibleDomain) || d.Huid == userDomain).ToList();
        }

        public async Task<DomainInfo> GetByIdAsync(Guid id, CancellationToken cancellation = default)
        {
            var domain = await GetDomainAsync(id, cancellation);
            // A missing domain surfaces as KeyNotFoundException rather than as a null result.
            if(domain is null)
                throw new KeyNotFoundException(Strings.Error_DomainNotFound);

            return domain;
        }

        public async Task<DomainInfo> AddAsync(DomainInfo domain, CancellationToken cancellationToken = default)
        {
            if(domain.ParentId is null)
                throw new ArgumentException(Strings.Error_ParentDomainIsRequired);

            if(!((Huid)domain.ParentId.Value).IsDescendantOrSelfOf(RootVisibleDomain))
                throw new WebApiException(Strings.Error_AddingNewChildDomainsIsNotAllowed, HttpStatusCode.Forbidden);

            var userDomain = (Huid)MiroNor.Authorization.Common.Domain.Current.Huid;

            var parentHuid = (Huid)(domain.ParentId ?? (Guid)(userDomain.IsDescendantOrSelfOf(RootVisibleDomain) ? userDomain : RootVisibleDomain));

            // The new address is the highest address among the parent's direct children plus one,
            // so children at 1, 2 and 5 give 6, and a gap left by a deleted child is not reused.
            // With no children, DefaultIfEmpty supplies the default value and one is added to it.
            var address = (await GetDomainsAsync(cancellationToken))
                         .Where(d => ((Huid)d.Huid).IsChildOf(parentHuid))
                         .Select(d => ((Huid)d.Huid).Address)
                         .DefaultIfEmpty()
                         .Max() + 1;

            var huid = new Huid(parentHuid, DomainAddressSpace, address);

            // The new Huid serves as DomainId, Huid and Id alike; only Name is taken from the
            // caller's object.
            var ret = new DomainInfo {
                                         DomainId = (Guid)huid,
                                         Huid = (Guid)huid,
                                         Id = (Guid)huid,
                                         Name = domain.Name,
                                         ParentId = (Guid)parentHuid
                                     };
      
            await AddDomainAsync(ret, cancellationToken);
            return ret;
        }

        public async Task<DomainInfo> UpdateAsync(Guid id, DomainInfo update, CancellationToken cancellationToken = default)
        {
            // The check runs before storage is touched, so a rejected id never reaches
            // UpdateDomainNameAsync; only the name is changed.
            ThrowIfCannotBeEdited(id);
            return await UpdateDomainNameAsync(id, update.Name, cancellationToken);
        }

        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        {
            ThrowIfCannotBeEdited(id);
            return DeleteDomainAsync(id, cancellationToken);
        }

        public const int DomainAddressSpace = 8;

        protected abstract Task<IEnumerable<DomainInfo>> GetDomainsAsync(CancellationToken cancellationToken = default);
        protected abstract Task<DomainInfo> GetDomainAsync(Guid huid, CancellationToken cancellationToken = default);
        protected abstract Task AddDomainAsync(DomainInfo domain, CancellationToken cancellationToken = default);
        protected abstract Task<DomainInfo> UpdateDomainNameAsync(Guid huid, string name, CancellationToken cancellationToken = default);
        protected abstract Task DeleteDomainAsync(Guid id, CancellationToken cancellationToken = default);

        protected void ThrowIfCannotBeEdited(Guid id)
        {
            if(id == Guid.Empty)
                throw new ArgumentException();

            // IsDescendantOf excludes RootVisibleDomain itself, so the root and anything outside
            // it, including a user's own domain listed by GetAsync, are refused with 403.
            if(!((Huid)id).IsDescendantOf(RootVisibleDomain))
                throw new WebApiException(Strings.Error_TargetDomainCannotBeDeletedOrUpdated, HttpStatusCode.Forbidden);
        }
    }
}
