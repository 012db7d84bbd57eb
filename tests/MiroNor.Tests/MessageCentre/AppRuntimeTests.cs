/*
 * Runs the app's background service inside a started, signed-in ReceiverRuntime and checks it end
 * to end against the hosted MessageCentre and configuration servers. Each test starts its own
 * runtime and resolves services from it with Get. It then starts the service, drives it through
 * the runtime's admin client, phone, Wi-Fi, clock and dialog handles, and watches the service's
 * events. Events are collected in concurrent queues or blocking collections because they are
 * raised off the test thread. The polling helpers ProviderTests.Until and DrRuntime.Eventually
 * wait for effects that land asynchronously. The class belongs to the RuntimeCollection, so xUnit
 * does not run it in parallel with that collection's other classes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Device.Enums;
using MiroNor.MessageCentre.Common;
using MiroNor.MessageCentre.Common.Model;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Common;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.Servers.MessageCentre;
using MiroNor.Tests.DeviceRegistration;
using MiroNor.Tests.TestSupport;
using Xunit;
using ISettings = MiroNor.NotificationReceiver.Portable.Settings.ISettings;
using SentNotification = MiroNor.MessageCentre.API.Common.Notification;
using Strings = MiroNor.NotificationReceiver.Portable.Resources.Strings;

namespace MiroNor.Tests.MessageCentre
{
    /// <summary>The app's BackgroundService in the started and signed-in app, against the stand-in servers.</summary>
    [Collection(RuntimeCollection.Name)]
    public class AppRuntimeTests
    {
        /// <summary>
        /// The one notification the tests send. A TimeSpan of 600 seconds gives ten minutes to
        /// answer, and the star after Reject makes Reject the default button.
        /// </summary>
        private static readonly SentNotification Drill =
            new SentNotification { Priority = Priority.High, TimeSpan = 600, Subject = "Drill", Body = "Meet at the gate", Buttons = "Accept;Reject*" };

        /// <summary>
        /// Reads back from the MessageCentre the button the notification was confirmed with, which
        /// is null while it is unanswered. ContinueWith runs only after the fetch has completed, so
        /// reading t.Result does not block. A failed fetch rethrows there, wrapped in an
        /// AggregateException.
        /// </summary>
        private static Task<string> ConfirmedWith(ReceiverRuntime app, Guid messageId) => app.Admin.GetNotificationAsync(messageId).ContinueWith(t => t.Result.ConfirmedWith);

        [Fact]
        public async Task SigningInLoadsTheReceiverSettingsOfTheConfigurationServerOverTheAppsFactoryDefaults()
        {
            using var app = await ReceiverRuntime.StartAsync();
            var settings = app.Get<ISettings>();

            // The notification centre address is built from this run's host base address and the
            // MessageCentre prefix, so it changes from run to run.
            Assert.Equal(new Uri(app.Host.BaseAddress, MessageCentreServer.Prefix).AbsoluteUri, settings.NotificationCentreUri);
            Assert.Equal((ReceiverTypes.Polling | ReceiverTypes.Socket, NotificationSenderTypes.MessageCentre), (settings.AllowedReceivers, settings.AllowedSenders));
            // These are the served values: a 0.5 volume threshold, 0.3 during a call and a check
            // every 30 seconds. The volume test relies on the 0.5 and the 30 seconds.
            Assert.Equal((0.5, 0.3, TimeSpan.FromSeconds(30)), (settings.ThresholdVolumeLevel, settings.VolumeLevelInActiveCall, settings.CheckingVolumeInterval));
            Assert.Equal((ActionPreference.On, ActionPreference.Off), (settings.PriorityHighShowNotifications, settings.PriorityLowVibrate)); // by their DataMember names
            Assert.Equal("priority_1.wav", settings.PriorityCriticalSoundFilePath); // not served: the app's factory default
        }

        [Fact]
        public async Task TheStartedServiceRegistersItsSocketAndPassesOnWhatTheMessageCentreWritesThereAndTheReplyAndStopEndsIt()
        {
            using var app = await ReceiverRuntime.StartAsync();
            var service = app.Get<IBackgroundService>();
            var manager = new PopupManager(app.Get<ISettings>(), app.Clock, (id, text) => service.ReplyNotificationAsync(id, text)); // as the app's popups answer
            // Every received notification is opened as a popup with sound and without unlock, so
            // manager.Next later yields it.
            service.NotificationReceived += n => manager.Open(n, hasPlaySound: true, requireUnlock: false);
            var listUpdates = 0;
            // Interlocked is used because the event is raised on another thread.
            service.NotificationListUpdated += () => Interlocked.Increment(ref listUpdates);

            await app.StartServiceAsync();
            // Single picks the one socket receiver among the provider's receivers and throws if
            // there is none or more than one.
            var socket = (ISocketNotificationReceiver)app.Get<INotificationProvider>().GetReceivers().Single(r => r is ISocketNotificationReceiver);
            var parameters = app.Parameters;
            // The registration parameters advertise the receivers as the integer value of
            // Polling|Socket, the socket's actual port, and that the port is available.
            Assert.Equal((((int)(ReceiverTypes.Polling | ReceiverTypes.Socket)).ToString(), socket.Port.ToString(), "True"), (parameters["mc.AvailableReceivers"], parameters["mc.CommunicationPort"], parameters["mc.IsCommunicationPortAvailable"]));

            var sent = (await app.Admin.AddAsync("acme", "Notification.Receiver", Drill)).Items.Single();
            // Type Socket shows that the MessageCentre wrote the notification to the socket
            // instead of queueing it for polling.
            Assert.Equal(ProviderType.Socket, sent.Type);
            var popup = manager.Next();
            Assert.Equal(("Drill", sent.NotificationId), (popup.Notification.Subject, popup.Notification.MessageId));
            // Pressing Accept goes through the manager's reply callback to ReplyNotificationAsync.
            // The reply reaches the MessageCentre asynchronously, so the next step polls until it
            // is recorded.
            popup.Press("Accept");
            await ProviderTests.Until(async () => await ConfirmedWith(app, sent.NotificationId) == "Accept", "the reply reached the MessageCentre");
            Assert.True(listUpdates > 0);

            // WaitAsync bounds the stop by ReceiverApp.Wait, so a stop that hangs fails the test
            // instead of blocking it.
            await service.StopAsync().WaitAsync(ReceiverApp.Wait);
            DrRuntime.Eventually(() => socket.State == SocketState.Closed, "the socket closed");
        }

        [Fact]
        public async Task TheServiceKeepsTheVolumeAtTheThresholdAndPassesOnCallStatesUntilItStops()
        {
            using var app = await ReceiverRuntime.StartAsync();
            var service = app.Get<IBackgroundService>();
            var calls = new ConcurrentQueue<CallState>();
            service.CallStatusChanged += c => calls.Enqueue(c.State);

            await app.StartServiceAsync();
            Assert.Equal(0.5, app.Phone.GetVolume()); // the phone was at 0.1
            // A change made with Turn is noticed and pulled back to 0.5 at once. SetVolume below
            // is not noticed, so only the periodic check restores it.
            app.Phone.Turn(0.2);
            Assert.Equal(0.5, app.Phone.GetVolume());
            app.Phone.SetVolume(0.1); // unnoticed: the check every CheckingVolumeInterval finds it
            // Advancing exactly the 30-second CheckingVolumeInterval lets one check run.
            app.Clock.FastForward(TimeSpan.FromSeconds(30));
            Assert.Equal(0.5, app.Phone.GetVolume());
            // While VolumeCanBeChanged is false, the service leaves a lowered volume at 0.1.
            app.Phone.VolumeCanBeChanged = false;
            app.Phone.Turn(0.1);
            Assert.Equal(0.1, app.Phone.GetVolume());
            app.Phone.VolumeCanBeChanged = true;
            app.Phone.Call(CallState.Offhook); // the app then plays alerts at VolumeLevelInActiveCall
            app.Phone.Call(CallState.Idle);
            // Both call states reach the subscriber, in the order they happened.
            Assert.Equal(new[] { CallState.Offhook, CallState.Idle }, calls);

            await service.StopAsync().WaitAsync(ReceiverApp.Wait);
            // After the stop, neither rule applies: the volume stays at 0.1, and Ringing adds
            // nothing to the two recorded states.
            app.Phone.Turn(0.1);
            app.Phone.Call(CallState.Ringing);
            Assert.Equal(0.1, app.Phone.GetVolume());
            Assert.Equal(2, calls.Count);
        }

        [Fact]
        public async Task ALostConnectionShowsTheRegistrationLostAlertAndItsReturnWithdrawsIt()
        {
            using var app = await ReceiverRuntime.StartAsync();
            var service = app.Get<IBackgroundService>();
            var alerts = new ConcurrentQueue<(string, Guid)>();
            service.SystemNotificationAcquired += id => alerts.Enqueue(("show", id));
            service.SystemNotificationExpired += id => alerts.Enqueue(("withdraw", id));
            await app.StartServiceAsync();
            // Waits for the monitor's log line, so the Wi-Fi loss below reaches a monitor that has
            // already seen the registration.
            DrRuntime.Eventually(() => app.Log.Lines.Contains("DeviceRegistration.ConnectionMonitor Device registered."), "the monitor saw the registration");
            // The registration-lost alert has a fixed id, so its show and withdraw events pair up
            // by that id.
            var lost = Notification.RegistrationLostNotificationId;
            Assert.DoesNotContain(("show", lost), alerts); // registered: nothing to show

            // Wi-Fi drops first, and the fast-forward then lets the disconnection timeout run out.
            app.Wifi.Set(WifiState.Disconnected);
            app.Clock.FastForward(TimeSpan.FromSeconds(30)); // WifiDisconnectionTimeout
            DrRuntime.Eventually(() => alerts.Contains(("show", lost)), "the loss was passed on");
            // The alert can be fetched like a notification by its id. It is critical and carries
            // the localized registration-or-Wi-Fi-lost header.
            var alert = await service.GetNotificationAsync(lost);
            Assert.Equal((Priority.Critical, Strings.Header_RegistrationOrWiFiLostWarning), (alert.Priority, alert.Subject));
            app.Wifi.Set(WifiState.Connected);
            // SkipWhile makes sure the withdrawal that counts is one raised after the show.
            DrRuntime.Eventually(() => alerts.SkipWhile(a => a.Item1 != "show").Contains(("withdraw", lost)), "the return was passed on");

            // There is exactly one show, and every event concerns the lost-registration id.
            Assert.Single(alerts, a => a.Item1 == "show");
            Assert.All(alerts, a => Assert.Equal(lost, a.Item2));
        }

        [Fact]
        public async Task WhileTheAppIsPausedNotificationsAreAnsweredAutomaticallyAndAfterResumingTheyAreShown()
        {
            using var app = await ReceiverRuntime.StartAsync();
            // A BlockingCollection lets the test assert that it is empty and also wait, with a
            // timeout, for the next item.
            var received = new BlockingCollection<INotification>();
            (await app.StartServiceAsync()).NotificationReceived += received.Add;
            var control = app.Get<IAppControl>();

            // Pausing first asks through a dialog, so the task completes only after the dialog is
            // answered. Its result is true when the app paused.
            var pausing = control.TryPauseAsync(AppControl.TriggeredByUser);
            app.Dialog.Next().Answer(true);
            Assert.True(await pausing.WaitAsync(ReceiverApp.Wait));
            var whilePaused = (await app.Admin.AddAsync("acme", "Notification.Receiver", Drill)).Items.Single().NotificationId;
            // While paused, the app answers each arriving notification itself with the text Auto
            // reply and raises no NotificationReceived.
            await ProviderTests.Until(async () => await ConfirmedWith(app, whilePaused) == "Auto reply", "the notification was answered");
            Assert.Empty(received);

            var resuming = control.TryResumeAsync();
            app.Dialog.Next().Answer(true);
            Assert.True(await resuming.WaitAsync(ReceiverApp.Wait));
            app.Clock.FastForward(TimeSpan.FromSeconds(1)); // the app takes one message a second
            var afterResume = (await app.Admin.AddAsync("acme", "Notification.Receiver", Drill)).Items.Single().NotificationId;
            // The notification sent after resuming is raised as usual and stays unanswered, so its
            // ConfirmedWith is null.
            Assert.True(received.TryTake(out var shown, ReceiverApp.Wait));
            Assert.Equal(afterResume, shown.MessageId);
            Assert.Null(await ConfirmedWith(app, afterResume));
        }
    }
}
