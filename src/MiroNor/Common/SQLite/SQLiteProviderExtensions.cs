/*
 * Creates the asynchronous connection, whose class is internal to its assembly, from a provider.
 * Each call opens a new underlying connection with its own operation queue.
 */
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.SQLite.Async;

namespace MiroNor.Common.SQLite
{
    public static class SQLiteProviderExtensions
    {
        public static Async.ISQLiteConnection GetAsyncConnection([NotNull] this ISQLiteProvider provider, [NotNull] IBackgroundThread backgroundThread) =>
            new Async.SQLiteConnection(provider, backgroundThread);
    }
}
