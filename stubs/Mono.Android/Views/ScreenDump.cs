// Stand-in for the phone's screen (no Android counterpart): prints what the current activity shows as text (title,
// options menu, views with their ids, texts and states, list items, drawer menu, open dialogs, snackbar) and performs
// what a finger does (tap a view, menu item, dialog button or snackbar action; type into a field; swipe/slide; back).
// Targets are "#idName" or a visible text (exact, else contained), optionally followed by "[N]" for the N-th match;
// "[N]" alone is the N-th item of the first list. Everything runs on the main thread (AndroidRuntime.Run).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.Res;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Snackbar;

namespace Android.Views
{
    public static class ScreenDump
    {
        /// <summary>The screen of the current activity as text.</summary>
        public static string Dump() => AndroidRuntime.Run(() => Dump(AndroidRuntime.CurrentActivity));

        /// <summary>What <paramref name="activity"/> and the dialogs and snackbar over it show, as text.</summary>
        public static string Dump(Activity activity)
        {
            var text = new StringBuilder();
            if (activity == null) text.AppendLine("(no activity)");
            else
            {
                text.AppendLine($"== {activity.GetType().Name}" + (string.IsNullOrEmpty(activity.Title) ? string.Empty : $" \"{activity.Title}\""));
                var menu = Items(activity.Window.Menu).Select(MenuItemText).ToList();
                if (menu.Count > 0) text.AppendLine("menu: " + string.Join("  ", menu));
                Write(text, activity.Window.DecorView, 0);
            }

            foreach (var dialog in Dialog.Showing)
            {
                text.AppendLine("== dialog" + (dialog.Title != null ? $" \"{dialog.Title}\"" : string.Empty));
                Write(text, dialog.Window.DecorView, 1);
            }

            if (Snackbar.Current is { } snackbar)
                text.AppendLine($"== snackbar \"{snackbar.Text}\"" + (snackbar.ActionText != null ? $" [{snackbar.ActionText}]" : string.Empty));
            return text.ToString();
        }

        /// <summary>Taps a view, menu item, dialog button or snackbar action; false if nothing matched.</summary>
        public static bool Tap(string target) => AndroidRuntime.Run(() => Tap(AndroidRuntime.CurrentActivity, target));

        public static bool Tap(Activity activity, string target)
        {
            var snackbar = Snackbar.Current;
            if (snackbar?.ActionText != null && Matches(snackbar.ActionText, Strip(target, out _)) && snackbar.ActionView.PerformClick()) return true;

            var top = Dialog.Showing.LastOrDefault();
            if (top != null) return Click(Find(top.Window.DecorView, target));
            if (activity == null) return false;

            var name = Strip(target, out _);
            var option = Items(activity.Window.Menu).FirstOrDefault(i => Matches(i.Title, name) || "#" + ResourceTable.GetEntryName(i.ItemId) == name);
            if (option != null)
                return option.ActionView != null ? Click(option.ActionView) : activity.OnOptionsItemSelected(option);

            foreach (var navigation in All(activity.Window.DecorView).OfType<NavigationView>())
            {
                var item = Items(navigation.Menu).FirstOrDefault(i => Matches(i.Title, name));
                if (item == null) continue;
                var drawer = navigation.Parent as DrawerLayout;
                if (drawer != null && !drawer.IsDrawerOpen(navigation)) drawer.OpenDrawer(navigation);
                navigation.Post(() => navigation.PerformItemSelected(item));
                return true;
            }

            if (name == "menu" || name == "≡")
            {
                var toolbar = All(activity.Window.DecorView).OfType<AndroidX.AppCompat.Widget.Toolbar>().FirstOrDefault(v => v.IsShown);
                if (toolbar != null && toolbar.PerformNavigationClick()) return true;
            }

            return Click(Find(activity.Window.DecorView, target));
        }

        /// <summary>Types text into a field (replacing its text).</summary>
        public static bool Type(string target, string text) => AndroidRuntime.Run(() =>
        {
            var root = Dialog.Showing.LastOrDefault()?.Window.DecorView ?? AndroidRuntime.CurrentActivity?.Window.DecorView;
            var view = root == null ? null : Find(root, target);
            var field = view as EditText ?? (view == null ? null : All(view).OfType<EditText>().FirstOrDefault());
            if (field == null || !field.Enabled) return false;
            field.Text = text;
            return true;
        });

