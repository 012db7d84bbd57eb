/*
 * Declares an asynchronous SQLite connection whose members mirror the blocking ISQLiteConnection,
 * but each returns a task and, except AsyncTable, takes a CancellationToken. Table creation, raw
 * statements, lookups by key or predicate, inserts, updates and deletes return int or record
 * results. The class, new() constraint lets an implementation create instances of mapped record
 * types, and disposing the connection ends its use.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace MiroNor.Common.SQLite.Async
{
    public interface ISQLiteConnection : IDisposable
    {
        Task<int> CreateTableAsync<T>(CancellationToken token) where T : class, new();

        Task<int> DropTableAsync<T>(CancellationToken token) where T : class, new();

        /// <summary>
        /// The token sits before the params array because C# requires params last, so every
        /// trailing argument binds to the query's placeholders.
        /// </summary>
        Task<int> ExecuteNonQueryAsync(string query, CancellationToken token, params object[] args);

        Task<T> ExecuteScalarAsync<T>(string query, CancellationToken token, params object[] args);

        Task<T> FindAsync<T>(object primaryKey, CancellationToken token) where T : class, new();

        Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate, CancellationToken token) where T : class, new();

        Task<int> InsertAsync<T>(T value, CancellationToken token) where T : class, new();

        Task<int> InsertAsync<T>(IEnumerable<T> values, CancellationToken token) where T : class, new();

        Task<int> UpdateAsync<T>(T value, CancellationToken token) where T : class, new();

        Task<int> UpdateAsync<T>(IEnumerable<T> values, CancellationToken token) where T : class, new();

        Task<int> DeleteAsync<T>(object primaryKey, CancellationToken token) where T : class, new();

        Task<int> DeleteAsync<T>(T value, CancellationToken token) where T : class, new();

        Task<int> DeleteAllAsync<T>(CancellationToken token) where T : class, new();

        Task<IEnumerable<T>> QueryAsync<T>(string query, CancellationToken token, params object[] args) where T : class, new();

        /// <summary>
        /// AsyncTable itself returns at once without a task or token, so only the terminal methods
        /// of the returned query are awaited.
        /// </summary>
        ITableQuery<T> AsyncTable<T>() where T : class, new();
    }
}
