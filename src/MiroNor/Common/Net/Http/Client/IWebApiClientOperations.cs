/*
 * Calls service operations described by a lambda over the service interface. Because the lambda is
 * an expression tree, the method and its arguments can be read without running the call. The four
 * overloads cover void, Task, value and Task-of-value returns; the last two yield a typed
 * HttpResponse.
 */
namespace MiroNor.Common.Net.Http.Client
{
    using System;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IWebApiClientOperations
    {
        Task<HttpResponse> InvokeAsync<TService>(Expression<Action<TService>> callExpression, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse> InvokeAsync<TService>(Expression<Func<TService, Task>> callExpression, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(Expression<Func<TService, TRet>> callExpression, RequestOptions options = null, CancellationToken cancellation = default);

        Task<HttpResponse<TRet>> InvokeAsync<TService, TRet>(Expression<Func<TService, Task<TRet>>> callExpression, RequestOptions options = null, CancellationToken cancellation = default);
    }
}
