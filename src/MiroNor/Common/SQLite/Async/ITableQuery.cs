/*
 * Declares a fluent asynchronous query over one record type. Where, Take, Skip and the four
 * ordering methods each return another ITableQuery, so they chain without awaiting. ToListAsync,
 * CountAsync, FirstAsync, FirstOrDefaultAsync, ElementAtAsync and DeleteAsync end a chain and
 * return tasks that take a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.SQLite.Async
{
    public interface ITableQuery<TRecord>
    {
        Task<IList<TRecord>> ToListAsync(CancellationToken token);

        Task<int> DeleteAsync([NotNull] Expression<Func<TRecord, bool>> predicate, [NotNull] CancellationToken token);

        Task<int> CountAsync([NotNull] CancellationToken token);

        Task<int> CountAsync([NotNull] Expression<Func<TRecord, bool>> predicate, [NotNull] CancellationToken token);

        Task<TRecord> FirstAsync([NotNull] CancellationToken token);

        Task<TRecord> FirstOrDefaultAsync([NotNull] CancellationToken token);

        Task<TRecord> ElementAtAsync(int index, [NotNull] CancellationToken token);

        /// <summary>
        /// Where takes an expression tree rather than a delegate, so an implementation can inspect
        /// the predicate instead of only invoking it.
        /// </summary>
        ITableQuery<TRecord> Where([NotNull] Expression<Func<TRecord, bool>> predicate);

        ITableQuery<TRecord> Take(int count);

        ITableQuery<TRecord> Skip(int count);

        ITableQuery<TRecord> OrderBy<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> OrderByDescending<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> ThenBy<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> ThenByDescending<TKey>(Expression<Func<TRecord, TKey>> selector);
    }
}
