// Stand-in for AndroidX.RecyclerView.Widget (Xamarin.AndroidX.RecyclerView): the list binds every item of its adapter
// to a view holder (reused by position and view type) whose item view becomes a child of the list, so the items can be
// read and tapped through the view tree; any Notify* call rebinds the whole list. There is no scrolling: every item is
// on screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int NoPosition = -1;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        /// <summary>
        /// The layout manager is ignored, and the list works without one. In AndroidX, a
        /// RecyclerView with no layout manager lays out no items.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        public Adapter GetAdapter() => _adapter;

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Detach(this);
            _adapter = adapter;
            _adapter?.Attach(this);
            RemoveAllViews();
            _holders.Clear();
            Rebind();
        }

        /// <summary>The view holders of the items, in adapter order.</summary>
        public IReadOnlyList<ViewHolder> ViewHolders => _holders;

        /// <summary>All items are on screen: there is nowhere to scroll.</summary>
        public override bool CanScrollVertically(int direction) => false;

        internal void Rebind()
        {
            var count = _adapter?.ItemCount ?? 0;
            for (var position = 0; position < count; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                if (position >= _holders.Count || _holders[position].ItemViewType != viewType)
                {
                    if (position < _holders.Count)
                    {
                        RemoveView(_holders[position].ItemView);
                        _holders.RemoveAt(position);
                    }

                    var holder = _adapter.OnCreateViewHolder(this, viewType);
                    holder.ItemViewType = viewType;
                    _holders.Insert(position, holder);
                    AddView(holder.ItemView, position);
                }

                var bound = _holders[position];
                bound.Position = position;
                _adapter.OnBindViewHolder(bound, position);
            }

            while (_holders.Count > count)
            {
                var last = _holders[_holders.Count - 1];
                _holders.RemoveAt(_holders.Count - 1);
                last.Position = NoPosition;
                RemoveView(last.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _lists = new List<RecyclerView>();

            protected Adapter() { }

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>
            /// Every attached list is rebound at once, before this call returns. AndroidX only
            /// marks the data as changed and rebinds on the next layout pass.
            /// </summary>
            public void NotifyDataSetChanged() => Changed();

            internal void Attach(RecyclerView list) => _lists.Add(list);

            internal void Detach(RecyclerView list) => _lists.Remove(list);

            private void Changed()
            {
                foreach (var list in _lists.ToArray()) list.Rebind();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));

            public View ItemView { get; }

            internal int Position { get; set; } = NoPosition;

            public int AdapterPosition => Position;

            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
