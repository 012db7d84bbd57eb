/*
 * Turns a platform-neutral IShortcut into an Android launcher shortcut. AsAndroidShortcut wraps
 * the shortcut in AndroidShortcut, which forwards its members to the wrapped one and, on API 25
 * and up, builds a ShortcutInfo template. The template's intent opens ShortcutActivity with the
 * shortcut key as an extra. On launch, that activity hands the key to the registered
 * IShortcutManager, opens the app's launch screen if it is alone in its task, and then closes
 * itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.AppCompat.App;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;

namespace MiroNor.Common.Droid.Device
{
    public static class ShortcutExtensions
    {
        private class AndroidShortcut : IAndroidShortcut
        {
            private const string ShortcutKey = "key";
            private readonly IShortcut _shortcut;

            public AndroidShortcut(IShortcut shortcut, Context context, Icon icon = default)
            {
                // Assigned first, because Key, Title and Subtitle used below read through it.
                _shortcut = shortcut;

                // Below API 25, Template stays null and ShortcutManager leaves such entries out.
                if ((int) Build.VERSION.SdkInt < 25)
                    return;

                var intent = new Intent(context, typeof(ShortcutActivity));
                intent.SetAction(Intent.ActionView);
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

                var bundle = new Bundle();
                bundle.PutString(ShortcutKey, shortcut.Key);
                intent.PutExtras(bundle);

                // The shortcut key also serves as the ShortcutInfo id, so two shortcuts with the
                // same key get the same id.
                var shortcutBuilder = new ShortcutInfo.Builder(context, Key)
                                     .SetShortLabel(Title)
                                     ?.SetIntent(intent);

                // The long label is set only for a subtitle with visible text; otherwise only the
                // short title is shown.
                if (!string.IsNullOrWhiteSpace(Subtitle))
                {
                    shortcutBuilder = shortcutBuilder?.SetLongLabel(Subtitle);
                }

                if (icon != null)
                {
                    shortcutBuilder = shortcutBuilder?.SetIcon(icon);
                }

                Template = shortcutBuilder?.Build();
            }

            public ShortcutInfo Template { get; }

            public string Key => _shortcut.Key;
            public string Title => _shortcut.Title;
            public string Subtitle => _shortcut.Subtitle;
            public bool Active => _shortcut.Active;

            public int Order
            {
                get => _shortcut.Order;
                set => _shortcut.Order = value;
            }

            public event Action<IShortcut> Updated
            {
                add => _shortcut.Updated += value;
                remove => _shortcut.Updated -= value;
            }

            public void SetActive(bool state)
            {
                _shortcut.SetActive(state);
            }

            public void Perform()
            {
                _shortcut.Perform();
            }

            [Activity(NoHistory = true)]
            private class ShortcutActivity : AppCompatActivity
            {
                protected override void OnCreate(Bundle savedInstanceState)
                {
                    // Read from the extra the wrapper's intent carries; a missing, empty or
                    // whitespace key is not passed on.
                    var shortcutKey = Intent?.Extras?.GetString(ShortcutKey);

                    base.OnCreate(savedInstanceState);

                    if (!string.IsNullOrWhiteSpace(shortcutKey))
                    {
                        ServiceLocator.Instance.GetService<IShortcutManager>().Instance?.Handle(shortcutKey);
                    }

                    // When this activity is the task root, nothing of the app lies beneath it, so
                    // the launch screen is started rather than leaving the user with nothing after
                    // Finish.
                    if (IsTaskRoot)
                        StartActivity(PackageManager.GetLaunchIntentForPackage(PackageName));

                    Finish();
                }
            }
        }

        public static IAndroidShortcut AsAndroidShortcut([NotNull] this IShortcut shortcut, [NotNull] Context context, Icon icon = default)
        {
            // A null shortcut yields null, despite the NotNull annotation.
            if (shortcut == null)
                return null;

            return new AndroidShortcut(shortcut, context, icon);
        }
    }
}
