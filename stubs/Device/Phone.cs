// Stand-in for the phone (no Android device here): boots the app (021's NotificationReceiverApplication, then its
// launcher StartupActivity) on the Android stand-in as Android does, shows its screen as text (the activity's views,
// dialogs, snackbar, status-bar notifications, sounds, vibration) and does what a user or the phone does, one typed
// command at a time. The console program (Program.cs) and the tests drive it the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using MiroNor.Common.Droid.Activities;
using MiroNor.NotificationReceiver.Droid;
using Xamarin.Essentials;
using PushReceiver = MiroNor.Sense.PushNotification.Droid.PnsReceiver;

namespace MiroNor.Device
{
    /// <summary>The phone with the app on it.</summary>
    public sealed class Phone : IDisposable
    {
        public const string Help = @"Commands (targets: #id, a visible text, text[N] for the N-th match, [N] for the N-th list item):
  tap TARGET                 tap a view, list item, menu or drawer item, dialog button or snackbar action
  type TARGET TEXT           type TEXT into a field (replacing its text)
  signin USER@CID[=>HOST]    type the name into the sign-in field and tap Sign in (=>HOST: the phone's servers)
  back                       the Back key (closes a dialog, then the drawer, then the activity)
  menu                       open the drawer (the toolbar's menu button)
  drawer ITEM                open the drawer item ITEM (e.g. drawer Account)
  swipe [TARGET]             pull a list down to refresh, or slide a slider all the way
  permission NAME allow|deny [never]   the answer to the app's permission requests (NAME e.g. CALL_PHONE)
  push JSON                  deliver a push message: {""type"": ..., ""data"": {...}, ""notification"": {...}}
  wifi on|off                switch the Wi-Fi
  call ringing [NUMBER]|offhook|idle   the phone's call state
  charger on|off             plug or unplug the charger
  notification tap ID [ACTION] | dismiss ID   tap a status-bar notification (or its action, by number or title), or swipe it away
  wait N                     let N seconds pass
  restart                    switch the phone off and on again (the app starts from what it saved)
  screen                     show the screen again
  log [N]                    the last N (20) lines of the logcat
  help                       this list
  quit                       switch the phone off";

        private static readonly TimeSpan LaunchTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);

        private readonly string _home;
        private readonly string _dataFolder = AndroidRuntime.DataFolder;
        private readonly string _assetsFolder = AndroidRuntime.AssetsFolder;
        private readonly HashSet<string> _answered = new HashSet<string>();

        public Phone(PhoneSettings settings = null)
        {
            Settings = settings ?? new PhoneSettings();
            _home = Environment.GetEnvironmentVariable("HOME");
        }

        public PhoneSettings Settings { get; }

        /// <summary>The app, once booted.</summary>
        public NotificationReceiverApplication App { get; private set; }

        /// <summary>True once "quit" was given.</summary>
        public bool IsOff { get; private set; }

        /// <summary>
        /// Switches the phone on: the app's Application is created (constructor, OnCreate), then its launcher activity
        /// starts; returns the screen once the launch has left the startup screen (or gave up).
        /// </summary>
        public string Boot()
        {
            // 008's SQLiteProvider keeps the database in the personal folder, which .NET finds on Linux as $HOME/Documents
            // (Android: the app's files folder): the phone's data folder is the home.
            Directory.CreateDirectory(Path.Combine(Settings.DataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Settings.DataFolder);
            AndroidRuntime.DataFolder = Settings.DataFolder;
            AndroidRuntime.AssetsFolder = Settings.AssetsFolder;
            AndroidRuntime.PackageName = "mironor.notificationreceiver.droid";
            AndroidRuntime.Label = "Notification Receiver";
            if (Application.Context != null)
            {
                // An earlier app ran in this process: the new one starts as in a new process, without its service locator.
                typeof(MiroNor.Common.Device.ServiceLocator).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }

            App = (NotificationReceiverApplication)AndroidRuntime.Boot(typeof(NotificationReceiverApplication), typeof(StartupActivity));
            Until(() => AndroidRuntime.LastCrash != null || AndroidRuntime.Run(() => AndroidRuntime.CurrentActivity is { } a && a is not StartupActivity), LaunchTimeout);
            return Settle();
        }

        /// <summary>Does what the command says; returns what the phone shows afterwards (or the answer, e.g. help).</summary>
        public string Do(string command)
        {
            var words = (command ?? string.Empty).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return Screen();
            var verb = words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string note = null;

            switch (verb)
            {
                case "help":
                case "?":
                    return Help;
                case "quit":
                case "exit":
                    IsOff = true;
                    return "bye";
                case "screen":
                    return Screen();
                case "log":
                    var count = args.Length > 0 && int.TryParse(args[0], out var n) ? n : 20;
                    return string.Join(Environment.NewLine, AndroidRuntime.Logcat.TakeLast(count));
                case "restart":
                    return Restart();
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(args.FirstOrDefault() ?? "1", CultureInfo.InvariantCulture)));
                    break;
                case "tap":
                    if (!ScreenDump.Tap(rest)) note = $"nothing to tap as \"{rest}\"";
                    break;
                case "type":
                    var field = rest.Split(' ', 2);
                    if (!ScreenDump.Type(field[0], field.Length > 1 ? field[1] : string.Empty)) note = $"no field to type in as \"{field[0]}\"";
                    break;
                case "signin":
                    var name = rest.Contains("=>") ? rest : rest + "=>" + Settings.ServerAddress;
                    if (!ScreenDump.Type("#sign_in_username", name) || !ScreenDump.Tap("#sign_in_button")) note = "no sign-in screen";
                    break;
                case "back":
                    ScreenDump.Back();
                    break;
                case "menu":
                    if (!ScreenDump.Tap("menu")) note = "no drawer";
                    break;
                case "drawer":
                    if (!ScreenDump.Tap(rest)) note = $"no drawer item \"{rest}\"";
                    break;
                case "swipe":
                    if (!ScreenDump.Swipe(rest.Length == 0 ? null : rest)) note = "nothing to swipe";
                    break;
                case "permission":
                    if (args.Length < 2) return "permission NAME allow|deny [never]";
                    var permission = args[0].Contains('.') ? args[0] : "android.permission." + args[0].ToUpperInvariant();
                    AndroidRuntime.SetPermission(permission, args[1] == "allow", args.Length > 2 && args[2] == "never");
                    _answered.Add(permission);
                    break;
                case "push":
                    AndroidRuntime.Broadcast(new Intent(PushReceiver.ActionReceive).PutExtra(PushReceiver.ExtraPayload, rest));
                    break;
                case "wifi":
                    AndroidRuntime.SetWifi(IsOn(args));
                    break;
                case "call":
                    var state = args.FirstOrDefault()?.ToLowerInvariant() switch
                    {
                        "ringing" => Android.Telephony.CallState.Ringing,
                        "offhook" => Android.Telephony.CallState.Offhook,
                        "idle" => Android.Telephony.CallState.Idle,
                        _ => (Android.Telephony.CallState?)null,
                    };
                    if (state == null) return "call ringing [NUMBER]|offhook|idle";
                    AndroidRuntime.SetCallState(state.Value, args.ElementAtOrDefault(1));
                    break;
                case "charger":
                    Charger(IsOn(args));
                    break;
                case "notification":
                    note = StatusBar(args);
                    break;
                default:
                    return $"unknown command \"{verb}\" (help lists them)";
            }

            var screen = Settle();
            return note == null ? screen : "(" + note + ")" + Environment.NewLine + screen;
        }

