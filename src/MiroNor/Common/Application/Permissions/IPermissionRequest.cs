/*
 * Declares a request for a set of permissions with a demand level and a reason. A variant can
 * check its own grant, and demand levels run Optional, Required, Mandatory.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.Application.Permissions
{
    public interface IPermissionRequest
    {
        IEnumerable<IPermission> Permissions { get; }
        PermissionDemand Demand { get; }
        string Reason { get; }
    }

    public interface IPermissionRequestWithResult : IPermissionRequest
    {
        Task<bool> IsGranted(CancellationToken token);
    }

    public enum PermissionDemand
    {
        Optional,
        Required,
        Mandatory
    }
}
