/*
 * Shows or hides a view through caller-supplied delegates as a RecyclerView scrolls. Scrolling
 * down hides a visible view and scrolling up shows a hidden one. When the list cannot scroll
 * either way, the view is toggled each time scrolling goes idle.
 */
using AndroidX.RecyclerView.Widget;
using MiroNor.Common.Annotations;
using System;
using Android.Views;

namespace MiroNor.Common.Droid.Widget.Listeners
{
    public class ViewVisibilityOnScrollListener : RecyclerView.OnScrollListener
    {
        private readonly Options _options;

        public ViewVisibilityOnScrollListener([NotNull] Options options)
        {
            // The delegates are copied into a private Options, so later changes to the caller's
            // object do not reach this listener; a null options throws here.
            _options = new Options
            {
                GetViewVisibility = options.GetViewVisibility,
                ShowView = options.ShowView,
                HideView = options.HideView
            };
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            // Positive dy means scrolling toward the end of the list. Each branch acts only when
            // the visibility would change, so a stream of scroll events in one direction triggers
            // it once.
            if (dy > 0 && _options.GetViewVisibility?.Invoke() == ViewStates.Visible)
            {
                _options.HideView?.Invoke();
            }
            else if ((dy < 0 && _options.GetViewVisibility?.Invoke() != ViewStates.Visible))
            {
                _options.ShowView?.Invoke();
            }
        }

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);

            // Both CanScrollVertically checks being false means the content fits without
            // scrolling, so the dy branches above cannot act; an idle state then toggles the view
            // instead.
            if (!recyclerView.CanScrollVertically(1) &&
                !recyclerView.CanScrollVertically(-1) &&
                newState == RecyclerView.ScrollStateIdle)
            {
                if (_options.GetViewVisibility?.Invoke() == ViewStates.Visible)
                {
                    _options.HideView?.Invoke();
                }
                else
                {
                    _options.ShowView?.Invoke();
                }
            }
        }

        public class Options
        {
            public Func<ViewStates> GetViewVisibility { get; set; }
            public Action ShowView { get; set; }
            public Action HideView { get; set; }
        }
    }
}