        /// <summary>Plugs the charger in or out (the Xamarin.Essentials battery the app reads).</summary>
        public static void Charger(bool plugged) =>
            Battery.Simulated = plugged
                ? new BatteryInfoChangedEventArgs(0.8, BatteryState.Charging, BatteryPowerSource.AC)
                : new BatteryInfoChangedEventArgs(0.8, BatteryState.Discharging, BatteryPowerSource.Battery);

        /// <summary>What the phone shows: the screen of the app, the status bar, sound and vibration.</summary>
        public string Screen()
        {
            AndroidRuntime.WaitForIdle(TimeSpan.FromSeconds(1));
            return Capture();
        }

        /// <summary>The screen as it is now.</summary>
        private static string Capture()
        {
            var text = new StringBuilder(ScreenDump.Dump());
            var notifications = AndroidRuntime.Notifications;
            if (notifications.Count > 0)
            {
                text.AppendLine("-- status bar");
                foreach (var posted in notifications)
                {
                    var extras = posted.Notification.Extras;
                    text.Append($"  notification {posted.Id}: \"{extras?.GetString(Notification.ExtraTitle)}\" \"{extras?.GetString(Notification.ExtraText)}\"");
                    if (posted.IsOngoing) text.Append(" (ongoing)");
                    var actions = posted.Notification.Actions ?? Array.Empty<Notification.Action>();
                    for (var i = 0; i < actions.Length; i++) text.Append($" [{i}: {actions[i].Title}]");
                    text.AppendLine();
                }
            }

            foreach (var sound in AndroidRuntime.SoundsPlaying) text.AppendLine("-- sound playing: " + sound);
            if (AndroidRuntime.Vibrating) text.AppendLine("-- vibrating");
            if (AndroidRuntime.LastCrash != null) text.AppendLine("-- crashed: " + AndroidRuntime.LastCrash.GetBaseException().Message);
            return text.ToString();
        }

