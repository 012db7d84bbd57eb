/*
 * Lets callers register async callbacks in three groups (pre-clear, clear and post-clear) for
 * clearing sign-in information.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Authorization.Portable
{
    public interface IClearSignInInfo
    {
        void AddPreClearAction([NotNull] Func<Task> preClearTask);
        void AddClearAction([NotNull] Func<Task> clearTask);
        void AddPostClearAction([NotNull] Func<Task> postClearTask);
    }
}
