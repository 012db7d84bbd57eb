/*
 * Lists notifications from the view model in a RecyclerView with swipe-to-refresh. Tapping a row's
 * resolve icon spins it, asks the channel to resolve the notification, then resyncs or offers a
 * retry. OnDestroyView drops the view references and the collection subscription so the next view
 * is wired afresh.
 */
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Adapters;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Resources;
using MiroNor.Common.ViewModels;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Android.Views.Animations;
using System.Collections.Specialized;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;

namespace MiroNor.Common.Droid.Fragments
{
    /// <inheritdoc cref="AndroidX.Fragment.App.Fragment" />
    /// <summary>
    /// Represents the system notification list fragment.
    /// </summary>
    public class NotificationsFragment : Fragment
    {
        private NotificationsListViewModel _viewModel;
        /// <summary>
        /// Null means the current view has not been wired yet; ConfigureView checks this and
        /// OnDestroyView resets it.
        /// </summary>
        AndroidX.RecyclerView.Widget.RecyclerView _recyclerView;
        SwipeRefreshLayout _swipeRefresh;
        private INotificationsChannel _notificationsChannel;
        private ISnackBarNotifier _snackBar;
        private ILogging _logContext;

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.Title = FrameworkStrings.SystemNotifications;
            // attachToRoot is false because the fragment's container attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.NotificationsList, container, false);
        }

        /// <inheritdoc />
        public override void OnResume()
        {
            base.OnResume();
            // _logContext is assigned in OnActivityCreated, which the fragment lifecycle runs
            // before OnResume.
            _logContext.Diagnostic("NotificationsFragment resumed");
        }

        /// <inheritdoc />
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            IServiceLocator locator = ServiceLocator.Instance;
            // Only the resolved instances are kept in fields; the lifetime wrappers themselves are
            // disposed at the end of the block.
            using (ILifeTimeInstance<ILogging> lti = locator.GetService<ILogging>())
            using (ILifeTimeInstance<INotificationsChannel> channel = locator.GetService<INotificationsChannel>())
            using (ILifeTimeInstance<ISnackBarNotifier> snackBarNotifier = locator.GetService<ISnackBarNotifier>())
            using (ILifeTimeInstance<NotificationsListViewModel> viewModel = locator.GetService<NotificationsListViewModel>())
            {
                _logContext = lti.Instance;
                _notificationsChannel = channel.Instance;
                _snackBar = snackBarNotifier.Instance;
                _viewModel = viewModel.Instance;
            }

            ConfigureView();
        }

        private void ConfigureView()
        {
            if (_recyclerView == null)
            {
                // The adapter reads the view model's collection directly, so it shows whatever the
                // latest sync put there.
                var viewAdapter = new NotificationsListAdapter(_viewModel.Notifications);
                viewAdapter.NotificationClick += async (IResolvableNotification notification, View view) =>
                {
                    // view is the tapped row's item view, so the icon that spins is the one inside
                    // that row.
                    AnimateResolveIcon(view);
                    bool result = await _notificationsChannel.TryResolve(notification);
                    if (result)
                    {
                        Activity?.InvalidateOptionsMenu();
                        await _viewModel.SyncAsync(_notificationsChannel.GetAll());
                    }
                    else
                    {
                        // On failure the snack bar is given a retry action that calls TryResolve
                        // again for the same notification.
                        _snackBar.Notify(notification, () => _notificationsChannel.TryResolve(notification));
                    }
                };

                _recyclerView = View.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.NotificationsRecyclerView);
                _recyclerView.SetLayoutManager(new LinearLayoutManager(_recyclerView.Context));
                _recyclerView.SetAdapter(viewAdapter);

                // Subscribed once per wired view and removed in OnDestroyView, so a recreated view
                // does not add a second handler.
                _viewModel.Notifications.CollectionChanged += CollectionChanged;
            }


            if (_swipeRefresh == null)
            {
                _swipeRefresh = View.FindViewById<SwipeRefreshLayout>(Resource.Id.NotificationsRefresh);
                _swipeRefresh.SetColorSchemeResources(Resource.Color.primaryColorAccent);
                _swipeRefresh.Refresh += (object sender, EventArgs args) =>
                {
                    _logContext.Diagnostic("Swipe refresh called");
                    // The sync is started but not awaited, so the indicator is cleared right away
                    // rather than when the sync finishes.
                    _viewModel.SyncAsync(_notificationsChannel.GetAll());
                    _swipeRefresh.Refreshing = false;
                };

            }

            // Runs on every ConfigureView call, so each new view loads the current notifications
            // from the channel.
            _viewModel.SyncAsync(_notificationsChannel.GetAll());

        }

        /// <inheritdoc/>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _viewModel.Notifications.CollectionChanged -= CollectionChanged;
            _recyclerView = null;
            _swipeRefresh = null;
        }

        /// <summary>
        /// The collection changed event handler.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Posted to the UI thread; the null-conditionals skip the refresh when the fragment
            // has no activity or its view is gone.
            Activity?.RunOnUiThread(() => _recyclerView?.GetAdapter().NotifyDataSetChanged());
        }

        /// <summary>
        /// Apply animation when user clicks on resolved notification from the list
        /// </summary>
        /// <param name="view"></param>
        private void AnimateResolveIcon(View view)
        {
            ImageView resolveButton = view.FindViewById<ImageView>(Resource.Id.NotificationResolveIcon);
            // Pivots at 0.5 of the icon's own width and height, so it turns about its centre.
            RotateAnimation rotate = new RotateAnimation(0 ,360 ,Dimension.RelativeToSelf ,0.5f ,Dimension.RelativeToSelf ,0.5f);
            rotate.Interpolator = new LinearInterpolator();
            rotate.Duration = 2000;
            // -1 repeats the 2000 ms turn without end.
            rotate.RepeatCount = -1; 
            rotate.RepeatMode = RepeatMode.Restart;

            resolveButton.StartAnimation(rotate);
        }
    }
}
