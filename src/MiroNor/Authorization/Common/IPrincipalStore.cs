/*
 * Storage contract for principals: find by id or name, add, update, and delete by object or by id;
 * add and update both return a principal.
 */
using System;
using System.Threading.Tasks;

namespace MiroNor.Authorization.Common {
    public interface IPrincipalStore {
        Task<IPrincipal> FindPrincipalAsync(Guid id);

        Task<IPrincipal> FindPrincipalAsync(string name);

        Task<IPrincipal> AddAsync(IPrincipal principal);

        Task<IPrincipal> UpdateAsync(IPrincipal principal);

        Task DeleteAsync(IPrincipal principal);

        Task DeleteAsync(Guid id);
    }
}