        /// <summary>Waits until the screen shows <paramref name="text"/>; returns that screen (throws with the last screen after the timeout).</summary>
        public string WaitFor(string text, TimeSpan? timeout = null) => WaitFor(screen => screen.Contains(text, StringComparison.Ordinal), text, timeout);

        /// <summary>Waits until the screen meets <paramref name="condition"/>; returns that screen (throws with the last screen after the timeout).</summary>
        public string WaitFor(Func<string, bool> condition, string what, TimeSpan? timeout = null)
        {
            string screen = null;
            if (Until(() => condition(screen = Capture()), timeout ?? TimeSpan.FromSeconds(15)))
            {
                // What the main thread still had to do for it shows too (when the condition still holds).
                var settled = Screen();
                return condition(settled) ? settled : screen;
            }

            throw new TimeoutException($"the phone does not show {what}:{Environment.NewLine}{screen}{Environment.NewLine}"
                                       + string.Join(Environment.NewLine, AndroidRuntime.Logcat.TakeLast(15)));
        }

        /// <summary>
        /// Switches the phone off: the app's activities and services end, its modules shut down; what it saved stays in
        /// the data folder for the next <see cref="Boot"/>.
        /// </summary>
        public void PowerOff()
        {
            if (App == null) return;
            AndroidRuntime.PowerOff();
            App.Terminated.Wait(TimeSpan.FromSeconds(10));
            App = null;
        }

        /// <summary>Switches the phone off and on again; returns the screen after the launch.</summary>
        public string Restart()
        {
            PowerOff();
            return Boot();
        }

        /// <summary>Switches the phone off and gives the process back what it changed (home folder, battery, permission answers, folders).</summary>
        public void Dispose()
        {
            PowerOff();
            Battery.Simulated = null;
            foreach (var permission in _answered) AndroidRuntime.SetPermission(permission, true);
            AndroidRuntime.DataFolder = _dataFolder;
            AndroidRuntime.AssetsFolder = _assetsFolder;
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        /// <summary>Lets the app settle: the screen is returned once it has not changed for a moment (or after a few seconds).</summary>
        private string Settle()
        {
            var screen = Capture();
            var quietSince = DateTime.UtcNow;
            var until = DateTime.UtcNow + SettleTimeout;
            while (DateTime.UtcNow < until && DateTime.UtcNow - quietSince < Quiet)
            {
                Thread.Sleep(25);
                var next = Capture();
                if (next == screen) continue;
                screen = next;
                quietSince = DateTime.UtcNow;
            }

            return screen;
        }

        private static string StatusBar(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var id)) return "notification tap ID [ACTION] | dismiss ID";
            var posted = AndroidRuntime.Notifications.FirstOrDefault(p => p.Id == id);
            if (posted == null) return $"no notification {id} in the status bar";
            if (args[0] == "dismiss")
            {
                if (!posted.IsClearable) return $"notification {id} cannot be swiped away";
                AndroidRuntime.DismissNotification(id);
                return null;
            }

            var action = -1;
            if (args.Length > 2)
            {
                var title = string.Join(" ", args.Skip(2));
                var actions = posted.Notification.Actions ?? Array.Empty<Notification.Action>();
                action = int.TryParse(title, out var index) ? index : Array.FindIndex(actions, a => string.Equals(a.Title, title, StringComparison.OrdinalIgnoreCase));
                if (action < 0 || action >= actions.Length) return $"notification {id} has no action \"{title}\"";
            }

            AndroidRuntime.TapNotification(id, action);
            return null;
        }

        private static bool IsOn(string[] args) => !string.Equals(args.FirstOrDefault(), "off", StringComparison.OrdinalIgnoreCase);

        private static bool Until(Func<bool> condition, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(20);
            }

            return true;
        }
    }
}
