// Stand-in for Android.App.Dialog and Android.App.AlertDialog (Mono.Android) with Android.Content.IDialogInterface and
// DialogClickEventArgs: a dialog has its own window; shown dialogs are kept in Dialog.Showing (last on top) so the device
// program can print and answer them. An alert dialog builds its window content (title, message, custom view, list
// items, buttons) when first shown; its buttons call the handlers given to the builder and then dismiss it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        /// <summary>The button (a <see cref="DialogButtonType"/>) or the list item index clicked.</summary>
        public int Which { get; }
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> ShowingDialogs = new List<Dialog>();
        private bool _created;

        public Dialog(Context context) : this(context, 0) { }

        public Dialog(Context context, int themeResId)
        {
            // Android's Dialog, given themeResId 0, wraps the context in the theme named by the
            // dialogTheme attribute. This stub keeps the given context unwrapped when the theme is
            // 0, so the dialog uses that context's own theme.
            Context = themeResId != 0 ? new ContextThemeWrapper(context, themeResId) : context;
            Window = new Window(Context);
        }

        /// <summary>Drops the dialogs on screen without callbacks (the process is gone).</summary>
        internal static void DropAll()
        {
            lock (ShowingDialogs) ShowingDialogs.Clear();
        }

        /// <summary>The dialogs on screen, the top one last.</summary>
        public static IReadOnlyList<Dialog> Showing
        {
            // Android's Dialog has no list of shown dialogs. This one is kept up to date by Show
            // and Dismiss, and the getter returns an array copied under the lock.
            get
            {
                lock (ShowingDialogs) return ShowingDialogs.ToArray();
            }
        }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; }

        public string Title { get; private set; }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public virtual void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public View FindViewById(int id)
        {
            // Android's Dialog.findViewById only searches the window and does not run onCreate, so
            // an AlertDialog's views are missing until it is shown or created. This stub runs
            // OnCreate first, so they can be found before Show.
            EnsureCreated();
            return Window.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void EnsureCreated()
        {
            if (_created) return;
            _created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            EnsureCreated();
            if (IsShowing) return;
            IsShowing = true;
            lock (ShowingDialogs) ShowingDialogs.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (ShowingDialogs) ShowingDialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>The back key: a cancelable dialog is cancelled.</summary>
        public virtual void OnBackPressed()
        {
            if (Cancelable) Cancel();
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private readonly Dictionary<int, Button> _buttonViews = new Dictionary<int, Button>();
        private TextView _titleView;
        private TextView _messageView;
        private FrameLayout _customFrame;
        private View _customView;
        private string _message;
        private string[] _items;
        private EventHandler<DialogClickEventArgs> _itemsHandler;

        protected internal AlertDialog(Context context) : this(context, 0) { }

        protected internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            if (_titleView != null) Show(_titleView, title);
        }

        public void SetMessage(string message)
        {
            _message = message;
            if (_messageView != null) Show(_messageView, message);
        }

        public void SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());

        public void SetView(View view)
        {
            _customView = view;
            if (_customFrame == null) return;
            _customFrame.RemoveAllViews();
            if (view != null) _customFrame.AddView(view);
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            _buttons[whichButton] = (text, handler);
            if (_buttonViews.TryGetValue(whichButton, out var button)) button.Text = text;
        }

        internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            _items = items;
            _itemsHandler = handler;
        }

        /// <summary>Answers the dialog as a tap on a button does.</summary>
        private void Click(int which)
        {
            if (_buttons.TryGetValue(which, out var button)) button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            else if (_items != null && which >= 0 && which < _items.Length) _itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var panel = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            _titleView = new TextView(Context);
            Show(_titleView, Title);
            _messageView = new TextView(Context);
            Show(_messageView, _message);
            _customFrame = new FrameLayout(Context);
            panel.AddView(_titleView);
            panel.AddView(_messageView);
            panel.AddView(_customFrame);
            SetView(_customView);

            for (var i = 0; _items != null && i < _items.Length; i++)
            {
                var which = i;
                var item = new TextView(Context) { Text = _items[i], Clickable = true };
                item.Click += (s, e) => Click(which);
                panel.AddView(item);
            }

            var buttonBar = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            foreach (var which in new[] { (int)DialogButtonType.Neutral, (int)DialogButtonType.Negative, (int)DialogButtonType.Positive }.Where(_buttons.ContainsKey))
            {
                var button = new Button(Context) { Text = _buttons[which].Text };
                button.Click += (s, e) => Click(which);
                _buttonViews[which] = button;
                buttonBar.AddView(button);
            }

            panel.AddView(buttonBar);
            Window.SetContentView(panel);
        }

        private static void Show(TextView view, string text)
        {
            view.Text = text ?? string.Empty;
            view.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>What a builder collects; applied to the dialog it creates.</summary>
        internal sealed class Params
        {
            public string Title;
            public string Message;
            public bool Cancelable = true;
            public View View;
            public string[] Items;
            public EventHandler<DialogClickEventArgs> ItemsHandler;
            public readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

            public T Apply<T>(T dialog) where T : AlertDialog
            {
                if (Title != null) dialog.SetTitle(Title);
                dialog.SetMessage(Message);
                dialog.SetView(View);
                dialog.SetCancelable(Cancelable);
                if (Items != null) dialog.SetItems(Items, ItemsHandler);
                foreach (var button in Buttons) dialog.SetButton(button.Key, button.Value.Item1, button.Value.Item2);
                return dialog;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly int _themeResId;

            public Builder(Context context, int themeResId)
            {
                _context = context;
                _themeResId = themeResId;
            }

            /// <summary>
            /// Android's Builder.create also makes a cancelable dialog cancel on a touch outside.
            /// Here the dialog keeps its defaults: cancelable, and not canceled on a touch outside.
            /// </summary>
            public AlertDialog Create() => new AlertDialog(_context, _themeResId);
        }
    }
}
