/*
 * Shows the shared notification list view model in a RecyclerView, with pull-to-refresh and a
 * placeholder when the list is empty. OnActivityCreated resolves dependencies and then calls
 * ConfigureView. ConfigureView builds the adapter from a snapshot of the items, connects clicks
 * and the delete button to the application and the view model, and starts an initial sync under
 * the loading overlay. Each later change to the view model's collection is copied and pushed into
 * the adapter on the UI thread, and the placeholder is updated to match. OnDestroyView removes
 * that change handler.
 */
namespace MiroNor.NotificationReceiver.Droid.Fragments;

using Adapters;
using Common.Application.Threading;
using Common.Dependencies;
using Common.Device;
using Common.Log;
using Common.Overlays;
using MiroNor.NotificationReceiver.Portable.Resources;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using System.Linq;

public class NotificationsFragment : AndroidX.Fragment.App.Fragment
{
    NotificationListViewModel _viewModel;
    AndroidX.RecyclerView.Widget.RecyclerView _recyclerView;
    AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout _swipeRefresh;
    Android.Widget.FrameLayout _noNotificationsContainer;
    NotificationReceiverApplication _application;

    ILogging _logContext;
    IUIThread _uiThread;

    public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
    {
        Activity.Title = Strings.Caption_Notifications;

        return inflater.Inflate(Resource.Layout.fragment_notifications, container, false);
    }

    public override void OnResume()
    {
        base.OnResume();

        // _logContext is assigned in OnActivityCreated, which runs before OnResume.
        _logContext.Diagnostic($"{nameof(NotificationsFragment)} resumed");
    }

    public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
    {
        base.OnActivityCreated(savedInstanceState);

        HasOptionsMenu = true;
        _application = (NotificationReceiverApplication)Activity.Application;

        var serviceLocator = ServiceLocator.Instance;

        using (var logging = serviceLocator.GetService<ILogging>())

        using (var viewModel = serviceLocator.GetService<NotificationListViewModel>())

        using (var uiThread = serviceLocator.GetService<IUIThread>())
        {
            _logContext = logging.Instance;
            _viewModel = viewModel.Instance;
            _uiThread = uiThread.Instance;
        }

        // ConfigureView reads View, which exists here because OnCreateView has already returned
        // the inflated layout.
        ConfigureView();
    }

    void ConfigureView()
    {
        ConfigureNoNotificationsView();

        // The adapter starts from a copy of the items; later changes reach it only through
        // CollectionChanged.
        var adapter = new NotificationListAdapter(_viewModel.Items.ToList());

        // Tapping an item, completed or not, opens the same alert with both flags false.
        adapter.ItemClick += notification =>
        {
            _logContext.Diagnostic($"Touch on notification '{notification.Id}'");

            _application.ShowNotificationAlert(notification, false, false);
        };
        adapter.CompletedItemClick += notification =>
        {
            _logContext.Diagnostic($"Touch on completed notification '{notification.Id}'");

            _application.ShowNotificationAlert(notification, false, false);
        };

        adapter.DeleteButtonClick += () =>
        {
            _viewModel.ClearCompleted();
        };

        _recyclerView = View.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.recycler_view);
        _recyclerView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(_recyclerView.Context));
        _recyclerView.SetAdapter(adapter);

        // Removed in OnDestroyView, so a recreated view subscribes again without leaving the old
        // handler attached.
        _viewModel.Items.CollectionChanged += CollectionChanged;

        _swipeRefresh = View.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.swipe_refresh);
        _swipeRefresh.SetColorSchemeResources(Resource.Color.color_primary);
        // Refreshing is reset on both success and failure so the spinner always stops; a failure
        // is only logged at diagnostic level.
        _swipeRefresh.Refresh += async (sender, args) =>
        {
            try
            {
                _logContext.Diagnostic("Swipe refresh called");

                await _viewModel.SyncAndResendUndeliveredNotificationsAsync();

                _swipeRefresh.Refreshing = false;
            }
            catch (System.Exception ex)
            {
                _logContext.Diagnostic($"Swipe refresh failed: {ex}");

                _swipeRefresh.Refreshing = false;
            }
        };

        // The resulting collection changes refresh the adapter through CollectionChanged.
        LoadingOverlay.Current.ShowFor(async () => await _viewModel.SyncAndResendUndeliveredNotificationsAsync());
    }

    public override void OnDestroyView()
    {
        base.OnDestroyView();

        _viewModel.Items.CollectionChanged -= CollectionChanged;
    }

    void ConfigureNoNotificationsView()
    {
        _noNotificationsContainer = View.FindViewById<Android.Widget.FrameLayout>(Resource.Id.no_notifications_container);
        // With 0 items the placeholder is Visible, and with 3 it is Gone, the same rule that
        // CheckIfAnyNotifications applies later.
        _noNotificationsContainer.Visibility = _viewModel.Items.Count > 0 ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

        var textView = _noNotificationsContainer.FindViewById<Android.Widget.TextView>(Resource.Id.no_notifications_text);
        textView.Text = Strings.Caption_NoNotificationsText;
    }

    void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        LoadingOverlay.Current.ShowFor(() =>
        {
            // The items are copied before switching to the UI thread, so the adapter gets a fixed
            // list even if the collection changes again meanwhile.
            var items = _viewModel.Items.ToList();

            _uiThread.Run(() =>
            {
                var adapter = (NotificationListAdapter)_recyclerView.GetAdapter();
                adapter.Set(items);

                // The count comes from the same copy, so the placeholder matches what the adapter
                // shows.
                CheckIfAnyNotifications(items.Count);
            });
        });
    }

    void CheckIfAnyNotifications(int notificationCount)
    {
        if (notificationCount > 0)
        {
            _noNotificationsContainer.Visibility = Android.Views.ViewStates.Gone;
        }
        else
        {
            _noNotificationsContainer.Visibility = Android.Views.ViewStates.Visible;
        }
    }
}
