// Stand-in for Android.Widget (Mono.Android): the widgets the app's layouts and code use. Each keeps the state a user
// would see (text, hint, colour, checked, progress, image resource) for ScreenDump; layouts keep their children and
// layout parameters (rules, margins, weight) without laying anything out.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class TextView : View
    {
        private Java.Lang.ICharSequence _text = new Java.Lang.String(string.Empty);

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public string Text
        {
            get => _text.ToString();
            set => SetText(new Java.Lang.String(value), BufferType.Normal);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => _text;
            set => SetText(value, BufferType.Normal);
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public Typeface Typeface { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        /// <summary>
        /// Black is fixed here, whereas in Android the default colour comes from the theme.
        /// </summary>
        public Color CurrentTextColor { get; private set; } = Color.Black;

        public void SetText(Java.Lang.ICharSequence text, BufferType type) => _text = text ?? new Java.Lang.String(string.Empty);

        public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Clickable = true;

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Clickable = true;

    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }


        /// <summary>The drawable resource last set, 0 if none.</summary>
        public int ImageResource { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;

        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) => Clickable = true;

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) => Clickable = true;
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public bool Indeterminate { get; set; }

        public Drawable IndeterminateDrawable { get; set; } = new Drawable();

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            // Android ignores progress while Indeterminate is set and lowers progress when Max
            // drops below it; this stub clamps only on set and stores progress while indeterminate
            // too.
            set => _progress = Math.Max(0, Math.Min(Max, value));
        }

    }

    /// <summary>
    /// Android's FrameLayout gives a child without parameters MatchParent by MatchParent, whereas
    /// this stub inherits WrapContent MarginLayoutParams.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    /// <summary>
    /// Android's LinearLayout defaults to LinearLayout.LayoutParams, with MatchParent width when
    /// vertical, whereas this stub inherits WrapContent MarginLayoutParams.
    /// </summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignBaseline = 4,
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }


        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(attrs);

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height) { }

            internal LayoutParams(IAttributeSet attrs) : base(attrs)
            {
                foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
                {
                    // Only attributes equal to "true" are read, so rules that name a sibling,
                    // which take a view id in Android XML, stay unset.
                    var name = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
                    if (attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, name) == "true") AddRule(rule);
                }
            }

            public void AddRule(LayoutRules verb) => _rules[verb] = -1;

            public void RemoveRule(LayoutRules verb) => _rules.Remove(verb);

            public int GetRule(LayoutRules verb) => _rules.TryGetValue(verb, out var subject) ? subject : 0;
        }
    }
}
