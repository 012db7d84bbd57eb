/*
 * ContinueWith builds a FutureFunc that runs the continuation after the given future is ready; the
 * typed overload hands it the future's value. The caller still picks where it runs through one of
 * FutureFunc's start methods.
 */
namespace MiroNor.Common
{
    public static class FutureExtensions
    {
        public static FutureFunc<T> ContinueWith<T>(this IFuture future, System.Func<T> continuation)
        {
            return new FutureFunc<T>(continuation, future);
        }

        public static FutureFunc<TResult> ContinueWith<TArg, TResult>(this Future<TArg> future, System.Func<TArg, TResult> continuation)
        {
            return new FutureFunc<TResult>(() => continuation(future.Value), future);
        }
    }
}
