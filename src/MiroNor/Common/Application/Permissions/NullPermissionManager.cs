/*
 * Supplies a permission manager that does nothing, shared through one static instance; the private
 * constructor allows no other instances.
 */
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;

namespace MiroNor.Common.Application.Permissions
{
    internal class NullPermissionManager : IPermissionManager
    {
        /// <summary>
        /// Created once when the type initializes and reused by every caller.
        /// </summary>
        public static readonly IPermissionManager Instance = new NullPermissionManager();

        private NullPermissionManager()
        {
        }

        /// <summary>
        /// Nothing is stored, so later grant calls never see this request.
        /// </summary>
        public void Register([NotNull] IPermissionRequest permissionRequest)
        {
        }

        public void Unregister([NotNull] IPermissionRequest permissionRequest)
        {
        }

        /// <summary>
        /// Returns TaskEx.Completed straight away and grants nothing.
        /// </summary>
        public Task GrantAll([NotNull] CancellationToken token)
        {
            return TaskEx.Completed;
        }

        /// <summary>
        /// This and every query or grant attempt below report false, so callers treat each
        /// permission as not granted.
        /// </summary>
        public Task<bool> TryGrantAll([NotNull] CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public Task<bool> TryGrant([NotNull] IPermissionRequest permissionRequest, [NotNull] CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public Task<bool> TryGrant([NotNull] IPermission permission, [CanBeNull] string reason, [NotNull] CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public Task<bool> IsGranted([NotNull] IPermission permission, [NotNull] CancellationToken token)
        {
            return Task.FromResult(false);
        }
    }
}
