// Stand-in for AndroidX.Fragment.App (Xamarin.AndroidX.Fragment): fragments hosted by a FragmentActivity, whose
// FragmentManager runs transactions (add, replace, remove, show, hide, attach, detach) on the main looper, keeps the
// back stack (popping reverses a transaction) and moves each fragment through its lifecycle (attach, create, create
// view into its container, activity created, start, resume and back down) following the activity's own state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    internal enum FragmentState
    {
        Initializing,
        Created,
        ActivityCreated,
        Started,
        Resumed,
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }

        internal FragmentState State { get; set; }

        internal FragmentManager Manager { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public Android.Views.View View { get; internal set; }

        /// <summary>The id of the container view the fragment was added to.</summary>
        public int Id { get; internal set; }

        public bool HasOptionsMenu { get; set; }

        public bool IsAdded => Manager != null && Manager.Added.Contains(this);

        public bool IsDetached { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Parent != null && View.Visibility == ViewStates.Visible;

        public static Fragment Instantiate(Context context, string fname) => (Fragment)Activator.CreateInstance(Java.Lang.Class.ForName(fname).Type);

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        public virtual void OnPause() { }

        public virtual void OnStop() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public override string ToString() => GetType().Name + (Id != 0 ? "{id=0x" + Id.ToString("x") + "}" : string.Empty);
    }

    /// <summary>An activity that hosts fragments.</summary>
    public class FragmentActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentActivity() { }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => _fragmentManager ??= new FragmentManager(this);

        internal FragmentState HostState { get; private set; } = FragmentState.Created;

        protected override void OnStart()
        {
            base.OnStart();
            MoveFragmentsTo(FragmentState.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MoveFragmentsTo(FragmentState.Resumed);
        }

        protected override void OnPause()
        {
            MoveFragmentsTo(FragmentState.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            MoveFragmentsTo(FragmentState.ActivityCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            MoveFragmentsTo(FragmentState.Initializing);
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.PopBackStackImmediate()) return;
            base.OnBackPressed();
        }

        private void MoveFragmentsTo(FragmentState state)
        {
            HostState = state;
            SupportFragmentManager.MoveAllTo(state);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _host;
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private readonly Queue<FragmentTransaction> _pending = new Queue<FragmentTransaction>();

        internal FragmentManager(FragmentActivity host) => _host = host;

        internal List<Fragment> Added { get; } = new List<Fragment>();

        public IList<Fragment> Fragments => Added.ToList();

        public int BackStackEntryCount => _backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.Id == id || f.View?.Id == id);

        /// <summary>
        /// Returns nothing here; AndroidX returns whether any transaction was run.
        /// </summary>
        public void ExecutePendingTransactions()
        {
            while (_pending.Count > 0) Run(_pending.Dequeue());
        }

        /// <summary>Reverses the last transaction added to the back stack; false if the back stack is empty.</summary>
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0) return false;
            var transaction = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            transaction.Reverse();
            return true;
        }

        internal void Schedule(FragmentTransaction transaction)
        {
            _pending.Enqueue(transaction);
            new Handler(Looper.MainLooper).Post(() => ExecutePendingTransactions());
        }

        internal void Run(FragmentTransaction transaction)
        {
            transaction.Execute();
            if (transaction.BackStackName != null) _backStack.Add(transaction);
        }

        internal void AddFragment(Fragment fragment, int containerId)
        {
            // A fragment that is already added is silently ignored here; AndroidX throws
            // IllegalStateException for it.
            if (Added.Contains(fragment)) return;
            fragment.Manager = this;
            fragment.Id = containerId;
            fragment.IsDetached = false;
            Added.Add(fragment);
            MoveTo(fragment, _host.HostState);
        }

        internal void RemoveFragment(Fragment fragment)
        {
            if (!Added.Remove(fragment)) return;
            MoveTo(fragment, FragmentState.Initializing);
        }

        internal void DetachFragment(Fragment fragment)
        {
            if (!Added.Remove(fragment)) return;
            fragment.IsDetached = true;
            MoveTo(fragment, FragmentState.Created);
        }

        internal void AttachFragment(Fragment fragment)
        {
            if (Added.Contains(fragment)) return;
            fragment.IsDetached = false;
            Added.Add(fragment);
            MoveTo(fragment, _host.HostState);
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden) return;
            fragment.IsHidden = hidden;
            if (fragment.View != null) fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }

        internal void MoveAllTo(FragmentState state)
        {
            foreach (var fragment in Added.ToList()) MoveTo(fragment, state);
            if (state == FragmentState.Initializing) Added.Clear();
        }

        private void MoveTo(Fragment f, FragmentState target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentState.Initializing:
                        f.Manager = this;
                        f.Activity = _host;
                        f.OnAttach(_host);
                        f.OnCreate(null);
                        break;
                    case FragmentState.Created:
                        // When no view has the container id, the fragment's view just gets no
                        // parent here; AndroidX throws IllegalArgumentException because no view
                        // was found for that id.
                        var container = f.Id != 0 ? _host.FindViewById<ViewGroup>(f.Id) : null;
                        var view = f.OnCreateView(LayoutInflater.From(_host), container, null);
                        f.View = view;
                        if (view != null)
                        {
                            if (f.IsHidden) view.Visibility = ViewStates.Gone;
                            container?.AddView(view);
                        }

                        f.OnActivityCreated(null);
                        break;
                    case FragmentState.ActivityCreated:
                        f.OnStart();
                        break;
                    case FragmentState.Started:
                        f.OnResume();
                        break;
                }

                f.State++;
            }

            while (f.State > target)
            {
                switch (f.State)
                {
                    case FragmentState.Resumed:
                        f.OnPause();
                        break;
                    case FragmentState.Started:
                        f.OnStop();
                        break;
                    case FragmentState.ActivityCreated:
                        f.OnDestroyView();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                    case FragmentState.Created:
                        f.OnDestroy();
                        f.OnDetach();
                        f.Activity = null;
                        break;
                }

                f.State--;
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private enum Op
        {
            Replace,
            Remove,
            Show,
            Attach,
            Detach,
        }

        private readonly FragmentManager _manager;
        private readonly List<(Op Op, Fragment Fragment, int ContainerId)> _ops = new List<(Op, Fragment, int)>();
        private readonly List<(Fragment Fragment, int ContainerId)> _replaced = new List<(Fragment, int)>();
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager) => _manager = manager;

        internal string BackStackName { get; private set; }

        /// <summary>
        /// A zero container id is accepted here, while AndroidX's Replace throws
        /// IllegalArgumentException for it.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => With(Op.Replace, fragment, containerViewId);

        public FragmentTransaction Remove(Fragment fragment) => With(Op.Remove, fragment, 0);

        public FragmentTransaction Show(Fragment fragment) => With(Op.Show, fragment, 0);

        public FragmentTransaction Attach(Fragment fragment) => With(Op.Attach, fragment, 0);

        public FragmentTransaction Detach(Fragment fragment) => With(Op.Detach, fragment, 0);

        public FragmentTransaction AddToBackStack(string name)
        {
            BackStackName = name ?? string.Empty;
            return this;
        }

        /// <summary>Schedules the transaction on the main looper.</summary>
        public int Commit()
        {
            CheckNotCommitted();
            _manager.Schedule(this);
            // Always returns 0; AndroidX returns the back stack entry id when AddToBackStack was
            // called and a negative number otherwise.
            return 0;
        }

        private void CheckNotCommitted()
        {
            // AndroidX throws Java's IllegalStateException here, not a .NET
            // InvalidOperationException.
            if (_committed) throw new InvalidOperationException("commit already called");
            _committed = true;
        }

        private FragmentTransaction With(Op op, Fragment fragment, int containerId)
        {
            if (fragment == null) throw new ArgumentNullException(nameof(fragment));
            _ops.Add((op, fragment, containerId));
            return this;
        }

        internal void Execute()
        {
            foreach (var (op, fragment, containerId) in _ops)
            {
                switch (op)
                {
                    case Op.Replace:
                        foreach (var old in _manager.Added.Where(f => f.Id == containerId && f != fragment).ToList())
                        {
                            _replaced.Add((old, old.Id));
                            _manager.RemoveFragment(old);
                        }

                        _manager.AddFragment(fragment, containerId);
                        break;
                    case Op.Remove:
                        _replaced.Add((fragment, fragment.Id));
                        _manager.RemoveFragment(fragment);
                        break;
                    case Op.Show:
                        _manager.SetHidden(fragment, false);
                        break;
                    case Op.Attach:
                        _manager.AttachFragment(fragment);
                        break;
                    case Op.Detach:
                        _manager.DetachFragment(fragment);
                        break;
                }
            }
        }

        /// <summary>Undoes the transaction (back stack pop).</summary>
        internal void Reverse()
        {
            for (var i = _ops.Count - 1; i >= 0; i--)
            {
                var (op, fragment, _) = _ops[i];
                switch (op)
                {
                    case Op.Replace:
                        _manager.RemoveFragment(fragment);
                        break;
                    case Op.Show:
                        _manager.SetHidden(fragment, true);
                        break;
                    case Op.Attach:
                        _manager.DetachFragment(fragment);
                        break;
                    case Op.Detach:
                        _manager.AttachFragment(fragment);
                        break;
                }
            }

            foreach (var (fragment, containerId) in _replaced) _manager.AddFragment(fragment, containerId);
            _replaced.Clear();
        }
    }
}
