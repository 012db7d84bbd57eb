using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.App
{
    /// <summary>Notifications sent through the MessageCentre's admin route, shown as alerts and replied to on the stand-in phone.</summary>
    [Collection(RuntimeCollection.Name)]
    public sealed class AlertTests
    {
        /// <summary>
        /// The markup should not reach the shown text: the first test expects the plain sentence in
        /// the web view.
        /// </summary>
        private const string Body = "<p>Please leave the building by the <b>north exit</b>.</p>";

        [Fact]
        public void ACriticalNotificationShowsAsAnAlertWithSoundAndVibration()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();

            app.Send(1, "Fire drill", Body, "Coming*;Not in office");

            var screen = app.Phone.WaitFor("TextView#subject_text \"Fire drill\"");
            Assert.Contains("WebView#message_web_view \"Please leave the building by the north exit.\"", screen);
            Assert.Contains("-- sound playing: priority_1.wav (looping)", screen);
            Assert.Contains("-- vibrating", screen);
            Assert.Contains("TextView#SlideLabel \"Slide to open\"", screen);

            // The reply buttons are only expected after the slide, so they are checked on the dump
            // the swipe returns.
            screen = app.Phone.Do("swipe");
            Assert.Contains("Button#action_button \"Coming\"", screen);
            Assert.Contains("Button#action_button \"Not in office\"", screen);
        }

        [Fact]
        public void TheTappedReplyReachesTheServer()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            var id = app.Send(1, "Fire drill", Body, "Coming*;Not in office");
            app.Phone.WaitFor("Slide to open");
            app.Phone.Do("swipe");

            app.Phone.Do("tap Not in office");

            var screen = app.Phone.WaitFor("Fire drill | Replied with 'Not in office'"); // stored, then sent, in the background
            // Replying must also stop the looping alert sound.
            Assert.DoesNotContain("-- sound playing", screen);
            // The reply is sent after it is stored locally, so the server's copy is polled until
            // ConfirmedWith is set.
            app.Phone.WaitFor(_ => app.MessageCentre.GetNotificationAsync(id).Result.ConfirmedWith != null, "the reply on the server");
            Assert.Equal("Not in office", app.MessageCentre.GetNotificationAsync(id).Result.ConfirmedWith);
        }

        [Fact]
        public void AnExpiredNotificationWithoutButtonsOpensFromTheList()
        {
            using var app = AppRuntime.Boot();
            app.SignIn();
            app.Send(1, "Fire drill", Body, "", seconds: 2); // no buttons: no default reply
            app.Phone.WaitFor("Slide to open");
            app.Phone.Do("swipe");
            app.Phone.Do("tap Close");
            app.Phone.Do("tap Ok"); // "The notification is still active"
            // Waits 2.5 s, half a second past the notification's two-second lifetime, so the sync
            // finds it expired.
            System.Threading.Thread.Sleep(2500);

            app.Phone.Do("swipe #recycler_view"); // the sync completes the expired one with its default button: none
            app.Phone.WaitFor("Fire drill | Replied with ''");
            // Opening the expired item must not crash, and its response line shows an empty reply.
            var screen = app.Phone.Do("tap Fire drill");
            Assert.DoesNotContain("-- crashed", screen);
            Assert.Contains("TextView#responded_at_text \"Response:  at ", screen);
        }
    }
}
