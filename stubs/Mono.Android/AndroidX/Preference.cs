// Stand-in for AndroidX.Preference (Xamarin.AndroidX.Preference): preferences built from a res/xml preference screen
// (element name -> preference class, android:/app: key, title, summary, enabled, defaultValue), and
// PreferenceFragmentCompat, whose list (a RecyclerView) shows one row per visible preference: a tap on a switch row
// toggles it, a tap on a list preference opens a dialog of its entries; each change goes through PreferenceChange.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Preference
{
    public class Preference : Java.Lang.Object
    {
        private string _title;
        private string _summary;
        private bool _enabled = true;
        private bool _visible = true;

        public Preference(Context context) => Context = context;

        public Preference(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null) return;
            Key = attrs.GetAttributeValue(null, "key");
            _title = ResourceTable.ResolveText(attrs.GetAttributeValue(null, "title"));
            _summary = ResourceTable.ResolveText(attrs.GetAttributeValue(null, "summary"));
            _enabled = attrs.GetAttributeValue(null, "enabled") != "false";
            _visible = attrs.GetAttributeValue(null, "isPreferenceVisible") != "false";
            DefaultValue = attrs.GetAttributeValue(null, "defaultValue");
        }

        public Context Context { get; }

        public string Key { get; set; }

        /// <summary>The defaultValue attribute of the XML element, if any.</summary>
        protected internal string DefaultValue { get; }

        public PreferenceGroup Parent { get; internal set; }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Summary
        {
            get => _summary;
            set => Set(ref _summary, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => Set(ref _enabled, value);
        }

        public bool Visible
        {
            get => _visible;
            set => Set(ref _visible, value);
        }

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        /// <summary>Raised when what a row of this preference shows changes.</summary>
        internal event EventHandler Changed;

        /// <summary>Asks the change listeners whether the new value may be set; true if there are none.</summary>
        public bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null) return true;
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, args);
            return args.Handled;
        }

        /// <summary>A tap on the preference's row.</summary>
        public void PerformClick()
        {
            // Only Enabled is checked; AndroidX also requires the preference to be selectable and
            // runs its click listener and intent.
            if (Enabled) OnClick();
        }

        protected virtual void OnClick() { }

        /// <summary>The state a row shows besides title and summary (e.g. "on", a value).</summary>
        protected internal virtual string State => null;

        protected void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);

        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            NotifyChanged();
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }

            public Java.Lang.Object NewValue { get; }
        }
    }

    public abstract class TwoStatePreference : Preference
    {
        private bool _checked;

        /// <summary>
        /// The initial state comes only from defaultValue, and changes are never written anywhere;
        /// AndroidX reads and stores the value in SharedPreferences under Key when the preference
        /// is persistent.
        /// </summary>
        protected TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs) => _checked = DefaultValue == "true";

        public bool Checked
        {
            get => _checked;
            set => Set(ref _checked, value);
        }

        protected override void OnClick()
        {
            var newValue = !Checked;
            if (CallChangeListener(newValue)) Checked = newValue;
        }

        protected internal override string State => Checked ? "on" : "off";
    }

    public class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListPreference : Preference
    {
        private string _value;

        /// <summary>
        /// As with Checked, no SharedPreferences value is read or written here, unlike AndroidX.
        /// </summary>
        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs) => _value = DefaultValue;

        /// <summary>
        /// Entries and EntryValues start empty because android:entries and android:entryValues are
        /// not read from the XML, unlike AndroidX; they must be set through SetEntries and
        /// SetEntryValues.
        /// </summary>
        public string[] Entries { get; private set; } = Array.Empty<string>();

        public string[] EntryValues { get; private set; } = Array.Empty<string>();

        public string Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public void SetEntries(string[] entries) => Entries = entries ?? Array.Empty<string>();

        public void SetEntryValues(string[] entryValues) => EntryValues = entryValues ?? Array.Empty<string>();

        /// <summary>Opens a dialog listing the entries; the chosen one becomes the value if the listeners agree.</summary>
        protected override void OnClick()
        {
            // AndroidX shows a ListPreferenceDialogFragmentCompat through the fragment, with the
            // current value checked; here a plain item dialog is built directly.
            new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
                .SetTitle(Title)
                .SetItems(Entries, (sender, args) =>
                {
                    var value = args.Which < EntryValues.Length ? EntryValues[args.Which] : null;
                    if (value != null && CallChangeListener(value)) Value = value;
                })
                .SetNegativeButton("Cancel", null)
                .Create()
                .Show();
        }

        protected internal override string State => Value;
    }

    public class PreferenceGroup : Preference
    {
        private readonly List<Preference> _preferences = new List<Preference>();

        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int PreferenceCount => _preferences.Count;

        public Preference GetPreference(int index) => _preferences[index];

        /// <summary>
        /// A preference already in the group is added again here; AndroidX returns true without
        /// adding it a second time.
        /// </summary>
        public bool AddPreference(Preference preference)
        {
            preference.Parent = this;
            preference.Changed += OnChildChanged;
            _preferences.Add(preference);
            NotifyChanged();
            return true;
        }

        /// <summary>
        /// Only the children are searched, whereas AndroidX also returns this group when its own
        /// key matches and throws for a null key.
        /// </summary>
        public Preference FindPreference(string key)
        {
            foreach (var preference in _preferences)
            {
                if (preference.Key == key) return preference;
                if (preference is PreferenceGroup group && group.FindPreference(key) is { } found) return found;
            }

            return null;
        }

        private void OnChildChanged(object sender, EventArgs e) => NotifyChanged();
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        private PreferenceScreen _screen;
        private RowAdapter _adapter;

        public PreferenceScreen PreferenceScreen
        {
            get => _screen;
            set
            {
                if (_screen != null) _screen.Changed -= OnScreenChanged;
                _screen = value;
                if (_screen != null) _screen.Changed += OnScreenChanged;
                OnScreenChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The list showing the preferences.</summary>
        public AndroidX.RecyclerView.Widget.RecyclerView ListView { get; private set; }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // rootKey is always null here; AndroidX passes the root key taken from the fragment's
            // arguments.
            OnCreatePreferences(savedInstanceState, null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new AndroidX.RecyclerView.Widget.RecyclerView(inflater.Context);
            ListView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(inflater.Context));
            ListView.SetAdapter(_adapter = new RowAdapter(this));
            return ListView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _adapter = null;
            ListView = null;
        }

        /// <summary>Adds the preferences of a res/xml preference screen.</summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            var root = ResourceTable.GetXml(preferencesResId)?.Root ?? throw new Resources.NotFoundException($"Resource ID #0x{preferencesResId:x} is not a preference screen");
            var screen = (PreferenceScreen)Create(root);
            if (PreferenceScreen == null)
            {
                AddChildren(root, screen);
                PreferenceScreen = screen;
            }
            else
            {
                AddChildren(root, PreferenceScreen);
            }
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        private Preference Create(XElement element)
        {
            var name = element.Name.LocalName;
            var type = Android.Views.LayoutInflater.ResolveType(name, typeof(Preference)) ?? throw new InflateException("Error inflating class " + name);
            return (Preference)Android.Views.LayoutInflater.CreateInstance(type, Activity, new XmlAttributeSet(element));
        }

        private void AddChildren(XElement parent, PreferenceGroup group)
        {
            foreach (var element in parent.Elements())
            {
                var preference = Create(element);
                if (preference is PreferenceGroup childGroup) AddChildren(element, childGroup);
                group.AddPreference(preference);
            }
        }

        private void OnScreenChanged(object sender, EventArgs e)
        {
            if (_adapter == null) return;
            if (Looper.MyLooper() == Looper.MainLooper) _adapter.NotifyDataSetChanged();
            else new Handler(Looper.MainLooper).Post(() => _adapter?.NotifyDataSetChanged());
        }

        /// <summary>The visible preferences, categories followed by their children.</summary>
        private IEnumerable<Preference> Rows(PreferenceGroup group)
        {
            for (var i = 0; group != null && i < group.PreferenceCount; i++)
            {
                var preference = group.GetPreference(i);
                if (!preference.Visible) continue;
                yield return preference;
                // Every nested group is flattened into this list, a PreferenceScreen too; AndroidX
                // shows a nested PreferenceScreen as one row that opens its own screen.
                if (preference is PreferenceGroup child)
                    foreach (var row in Rows(child)) yield return row;
            }
        }

        private sealed class RowAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
        {
            private readonly PreferenceFragmentCompat _fragment;
            private List<Preference> _rows;

            public RowAdapter(PreferenceFragmentCompat fragment) => _fragment = fragment;

            private List<Preference> Current => _rows ??= _fragment.Rows(_fragment.PreferenceScreen).ToList();

            public override int ItemCount
            {
                get
                {
                    _rows = null;
                    return Current.Count;
                }
            }

            public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => new Row(parent.Context);

            public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position) => ((Row)holder).Bind(Current[position]);
        }

        private sealed class Row : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
        {
            private readonly TextView _title;
            private readonly TextView _summary;
            private readonly TextView _state;
            private Preference _preference;

            public Row(Context context) : base(new LinearLayout(context) { Orientation = Orientation.Vertical })
            {
                var layout = (LinearLayout)ItemView;
                layout.AddView(_title = new TextView(context));
                layout.AddView(_summary = new TextView(context));
                layout.AddView(_state = new TextView(context));
                layout.Click += (sender, args) => _preference?.PerformClick();
            }

            public void Bind(Preference preference)
            {
                _preference = preference;
                ItemView.Clickable = !(preference is PreferenceGroup);
                ItemView.Enabled = preference.Enabled;
                _title.Text = preference.Title;
                _summary.Text = preference.Summary;
                _summary.Visibility = string.IsNullOrEmpty(preference.Summary) ? ViewStates.Gone : ViewStates.Visible;
                _state.Text = preference.State;
                _state.Visibility = preference.State == null ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
