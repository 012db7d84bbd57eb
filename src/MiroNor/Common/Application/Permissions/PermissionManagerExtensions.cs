/*
 * Asks the permission manager about one permission with CancellationToken.None, so callers that
 * never cancel need not pass a token.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Application.Permissions
{
    public static class PermissionManagerExtensions
    {
        /// <summary>
        /// Determines whether a permission is granted, without cancellation.
        /// </summary>
        public static Task<bool> IsGranted([NotNull] this IPermissionManager permissionManager, [NotNull] IPermission permission)
        {
            return permissionManager.IsGranted(permission, CancellationToken.None);
        }
    }
}
