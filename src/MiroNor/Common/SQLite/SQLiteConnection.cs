/*
 * Synchronous connection that passes each call straight to a sqlite-net connection opened from the
 * provider's database path. Every call runs on the caller's thread, with no queue, cancellation or
 * thread switch. Table returns the synchronous query wrapper over the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.SQLite
{
    public class SQLiteConnection : ISQLiteConnection
    {
        private readonly global::SQLite.SQLiteConnection _connection;

        public SQLiteConnection([NotNull] ISQLiteProvider provider) => _connection = new global::SQLite.SQLiteConnection(provider.GetDatabasePath());

        /// <summary>
        /// The enum result of CreateTable is cast to its numeric value to match the other
        /// int-returning members.
        /// </summary>
        public int CreateTable<T>() where T : class, new() => (int)_connection.CreateTable<T>();

        public int DropTable<T>() where T : class, new() => _connection.DropTable<T>();

        public int ExecuteNonQuery(string query, params object[] args) => _connection.Execute(query, args);

        public T ExecuteScalar<T>(string query, params object[] args) => _connection.ExecuteScalar<T>(query, args);

        public T Find<T>(object primaryKey) where T : class, new() => _connection.Find<T>(primaryKey);

        public T Find<T>(Expression<Func<T, bool>> predicate) where T : class, new() => _connection.Find(predicate);

        public int Insert<T>(T value) where T : class, new() => _connection.Insert(value);

        public int Insert<T>(IEnumerable<T> values) where T : class, new() => _connection.InsertAll(values);

        public int Update<T>(T value) where T : class, new() => _connection.Update(value);

        public int Update<T>(IEnumerable<T> values) where T : class, new() => _connection.UpdateAll(values);

        public int Delete<T>(object primaryKey) where T : class, new() => _connection.Delete<T>(primaryKey);

        public int Delete<T>(T value) where T : class, new() => _connection.Delete(value);

        public int DeleteAll<T>() where T : class, new() => _connection.DeleteAll<T>();

        /// <summary>
        /// Returns the list sqlite-net builds from the rows, typed as a plain enumerable.
        /// </summary>
        public IEnumerable<T> Query<T>(string query, params object[] args) where T : class, new() => _connection.Query<T>(query, args);

        public ITableQuery<T> Table<T>() where T : class, new() => new TableQuery<T>(_connection);

        /// <summary>
        /// Closes the connection immediately on the caller's thread.
        /// </summary>
        public void Dispose() => _connection.Dispose();
    }
}
