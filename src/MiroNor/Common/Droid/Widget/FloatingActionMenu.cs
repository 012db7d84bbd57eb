/*
 * Builds a floating action button menu inside a CoordinatorLayout whose children sit at fixed
 * indices: a full-size dimming view at 0, the main button at 1, and one inflated view per added
 * item from 2 on. Tapping the main button toggles Open and Close. Opening shows the dim view,
 * rotates the button and slides visible items upward by stacked offsets. Closing slides them back
 * and hides them when the last child's animation ends. _menuItems maps each item's child index to
 * its FloatingActionMenuItem, so child order and dictionary keys must stay in step.
 */
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using MiroNor.Common.Droid.Extensions;
using MiroNor.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Views.View;
using static AndroidX.CoordinatorLayout.Widget.CoordinatorLayout;

namespace MiroNor.Common.Droid.Widget
{
    public class FloatingActionMenu : CoordinatorLayout
    {
        /// <summary>
        /// These indices hold only because Initialize adds the background view and then the menu
        /// button before any item is added.
        /// </summary>
        private const int BackgroundViewIndex = 0;
        private const int MenuButtonIndex = 1;
        private const int FirstMenuItemIndex = 2;
        private const int MenuButtonRotationAngle = 180;
        private const int MenuButtonSize = 56;
        private const int MenuItemSize = 40;
        private const int MenuItemMargins = 8;

        private bool _isMenuOpen;
        /// <summary>
        /// Keys are child indices, not positions among the items; RemoveMenuItem renumbers the keys
        /// after a removal to match the shifted children.
        /// </summary>
        private readonly Dictionary<int, FloatingActionMenuItem> _menuItems = new Dictionary<int, FloatingActionMenuItem>();
        /// <summary>
        /// ARGB black at alpha 0x33, about 20% opacity, used to dim the content behind the open
        /// menu.
        /// </summary>
        private readonly Color _backgroundViewColor = Color.ParseColor("#33000000");

        public FloatingActionMenu(Context context) : base(context)
        {
            Initialize(context, null);
        }

        public FloatingActionMenu(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public FloatingActionMenu(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context, attrs);
        }

        protected FloatingActionMenu(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void AddMenuItem(FloatingActionMenuItem menuItem)
        {
            if (menuItem == null)
                throw new ArgumentNullException(nameof(menuItem));

            // Inflated without attaching, so it can be added explicitly below, where its child
            // index becomes the dictionary key.
            var menuItemView = LayoutInflater.From(Context).Inflate(Resource.Layout.FloatingActionMenuItem, this, false);
            menuItemView.FindViewById<TextView>(Resource.Id.Title).Text = menuItem.Title;

            var actionButton = menuItemView.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.Action);
            actionButton.SetImageResource(menuItem.Icon);
            actionButton.BackgroundTintList = ColorStateList.ValueOf(menuItem.BackgroundColor ?? Context.GetAccentColor());
            actionButton.Clickable = true;
            // A tap on an item runs the item's action and then collapses the menu.
            actionButton.Click += (sender, args) =>
            {
                menuItem.ClickAction?.Invoke();
                Close();
            };

            AddView(menuItemView);
            // ChildCount - 1 is the index the new view just took; for example, the first item
            // added lands at index 2.
            _menuItems.Add(ChildCount - 1, menuItem);
        }

        public void RemoveMenuItem(FloatingActionMenuItem menuItem)
        {
            // Matching uses Equals, which FloatingActionMenuItem does not override, so it compares
            // references. An unknown item yields the default pair, whose Value is null, so nothing
            // is removed.
            var itemByValue = _menuItems.FirstOrDefault(kvp => kvp.Value.Equals(menuItem));
            if (itemByValue.Value != null)
            {
                RemoveViewAt(itemByValue.Key);
                _menuItems.Remove(itemByValue.Key);

                // Children after the removed index shift down by one. Keys are moved in ascending
                // order, so each new key (old key minus one) is already free; removing key 3 from
                // {2,3,4,5} moves 4 to 3, then 5 to 4.
                var shiftedItems = _menuItems.Where(kvp => kvp.Key > itemByValue.Key).OrderBy(kvp => kvp.Key).ToList();
                foreach (var shiftedItem in shiftedItems)
                {
                    _menuItems.Remove(shiftedItem.Key);
                    _menuItems.Add(shiftedItem.Key - 1, shiftedItem.Value);
                }
            }
        }

        public void Show()
        {
            // The whole layout is made visible before the main button animates in.
            Visibility = ViewStates.Visible;
            ((Google.Android.Material.FloatingActionButton.FloatingActionButton)GetChildAt(MenuButtonIndex)).Show();
        }

