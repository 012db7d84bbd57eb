/*
 * Declares the blocking SQLite connection, with the same operations as the async one minus tokens
 * and tasks, and ISQLiteProvider, which returns a database path as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MiroNor.Common.SQLite
{
    public interface ISQLiteConnection : IDisposable
    {
        int CreateTable<T>() where T : class, new();

        int DropTable<T>() where T : class, new();

        int ExecuteNonQuery(string query, params object[] args);

        T ExecuteScalar<T>(string query, params object[] args);

        T Find<T>(object primaryKey) where T : class, new();

        /// <summary>
        /// This Find overload takes an expression tree, matching the predicate form used by Where
        /// and Count on ITableQuery.
        /// </summary>
        T Find<T>(Expression<Func<T, bool>> predicate) where T : class, new();

        int Insert<T>(T value) where T : class, new();

        int Insert<T>(IEnumerable<T> values) where T : class, new();

        int Update<T>(T value) where T : class, new();

        int Update<T>(IEnumerable<T> values) where T : class, new();

        int Delete<T>(object primaryKey) where T : class, new();

        int Delete<T>(T value) where T : class, new();

        int DeleteAll<T>() where T : class, new();

        IEnumerable<T> Query<T>(string query, params object[] args) where T : class, new();

        /// <summary>
        /// Table returns an ITableQuery that is itself IEnumerable, so its result can be walked
        /// with foreach.
        /// </summary>
        ITableQuery<T> Table<T>() where T : class, new();

    }

    public interface ISQLiteProvider
    {
        string GetDatabasePath();
    }
}
