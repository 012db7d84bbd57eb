// Stand-in for Android.Content.Intent, IntentFilter, ComponentName and ActivityFlags (Mono.Android): a description of
// an operation (action, data, target component, extras, flags), filters matched by action, and component names that
// keep the .NET type they name.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    /// <summary>Flags of an intent that starts an activity or sends a broadcast.</summary>
    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x00008000,
        ReorderToFront = 0x00020000,
        PreviousIsTop = 0x01000000,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        ReceiverForeground = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    /// <summary>An abstract description of an operation to perform.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";

        private Bundle _extras;

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, Type type) : this(packageContext, Java.Lang.Class.FromType(type)) { }

        public Intent(Context packageContext, Java.Lang.Class cls) => Component = new ComponentName(packageContext, cls);

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Component = other.Component;
            Flags = other.Flags;
            if (other._extras != null) _extras = new Bundle(other._extras);
        }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            (_extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

        internal T GetExtra<T>(string name) where T : class => _extras?.Get(name) as T;

        /// <summary>True when both intents are the same for resolution: action, data and component.</summary>
        public bool FilterEquals(Intent other) =>
            other != null && Action == other.Action && Equals(Data, other.Data) && Equals(Component, other.Component);

        internal int FilterHashCode() => HashCode.Combine(Action, Data, Component);

        /// <summary>
        /// ToString omits the flags and prints only the class name after cmp. Android adds
        /// flg=0x... when the flags are non-zero and prints cmp as package/class.
        /// </summary>
        public override string ToString() =>
            "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") +
            (Component != null ? "cmp=" + Component.ClassName + " " : "") + (_extras != null ? "(has extras) " : "") + "}";

        private Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).Put(name, value);
            return this;
        }
    }

    /// <summary>The actions a receiver accepts.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) => AddAction(action);

        public void AddAction(string action)
        {
            lock (_actions)
            {
                if (!_actions.Contains(action)) _actions.Add(action);
            }
        }

        public bool HasAction(string action)
        {
            lock (_actions) return _actions.Contains(action);
        }
    }

    /// <summary>The name of an application component: the package and the class.</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// The class name is looked up through Java.Lang.Class.ForName here, where Android's
        /// constructor keeps the string as given.
        /// </summary>
        public ComponentName(Context context, string className)
            : this(context.PackageName, Java.Lang.Class.ForName(className)) { }

        public ComponentName(Context context, Java.Lang.Class cls) : this(context.PackageName, cls) { }

        private ComponentName(string packageName, Java.Lang.Class cls)
        {
            PackageName = packageName;
            Target = cls;
        }

        public string PackageName { get; }

        public string ClassName => Target.Name;

        /// <summary>The class named (its .NET type is Target.Type).</summary>
        internal Java.Lang.Class Target { get; }

        public override bool Equals(object obj) => obj is ComponentName other && other.ClassName == ClassName && other.PackageName == PackageName;

        public override int GetHashCode() => HashCode.Combine(ClassName, PackageName);

        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }
}
