/*
 * Publishes the shortcuts gathered by ShortcutManagerBase to the Android launcher as dynamic
 * shortcuts, and removes them on suppression. Each shortcut becomes a ShortcutInfo template, with
 * plain ones wrapped using default appearance, and the whole set replaces the published one on the
 * UI thread. Below API 25 both operations return early, which matters because the platform service
 * is fetched only on 25 and up.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Log;

namespace MiroNor.Common.Droid.Device
{
    public sealed class ShortcutManager : ShortcutManagerBase
    {
        private readonly Context _context;
        [NotNull] private readonly IUIThread _uiThread;
        private readonly Android.Content.PM.ShortcutManager _shortcutManager;

        public ShortcutManager(
            [NotNull] IEnumerable<IHasShortcuts> shortcutsProviders,
            [NotNull] Common.Application.IAppLifetime appLifetime,
            [NotNull] Context context,
            [NotNull] IUIThread uiThread,
            [NotNull] ILogging logging
        ) : base(shortcutsProviders, appLifetime, logging)
        {
            _context = context;

            if ((int) Android.OS.Build.VERSION.SdkInt >= 25)
            {
                // Stays null below API 25; the version checks in InternalPublish and
                // InternalSuppress keep it from being used in that case.
                _shortcutManager = (Android.Content.PM.ShortcutManager)Android.App.Application.Context.GetSystemService(Context.ShortcutService);
            }

            _uiThread = uiThread;
        }

        protected override void InternalPublish(IEnumerable<IShortcut> shortcuts)
        {
            if ((int) Android.OS.Build.VERSION.SdkInt < 25)
            {
                Logging.Diagnostic($"Shortcuts aren't supported on API level {Android.OS.Build.VERSION.SdkInt}");
                return;
            }

            var items = shortcuts
                       .Select(s =>
                        {
                            var androidShortcut = s as IAndroidShortcut;
                            if (androidShortcut == null)
                            {
                                Logging.Warning("Shortcut with `" + s.Key + "` is not supported by Android. Applied default appearance.");
                                // Wrapped without an icon; the resulting template can still be
                                // null, and such entries are dropped below.
                                androidShortcut = s.AsAndroidShortcut(_context);
                            }

                            return androidShortcut.Template;
                        })
                       .Where(t => t != null)
                       .ToList();

            // SetDynamicShortcuts replaces every previously published dynamic shortcut, so an
            // empty list clears them all.
            _uiThread.Run(() => { _shortcutManager.SetDynamicShortcuts(items); });
        }

        protected override void InternalSuppress()
        {
            Logging.Diagnostic("Suppress all published shortcuts.");

            if ((int) Android.OS.Build.VERSION.SdkInt < 25)
            {
                return;
            }

            // Runs on the UI thread like publishing, so suppress and publish reach the platform
            // service in the order they were queued there.
            _uiThread.Run(() => { _shortcutManager.RemoveAllDynamicShortcuts(); });
        }
    }
}