        /// <summary>Swipes a view: pulls a refresh layout down, or slides a slider's handle all the way.</summary>
        public static bool Swipe(string target) => AndroidRuntime.Run(() =>
        {
            var root = Dialog.Showing.LastOrDefault()?.Window.DecorView ?? AndroidRuntime.CurrentActivity?.Window.DecorView;
            var view = root == null ? null : target == null ? root : Find(root, target);
            if (view == null) return false;

            for (var v = view; v != null; v = v.Parent)
                if (v is SwipeRefreshLayout refresh) return refresh.PerformRefresh();
            var refreshInside = All(view).OfType<SwipeRefreshLayout>().FirstOrDefault(v => v.IsShown);
            if (refreshInside != null) return refreshInside.PerformRefresh();

            var handle = All(view).FirstOrDefault(v => v.IsShown && v.HasTouchListeners);
            if (handle == null) return false;
            var now = Environment.TickCount64;
            handle.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 0, 0, 0));
            // A real finger sends many moves over time. Here a single move of 100000 pixels
            // carries the same timestamp as the down.
            handle.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Move, 100000, 0, 0));
            handle.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, 100000, 0, 0));
            return true;
        });

        /// <summary>The Back key: the top dialog, else an open drawer, else the current activity gets it.</summary>
        public static void Back() => AndroidRuntime.Run(() =>
        {
            var dialog = Dialog.Showing.LastOrDefault();
            if (dialog != null)
            {
                dialog.OnBackPressed();
                return;
            }

            var activity = AndroidRuntime.CurrentActivity;
            var drawer = activity == null ? null : All(activity.Window.DecorView).OfType<DrawerLayout>().FirstOrDefault(d => d.Drawers.Any(d.IsDrawerOpen));
            if (drawer != null) drawer.CloseDrawers();
            else activity?.OnBackPressed();
        });

        private static void Write(StringBuilder text, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var line = Describe(view);
            if (line != null)
            {
                text.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }

            switch (view)
            {
                case RecyclerView list:
                    var number = 0;
                    foreach (var holder in list.ViewHolders)
                    {
                        number++;
                        if (holder.ItemView.Visibility == ViewStates.Visible)
                            text.Append(' ', depth * 2).AppendLine($"{number}. {Flatten(holder.ItemView)}");
                    }

                    return;
                case NavigationView navigation:
                    var drawer = navigation.Parent as DrawerLayout;
                    if (drawer == null || drawer.IsDrawerOpen(navigation))
                        foreach (var item in Items(navigation.Menu)) text.Append(' ', depth * 2).AppendLine("- " + MenuItemText(item));
                    return;
                case ViewGroup group:
                    var drawerLayout = group as DrawerLayout;
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        var child = group.GetChildAt(i);
                        if (drawerLayout != null && drawerLayout.Drawers.Contains(child) && !drawerLayout.IsDrawerOpen(child) && child is not NavigationView) continue;
                        Write(text, child, depth);
                    }

                    return;
            }
        }

        /// <summary>One line for a view worth showing, or null for a plain container.</summary>
        private static string Describe(View view)
        {
            var id = view.Id != View.NoId && view.Id != Android.Resource.Id.Content ? "#" + (ResourceTable.GetEntryName(view.Id) ?? view.Id.ToString()) : string.Empty;
            var flags = Flags(view);
            switch (view)
            {
                case EditText edit:
                    return $"{Kind(view)}{id} \"{edit.Text}\"" + (string.IsNullOrEmpty(edit.Text) && edit.Hint != null ? $" (hint: {edit.Hint})" : string.Empty) + flags;
                case TextView textView:
                    return string.IsNullOrEmpty(textView.Text) && id.Length == 0 ? null : $"{Kind(view)}{id} \"{textView.Text}\"{flags}";
                case Android.Webkit.WebView web:
                    var content = web.Text ?? web.Url ?? string.Empty;
                    return $"{Kind(view)}{id} \"{(content.Length > 400 ? content.Substring(0, 400) + "..." : content)}\"";
                case ProgressBar progress:
                    return $"{Kind(view)}{id} " + (progress.Indeterminate ? "(busy)" : $"{progress.Progress}/{progress.Max}");
                case ImageView image:
                    return $"{Kind(view)}{id}" + (image.ImageResource != 0 ? $" [{ResourceTable.GetEntryName(image.ImageResource)}]" : string.Empty)
                           + flags;
                case RecyclerView list:
                    return $"list{id} ({list.ViewHolders.Count} items)";
                case SwipeRefreshLayout refresh:
                    return refresh.Refreshing ? $"{Kind(view)}{id} (refreshing)" : null;
                case NavigationView navigation:
                    var drawer = navigation.Parent as DrawerLayout;
                    return $"drawer{id} " + (drawer == null || drawer.IsDrawerOpen(navigation) ? "(open)" : "(closed: tap \"menu\")");
                default:
                    return id.Length > 0 && (view.HasClickListeners || view.Clickable) ? $"{Kind(view)}{id}{flags}" : null;
            }
        }

        private static string Kind(View view) => view.GetType().Name;

        private static string Flags(View view)
        {
            var flags = new List<string>();
            if (!view.Enabled) flags.Add("disabled");
            if (view.Animation != null && !view.Animation.HasEnded) flags.Add("spinning");
            if (view.Alpha < 1f) flags.Add("faded");
            return flags.Count == 0 ? string.Empty : " (" + string.Join(", ", flags) + ")";
        }

        /// <summary>A list item on one line: its texts and its tappable ids.</summary>
        private static string Flatten(View item)
        {
            var parts = new List<string>();
            foreach (var view in All(item).Where(v => v.IsShownWithin(item)))
            {
                switch (view)
                {
                    case TextView text when !string.IsNullOrEmpty(text.Text):
                        parts.Add(text.Text);
                        break;
                    default:
                        if (view != item && view.Id != View.NoId && (view.HasClickListeners || view.Clickable))
                            parts.Add("[#" + ResourceTable.GetEntryName(view.Id) + "]");
                        break;
                }
            }

            return string.Join(" | ", parts) + Flags(item);
        }

        private static string MenuItemText(IMenuItem item)
        {
            var badge = item.ActionView == null ? null : string.Join(" ", All(item.ActionView).OfType<TextView>().Where(t => t.IsShownWithin(item.ActionView) && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text));
            return "[" + item.Title + (string.IsNullOrEmpty(badge) ? string.Empty : " " + badge) + "]" + (item.IsChecked ? "*" : string.Empty) ;
        }

        private static IEnumerable<IMenuItem> Items(IMenu menu) =>
            Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(i => i.IsVisible);

        private static IEnumerable<View> All(View root)
        {
            yield return root;
            if (root is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in All(group.GetChildAt(i)))
                        yield return child;
        }

        private static bool IsShownWithin(this View view, View root)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible) return false;
                if (v == root) return true;
            }

            return true;
        }

        private static string Strip(string target, out int index)
        {
            index = 1;
            target = (target ?? string.Empty).Trim();
            var open = target.LastIndexOf('[');
            if (open >= 0 && target.EndsWith("]") && int.TryParse(target.Substring(open + 1, target.Length - open - 2), out var n))
            {
                index = n;
                target = target.Substring(0, open).Trim();
            }

            return target;
        }

        private static bool Matches(string text, string target) => text != null && string.Equals(text.Trim(), target, StringComparison.OrdinalIgnoreCase);

        /// <summary>The view a target names among the visible views under <paramref name="root"/>.</summary>
        private static View Find(View root, string target)
        {
            var name = Strip(target, out var index);
            var visible = All(root).Where(v => v.IsShownWithin(root)).ToList();
            if (name.Length == 0)
                return visible.OfType<RecyclerView>().FirstOrDefault()?.ViewHolders.ElementAtOrDefault(index - 1)?.ItemView;

            List<View> matches;
            if (name.StartsWith("#"))
                matches = visible.Where(v => v.Id != View.NoId && string.Equals("#" + ResourceTable.GetEntryName(v.Id), name, StringComparison.OrdinalIgnoreCase)).ToList();
            else
            {
                matches = visible.Where(v => v is TextView t && Matches(t.Text, name)).ToList();
                if (matches.Count == 0)
                    matches = visible.Where(v => v is TextView t && t.Text != null && t.Text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            return matches.ElementAtOrDefault(index - 1);
        }

        /// <summary>Clicks the view or its nearest clickable ancestor, as a touch does.</summary>
        private static bool Click(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                if (!v.HasClickListeners && !v.Clickable) continue;
                return v.Enabled && v.PerformClick();
            }

            return false;
        }
    }
}
