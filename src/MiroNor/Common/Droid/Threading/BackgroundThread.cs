/*
 * Sends work through the base class's background path only when called on the Android main looper
 * thread; on any other thread the function is awaited directly.
 */
using Android.OS;
using MiroNor.Common.Application.Threading;
using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Droid.Threading
{
    public class BackgroundThread : Common.Application.Threading.BackgroundThread
    {
        protected override async Task<T> DoInBackground<T>(Func<Task<T>> func)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                return await base.DoInBackground(func);
            }

            return await func.Invoke();
        }
    }
}
