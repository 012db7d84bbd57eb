/*
 * Exposes asynchronous database operations by wrapping each synchronous sqlite-net call in a
 * lambda and passing it to the inherited MakeAsync, which queues it on this context's pipeline and
 * returns a task for its result. The single underlying connection is opened from the provider's
 * database path in the constructor and is used only inside queued actions, including when it is
 * disposed. Queries built with AsyncTable share that queue because each table wrapper forwards its
 * work to this object as its parent context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;

namespace MiroNor.Common.SQLite.Async
{
    class SQLiteConnection : SQLiteSyncContext, ISQLiteConnection
    {
        private readonly global::SQLite.SQLiteConnection _connection;

        /// <summary>
        /// The base constructor runs first and creates the pipeline before the connection is opened
        /// here.
        /// </summary>
        public SQLiteConnection([NotNull] ISQLiteProvider provider, [NotNull] IBackgroundThread backgroundThread) : base(backgroundThread) => _connection = new global::SQLite.SQLiteConnection(provider.GetDatabasePath());

        /// <summary>
        /// sqlite-net returns an enum result from CreateTable, and the cast exposes its numeric
        /// value so this matches the other int-returning calls.
        /// </summary>
        public Task<int> CreateTableAsync<T>(CancellationToken token) where T : class, new() => MakeAsync(() => (int)_connection.CreateTable<T>(), token);

        public Task<int> DropTableAsync<T>(CancellationToken token) where T : class, new() => MakeAsync(() => _connection.DropTable<T>(), token);

        public Task<int> ExecuteNonQueryAsync(string query, CancellationToken token, params object[] args) => MakeAsync(() => _connection.Execute(query, args), token);

        public Task<T> ExecuteScalarAsync<T>(string query, CancellationToken token, params object[] args) => MakeAsync(() => _connection.ExecuteScalar<T>(query, args), token);

        public Task<T> FindAsync<T>(object primaryKey, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Find<T>(primaryKey), token);

        public Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Find(predicate), token);

        public Task<int> InsertAsync<T>(T value, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Insert(value), token);

        public Task<int> InsertAsync<T>(IEnumerable<T> values, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.InsertAll(values), token);

        public Task<int> UpdateAsync<T>(T value, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Update(value), token);

        public Task<int> UpdateAsync<T>(IEnumerable<T> values, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.UpdateAll(values), token);

        public Task<int> DeleteAsync<T>(object primaryKey, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Delete<T>(primaryKey), token);

        public Task<int> DeleteAsync<T>(T value, CancellationToken token) where T : class, new() => MakeAsync(() => _connection.Delete(value), token);

        public Task<int> DeleteAllAsync<T>(CancellationToken token) where T : class, new() => MakeAsync(() => _connection.DeleteAll<T>(), token);

        /// <summary>
        /// Query reads all rows into a list inside the queued action, so enumerating the returned
        /// sequence does not touch the database again.
        /// </summary>
        public Task<IEnumerable<T>> QueryAsync<T>(string query, CancellationToken token, params object[] args) where T : class, new() => MakeAsync(() => _connection.Query<T>(query, args).AsEnumerable(), token);

        /// <summary>
        /// No database work happens here. Passing this as the context sends every async operation
        /// on the returned query, and on queries chained from it, through this connection's queue.
        /// </summary>
        public ITableQuery<T> AsyncTable<T>() where T : class, new() => new TableQuery<T>(this, _connection);

        /// <summary>
        /// Closing goes through the same queue as the other operations. Wait blocks the caller
        /// until that queued action has finished, and a failure during close surfaces from Wait as
        /// an AggregateException.
        /// </summary>
        public void Dispose() => MakeAsync(() => _connection.Dispose(), CancellationToken.None).Wait();
    }
}
