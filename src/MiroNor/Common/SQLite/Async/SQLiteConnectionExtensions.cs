/*
 * Each extension forwards to the cancellable overload of the same operation with
 * CancellationToken.None, so the call cannot be cancelled from outside. Results and failures pass
 * straight through from the underlying call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.SQLite.Async
{
    /// <summary>
    /// Overloads of the asynchronous SQLite operations that cannot be cancelled.
    /// </summary>
    public static class SQLiteConnectionExtensions
    {
        public static Task<int> CreateTableAsync<T>(this ISQLiteConnection connection) where T : class, new() => connection.CreateTableAsync<T>(CancellationToken.None);

        /// <summary>
        /// The primary key is passed on untouched, whatever its type.
        /// </summary>
        public static Task<T> FindAsync<T>(this ISQLiteConnection connection, object primaryKey) where T : class, new() => connection.FindAsync<T>(primaryKey, CancellationToken.None);

        /// <summary>
        /// Here and in UpdateAsync, T is inferred from the value, so no explicit type argument is
        /// passed on.
        /// </summary>
        public static Task<int> InsertAsync<T>(this ISQLiteConnection connection, T value) where T : class, new() => connection.InsertAsync(value, CancellationToken.None);

        public static Task<int> UpdateAsync<T>(this ISQLiteConnection connection, T value) where T : class, new() => connection.UpdateAsync(value, CancellationToken.None);

        public static Task<int> DeleteAsync<T>(this ISQLiteConnection connection, object primaryKey) where T : class, new() => connection.DeleteAsync<T>(primaryKey, CancellationToken.None);

        public static Task<int> DeleteAllAsync<T>(this ISQLiteConnection connection) where T : class, new() => connection.DeleteAllAsync<T>(CancellationToken.None);

        /// <summary>
        /// This one extends table queries rather than connections.
        /// </summary>
        public static Task<IList<TRecord>> ToListAsync<TRecord>(this ITableQuery<TRecord> tableQuery) => tableQuery.ToListAsync(CancellationToken.None);
    }
}
