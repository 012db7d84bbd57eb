/*
 * Checks the app's popup queue through PopupManager, a NotificationManager whose popups the test
 * presses or lets expire. PopupManager records each sound request as text in Sounds and puts a
 * popup on Shown when the base class shows it. Next takes the next popup, or fails after
 * ReceiverApp.Wait. A FakePopup stays open until its cancellation token fires. Pressing or
 * expiring it raises the events the manager turns into replies. AppRuntimeTests reuses
 * PopupManager with the service's reply method.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Configuration;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Log;
using MiroNor.Common.Test;
using MiroNor.Common.Timing;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.Tests.Portable;
using Xunit;
using ISettings = MiroNor.NotificationReceiver.Portable.Settings.ISettings;
using ReceiverSettings = MiroNor.NotificationReceiver.Portable.Settings.Settings;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>022's NotificationManager queues the popups of the notifications it is asked to open.</summary>
    public class NotificationManagerTests
    {
        [Fact]
        public void PopupsAreShownOneAtATimeWithThePrioritysSoundAndAnsweredByTheirButtonsOrTheDefaultOnExpiry()
        {
            var store = new InMemorySettingsStore();
            // Each priority gets its own sound file, so every entry in Sounds shows which priority
            // it was played for.
            store.Get<ReceiverSettings>().Value.PriorityHighSoundFilePath = "priority_2.wav";
            store.Get<ReceiverSettings>().Value.PriorityCriticalSoundFilePath = "priority_1.wav";
            var clock = new TestClock(DateTime.UtcNow);
            var replies = new ConcurrentQueue<(Guid, string)>();
            var manager = new PopupManager(new ReceiverSettings(store), clock, (id, text) => replies.Enqueue((id, text)));
            // This volume applies to every sound the manager plays, as the 0.3 in both Sounds
            // entries shows.
            manager.VolumeLevel = 0.3f; // e.g. the volume for an active call
            // Builds a notification with two buttons and Reject as the default, received now and
            // expiring ten minutes later.
            Notification Alert(int priority, string subject) => new Notification
            {
                Id = Guid.NewGuid(), Priority = priority, Subject = subject, Buttons = new[] { "Accept", "Reject" }, DefaultButton = "Reject",
                ReceivedAt = clock.UtcNow, ExpireTimeout = TimeSpan.FromMinutes(10)
            };
            var drill = Alert(Priority.High, "Drill");
            var fire = Alert(Priority.Critical, "Fire");

            manager.Open(drill, hasPlaySound: true, requireUnlock: false);
            manager.Open(fire, hasPlaySound: true, requireUnlock: false);
            var first = manager.Next();
            Assert.Same(drill, first.Notification);
            Assert.False(manager.Shown.TryTake(out _, 100)); // the second waits for the first
            var moved = Alert(Priority.High, "Drill moved");
            // Giving it the shown drill's id makes the manager treat it as an update of that
            // drill.
            moved.Id = drill.Id;
            manager.Open(moved, hasPlaySound: true, requireUnlock: false); // the shown popup is updated, not queued again
            Assert.Same(moved, first.Notification);

            // Answering the first popup closes it, and only then is the queued fire popup shown.
            first.Press("Accept");
            var second = manager.Next();
            Assert.Same(fire, second.Notification);
            // On expiry the popup is answered with its DefaultButton, Reject.
            second.Expire();

            Assert.Equal(new[] { (drill.Id, "Accept"), (fire.Id, "Reject") }, replies);
            // Each popup played its priority's sound once, in the order the popups were shown.
            Assert.Equal(new[] { "priority_2.wav at 0.3", "priority_1.wav at 0.3" }, manager.Sounds);
            Assert.False(manager.Shown.TryTake(out _, 100));
        }
    }

    /// <summary>The app's popup manager (021 derives its own from 022's NotificationManager) with popups the test answers.</summary>
    internal sealed class PopupManager : NotificationManager
    {
        /// <summary>
        /// The public constructor creates the queue, so the private one can pass the same queue to
        /// the base's play-sound callback and to Sounds.
        /// </summary>
        public PopupManager(ISettings settings, IClock clock, Action<Guid, string> replyWith) : this(settings, clock, replyWith, new ConcurrentQueue<string>())
        {
        }

        private PopupManager(ISettings settings, IClock clock, Action<Guid, string> replyWith, ConcurrentQueue<string> sounds)
            : base(settings, MiroNor.Common.Log.Logging.Null, clock, new TestDialog(), replyWith, (file, volume, loop) => sounds.Enqueue($"{file} at {volume:0.0}"))
        {
            Sounds = sounds;
        }

        public ConcurrentQueue<string> Sounds { get; }
        /// <summary>
        /// FakePopup.Show fills this collection, so an item appears when the base class shows a
        /// popup, not when Open queues one.
        /// </summary>
        public BlockingCollection<FakePopup> Shown { get; } = new BlockingCollection<FakePopup>();

        public FakePopup Next()
        {
            Assert.True(Shown.TryTake(out var popup, ReceiverApp.Wait), "no popup was shown");
            return popup;
        }

        /// <summary>
        /// The base class asks for one popup per notification. Each popup gets Shown.Add as its
        /// show callback.
        /// </summary>
        protected override Task<INotificationPopup> GetNotificationPopupFor(INotification notification) =>
            Task.FromResult<INotificationPopup>(new FakePopup(notification, Shown.Add));
    }

    /// <summary>A popup (021's NotificationAlertDialog) that is open until it is answered or the manager cancels it.</summary>
    internal sealed class FakePopup : INotificationPopup
    {
        /// <summary>
        /// Completes when the manager cancels the show. RunContinuationsAsynchronously keeps the
        /// manager's continuation off the cancelling thread.
        /// </summary>
        private readonly TaskCompletionSource _closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Action<FakePopup> _shown;

        public FakePopup(INotification notification, Action<FakePopup> shown)
        {
            Notification = notification;
            _shown = shown;
        }

        public event Action Expired;
        public event Action<Guid, string> Replied;
        /// <summary>
        /// The test never raises these two events, so their accessors do nothing.
        /// </summary>
        public event Action Unlocked { add { } remove { } }
        public event Action Dismissed { add { } remove { } }

        public INotification Notification { get; private set; }

        /// <summary>
        /// Lets the manager put an updated notification into the popup that is already shown.
        /// </summary>
        public void SetNotification(INotification notification) => Notification = notification;

        /// <summary>
        /// Registers the cancellation before announcing the popup, then returns a task that ends
        /// only when that token is cancelled. Pressing or expiring the popup does not complete it.
        /// </summary>
        public Task Show(bool requireUnlock, CancellationToken token)
        {
            token.Register(() => _closed.TrySetResult());
            _shown(this);
            return _closed.Task;
        }

        /// <summary>
        /// The reply carries the current notification's id, which after SetNotification belongs to
        /// the updated notification.
        /// </summary>
        public void Press(string button) => Replied?.Invoke(Notification.Id, button);

        public void Expire() => Expired?.Invoke();
    }
}
