/*
 * Extends IAuthorizationService with registration of non-null async hooks that run before sign-in
 * finishes, before authorization finishes and before sign-out.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Portable.Services
{
    public interface IAuthorizationServiceWithBehaviours : IAuthorizationService
    {
        void AddOnBeforeFinishSignInBehaviour([NotNull] Func<Task> beforeFinishSignInTask);
        void AddOnBeforeFinishAuthorizeBehaviour([NotNull] Func<Task> beforeFinishAuthorizeTask);
        void AddOnBeforeSignOutBehaviour([NotNull] Func<Task> beforeSignOutTask);
    }
}