        public void Hide()
        {
            ((Google.Android.Material.FloatingActionButton.FloatingActionButton)GetChildAt(MenuButtonIndex)).Hide(new VisibilityChangedListener(null, () => {
                // The layout becomes Gone only in the hidden callback, so the main button's hide
                // animation stays visible until it finishes.
                Visibility = ViewStates.Gone;
            }));
        }
        
        public void Open()
        {
            // ShowMenuItems translates relative to the current offset, so without this guard a
            // second Open would push the items further up.
            if (_isMenuOpen)
                return;

            ShowBackgroundView();
            OpenMenuButton();
            ShowMenuItems();
            _isMenuOpen = true;
        }

        public void Close()
        {
            if (!_isMenuOpen)
                return;

            // The background view is hidden by HideMenuItems once the items finish sliding back.
            HideMenuItems();
            CloseMenuButton();
            _isMenuOpen = false;
        }

        private void OpenMenuButton()
        {
            var menuButton = (Google.Android.Material.FloatingActionButton.FloatingActionButton)GetChildAt(MenuButtonIndex);
            // Rotation is absolute: the button animates to 180 degrees on open and back to 0 on
            // close, however often it is toggled.
            menuButton.Animate().Rotation(MenuButtonRotationAngle);
            menuButton.SetImageResource(Resource.Drawable.CloseWhite);
        }

        private void CloseMenuButton()
        {
            var menuButton = (Google.Android.Material.FloatingActionButton.FloatingActionButton)GetChildAt(MenuButtonIndex);
            menuButton.Animate().Rotation(0);
            menuButton.SetImageResource(Resource.Drawable.MenuWhite);
        }

        private void ShowMenuItems()
        {
            var shiftedPositionBy = 0;
            // IsVisible is evaluated on every open. Hidden items are skipped and counted in
            // shiftedPositionBy, so the visible items after them close the gap; with items at 2, 3
            // and 4 and item 3 hidden, item 4 gets the offset for slot 3.
            Enumerable.Range(FirstMenuItemIndex, ChildCount - FirstMenuItemIndex).ForEach(idx =>
            {
                var v = GetChildAt(idx);

                if (!_menuItems[idx].IsVisible())
                {
                    shiftedPositionBy++;
                    return;
                }

                v.Visibility = ViewStates.Visible;
                // SetListener(null) clears the end handler that HideMenuItems attaches to the last
                // child. ViewPropertyAnimator keeps its listener across animations, so without
                // this call the end of the open animation would hide every item.
                v.Animate()
                    .TranslationYBy(GetMenuItemTranslationYValue(idx - shiftedPositionBy))
                    .SetListener(null);
            });
        }

        private void HideMenuItems()
        {
            // With no items there is nothing to animate, so the background is hidden right away.
            if (ChildCount <= FirstMenuItemIndex)
            {
                HideBackgroundView();
                return;
            }

            // Every item except the last slides back with no listener; the end of the last child's
            // animation marks closing as finished.
            Enumerable.Range(FirstMenuItemIndex, ChildCount - FirstMenuItemIndex - 1).ForEach(idx =>
            {
                var v = GetChildAt(idx);
                v.Animate().TranslationY(0f);
            });

            // On completion every item view is set to Gone, then the background is hidden.
            GetChildAt(ChildCount - 1).Animate().TranslationY(0).SetListener(new AnimatorListener(null, null, null, () =>
            {
                Enumerable.Range(FirstMenuItemIndex, ChildCount - FirstMenuItemIndex).ForEach(i =>
                {
                    var v = GetChildAt(i);
                    v.Visibility = ViewStates.Gone;
                });

                HideBackgroundView();
            }));
        }

        private void ShowBackgroundView()
        {
            var backgroundView = GetChildAt(BackgroundViewIndex);
            backgroundView.Visibility = ViewStates.Visible;
        }

        private void HideBackgroundView()
        {
            var backgroundView = GetChildAt(BackgroundViewIndex);
            backgroundView.Visibility = ViewStates.Gone;
        }

        private void Initialize(Context context, IAttributeSet attrs)
        {
            // Reads the backgroundTint attribute of the FloatingActionMenu styleable; with null
            // attrs the default value below applies.
            var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FloatingActionMenu);

            // The dim view fills the layout and is clickable, so taps outside the items close the
            // menu instead of reaching the views beneath.
            var backgroundView = new View(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                Visibility = ViewStates.Gone,
                Clickable = true,
            };
            backgroundView.SetBackgroundColor(_backgroundViewColor);
            backgroundView.Click += (sender, args) =>
            {
                Close();
            };
            AddView(backgroundView);

