/*
 * Declares a manager that keeps registered permission requests and grants or checks them
 * asynchronously. TryGrant works either on a whole request or on one permission with an optional
 * reason, and every call takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Permissions
{
    public interface IPermissionManager
    {
        void Register([NotNull] IPermissionRequest permissionRequest);

        void Unregister([NotNull] IPermissionRequest permissionRequest);

        Task GrantAll([NotNull] CancellationToken token);

        Task<bool> TryGrantAll([NotNull] CancellationToken token);

        Task<bool> TryGrant([NotNull] IPermissionRequest permissionRequest, [NotNull] CancellationToken token);

        Task<bool> TryGrant([NotNull] IPermission permission, [CanBeNull] string reason, [NotNull] CancellationToken token);

        Task<bool> IsGranted([NotNull] IPermission permission, [NotNull] CancellationToken token);
    }
}
