// Stand-in for Android.Views.ViewGroup (Mono.Android): a view holding child views in order (add, remove, index, find
// by id through the subtree) with its LayoutParams and MarginLayoutParams; the layout of children is left to subclasses.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public abstract class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            // Both checks throw .NET exceptions here, whereas Android throws
            // IllegalArgumentException for a null child and IllegalStateException for a child that
            // already has a parent.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");

            child.LayoutParameters = @params;
            child.Parent = this;
            // An index past the end appends here, as a negative one does, whereas Android throws
            // IndexOutOfBoundsException for it.
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && _children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = GetChildAt(index);
            if (child == null) return;
            _children.RemoveAt(index);
            child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
        }

        /// <summary>
        /// Android's ViewGroup defaults to plain LayoutParams here and when inflating from XML,
        /// whereas this stub gives MarginLayoutParams in both cases.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>The layout parameters of a child inflated into this group from its XML attributes.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(attrs);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }

            return null;
        }

        /// <summary>
        /// Android declares this abstract; this empty body means no subclass positions its
        /// children.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            internal LayoutParams(IAttributeSet attrs)
            {
                // A missing width or height gives WrapContent in this stub, whereas Android
                // throws.
                Width = ParseSize(attrs, "layout_width");
                Height = ParseSize(attrs, "layout_height");
            }

            public int Width { get; set; }

            public int Height { get; set; }

            private static int ParseSize(IAttributeSet attrs, string name)
            {
                var value = attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, name);
                switch (value)
                {
                    case null:
                    case "wrap_content":
                        return WrapContent;
                    case "match_parent":
                    case "fill_parent":
                        return MatchParent;
                    default:
                        return (int)Android.Content.Res.ResourceTable.ParseDimension(value, 1f, 1f);
                }
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            internal MarginLayoutParams(IAttributeSet attrs) : base(attrs) { }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