            var menuButtonView = LayoutInflater.From(Context).Inflate(Resource.Layout.FloatingActionMenuButton, this, false);
            var menuButton = menuButtonView.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.MenuAction);
            menuButton.SetImageResource(Resource.Drawable.MenuWhite);
            // The backgroundTint attribute colors the menu button, with the accent color from
            // GetAccentColor as fallback.
            menuButton.BackgroundTintList = ColorStateList.ValueOf(typedArray.GetColor(Resource.Styleable.FloatingActionMenu_backgroundTint, (int)Context.GetAccentColor()));
            menuButton.Clickable = true;
            menuButton.Click += (sender, args) =>
            {
                if (_isMenuOpen)
                {
                    Close();
                }
                else
                {
                    Open();
                }
            };
            AddView(menuButtonView);
        }

        private float GetMenuItemTranslationYValue(int index)
        {
            // Converts dp to pixels using display density: offset = -(56dp + 48dp × (index - 2)).
            // At density 2, index 2 gives -112 px and index 3 gives -208 px; negative values move
            // the item up.
            var menuButtonSizeInPixels = TypedValue.ApplyDimension(ComplexUnitType.Dip, MenuButtonSize, Resources.DisplayMetrics);
            var menuItemSizeInPixels = TypedValue.ApplyDimension(ComplexUnitType.Dip, MenuItemSize + MenuItemMargins, Resources.DisplayMetrics);
            return -(menuButtonSizeInPixels + (menuItemSizeInPixels * (index - FirstMenuItemIndex)));
        }

        /// <summary>
        /// Adapts Animator.IAnimatorListener to optional delegates; it derives from
        /// Java.Lang.Object so it can be handed to Java as a listener.
        /// </summary>
        private class AnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
        {
            private readonly Action _onAnimationStart;
            private readonly Action _onAnimationRepeat;
            private readonly Action _onAnimationCancel;
            private readonly Action _onAnimationEnd;

            public AnimatorListener(
                Action onAnimationStart = null,
                Action onAnimationRepeat = null,
                Action onAnimationCancel = null,
                Action onAnimationEnd = null)
            {
                _onAnimationStart = onAnimationStart;
                _onAnimationRepeat = onAnimationRepeat;
                _onAnimationCancel = onAnimationCancel;
                _onAnimationEnd = onAnimationEnd;
            }

            public void OnAnimationCancel(Animator animation)
            {
                _onAnimationCancel?.Invoke();
            }

            public void OnAnimationEnd(Animator animation)
            {
                _onAnimationEnd?.Invoke();
            }

            public void OnAnimationRepeat(Animator animation)
            {
                _onAnimationRepeat?.Invoke();
            }

            public void OnAnimationStart(Animator animation)
            {
                _onAnimationStart?.Invoke();
            }
        }

        /// <summary>
        /// Wraps the Material button's shown and hidden callbacks in delegates; Hide supplies only
        /// the hidden one.
        /// </summary>
        private class VisibilityChangedListener : Google.Android.Material.FloatingActionButton.FloatingActionButton.OnVisibilityChangedListener
        {
            private readonly Action _onShown;
            private readonly Action _onHidden;
            
            public VisibilityChangedListener(Action onShown = null, Action onHidden = null)
            {
                _onShown = onShown;
                _onHidden = onHidden;
            }

            public override void OnShown(Google.Android.Material.FloatingActionButton.FloatingActionButton fab)
            {
                base.OnShown(fab);

                _onShown?.Invoke();
            }

            public override void OnHidden(Google.Android.Material.FloatingActionButton.FloatingActionButton fab)
            {
                base.OnHidden(fab);

                _onHidden?.Invoke();
            }
        }
    }

    /// <summary>
    /// Icon is a drawable resource id, a null BackgroundColor falls back to the accent color, and
    /// IsVisible, checked on every open, defaults to visible when omitted.
    /// </summary>
    public class FloatingActionMenuItem
    {
        public FloatingActionMenuItem(string title, int icon, Action clickAction, Color? backgroundColor = null, Func<bool> isVisible = null)
        {
            Title = title;
            Icon = icon;
            ClickAction = clickAction;
            BackgroundColor = backgroundColor;
            IsVisible = isVisible ?? (() => true);
        }

        public string Title { get; }
        public int Icon { get; }
        public Color? BackgroundColor { get; }
        public Action ClickAction { get; }
        public Func<bool> IsVisible { get; }
    }
}
