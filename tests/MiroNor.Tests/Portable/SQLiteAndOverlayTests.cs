/*
 * Two tests of portable pieces that run without the runner. The first queues many calls on an
 * async SQLite connection with its own background thread and checks their order, a cancelled call
 * and a failing call. The second shows a loading overlay for two overlapping tasks and checks that
 * it stays up until both end and shows the notifier's message meanwhile. Only the overlay test
 * sets process-wide state (LoadingOverlay.Current), so only it is in the Runtime collection.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;
using MiroNor.Common.SQLite;
using MiroNor.Common.SQLite.Async;
using MiroNor.Tests.TestSupport;
using SQLite;
using Xunit;

namespace MiroNor.Tests.Portable
{
    public class SQLiteConnectionTests
    {
        /// <summary>
        /// AutoIncrement numbers rows 1, 2, 3… in insert order, so sorting by Id recovers the order
        /// in which the inserts ran.
        /// </summary>
        public sealed class Note
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }

            public string Text { get; set; }
        }

        [Fact]
        public async Task TheAsyncConnectionRunsCallsOneAtATimeInTheOrderTheyCame()
        {
            var path = PortableRuntime.NewDatabasePath();
            try
            {
                // The connection gets its own BackgroundThread; no runtime or locator is involved.
                using var connection = new TempDatabase(path).GetAsyncConnection(new BackgroundThread());
                await connection.CreateTableAsync<Note>();
                // Cancelled before use, so the call given this token is expected not to run.
                var cancelled = new CancellationTokenSource();
                cancelled.Cancel();

                // All twenty inserts are started before any is awaited, so they sit in the queue
                // together.
                var inserts = Enumerable.Range(1, 20).Select(i => connection.InsertAsync(new Note { Text = "n" + i })).ToList();
                // Without waiting for the inserts, a count of 20 can only come from running calls
                // in the order they were queued.
                var count = connection.AsyncTable<Note>().CountAsync(CancellationToken.None); // queued behind the inserts
                // A cancelled call ends with OperationCanceledException and inserts nothing; the
                // final list of twenty notes shows no "skipped" row.
                var skipped = connection.InsertAsync(new Note { Text = "skipped" }, cancelled.Token);
                // The table does not exist, so this call fails with a SQLiteException.
                var failing = connection.ExecuteNonQueryAsync("INSERT INTO Missing VALUES (1)", CancellationToken.None);
                var last = connection.AsyncTable<Note>().OrderByDescending(n => n.Id).FirstAsync(CancellationToken.None);

                Assert.Equal(20, await count.WaitAsync(PortableRuntime.Wait));
                // Each InsertAsync reports one affected row.
                Assert.All(await Task.WhenAll(inserts).WaitAsync(PortableRuntime.Wait), rows => Assert.Equal(1, rows));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => skipped);
                await Assert.ThrowsAsync<SQLiteException>(() => failing);
                // Queued after the failing call, this read still runs and sees the twentieth note.
                Assert.Equal("n20", (await last.WaitAsync(PortableRuntime.Wait)).Text); // the failure did not stop the queue
                var notes = await connection.AsyncTable<Note>().OrderBy(n => n.Id).ToListAsync();
                Assert.Equal(Enumerable.Range(1, 20).Select(i => "n" + i), notes.Select(n => n.Text));
            }
            finally
            {
                // The using declaration has already disposed the connection when the finally block
                // deletes the file.
                File.Delete(path);
            }
        }
    }

    [Collection(RuntimeCollection.Name)]
    public class LoadingOverlayTests
    {
        /// <summary>
        /// Records each platform call as a string: "show" or "hide", "fade" for HideOverlay, and
        /// the text for a message update.
        /// </summary>
        private sealed class TestOverlay : LoadingOverlayBase
        {
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            protected override void Overlay(bool show) => Calls.Enqueue(show ? "show" : "hide");
            protected override void HideOverlay(float alpha) => Calls.Enqueue("fade");
            protected override Task UpdateOverlayMessage(string message)
            {
                Calls.Enqueue(message);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task TheOverlayStaysUpWhileAnyWorkRunsAndTheNotifierUpdatesItsMessage()
        {
            var overlay = new TestOverlay();
            // A process-wide setting, put back to null in finally so later tests see no overlay.
            LoadingOverlay.Current = overlay;
            try
            {
                var locator = new SimpleServiceLocator();
                // SetupPortable registers the portable services; its INotifier sends messages to
                // the current overlay while that overlay is shown.
                locator.SetupPortable();
                var notifier = locator.GetService<INotifier>().Instance; // as 004 and 016 ask for it
                var first = new TaskCompletionSource<bool>();
                var second = new TaskCompletionSource<bool>();

                var loading = overlay.ShowFor("Loading settings", () => first.Task);
                var signingIn = overlay.ShowFor(() => second.Task);
                await notifier.Notify("Signing in").WaitAsync(PortableRuntime.Wait);
                first.SetResult(true);
                await loading.WaitAsync(PortableRuntime.Wait);
                // One of the two tasks is still running, so the overlay must not have been hidden.
                Assert.DoesNotContain("hide", overlay.Calls);
                second.SetResult(true);
                await signingIn.WaitAsync(PortableRuntime.Wait);
                // Hiding can happen after signingIn completes, so the test polls instead of
                // checking once.
                Assert.True(PortableRuntime.Eventually(() => overlay.Calls.Contains("hide")));
                await notifier.Notify("too late").WaitAsync(PortableRuntime.Wait); // nothing shown: no message

                // The full list shows one "show" per ShowFor, the message sent while shown, one
                // "hide", no fade, and nothing for "too late".
                Assert.Equal(new[] { "show", "show", "Signing in", "hide" }, overlay.Calls);
                // Hiding the overlay cleared its message.
                Assert.Null(overlay.Message);
            }
            finally
            {
                LoadingOverlay.Current = null;
            }
        }
    }
}
