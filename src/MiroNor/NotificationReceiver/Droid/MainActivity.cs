/*
 * Main drawer screen of the notification receiver. It builds the navigation menu, shows a toolbar
 * bell with a count badge while the notifications channel has entries, and reacts to sign-out. The
 * constructor resolves the services once. OnCreate subscribes to sign-out and channel-change
 * events, and OnDestroy removes those handlers. A channel change invalidates the options menu on
 * the UI thread, which runs OnPrepareOptionsMenu again so the bell can be added. Sign-out empties
 * the channel and stops the background service.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Droid.Extensions;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Configuration;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Activities;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Droid.Guard;
using MiroNor.Common.Droid.Models;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Resources;
using MiroNor.NotificationReceiver.Droid.Background;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Droid.Fragments;
using ServiceLocator = MiroNor.Common.Device.ServiceLocator;
using BackgroundService = MiroNor.NotificationReceiver.Droid.Background.BackgroundService;

namespace MiroNor.NotificationReceiver.Droid
{
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : BaseDrawerActivity
	{
		private readonly ILogging _logContext;
		private readonly IAuthorizationService _authorizationService;
		private readonly INotificationsChannel _notificationsChannel;
		private readonly IPermissionManager _permissionManager;

		/// <summary>
		/// Each lookup returns a lifetime wrapper that is disposed at the end of the using block,
		/// and only its Instance is kept in a field. The base constructor gets its three instances
		/// through separate lookups.
		/// </summary>
		public MainActivity() : base(
			ServiceLocator.Instance.GetService<IPermissionManager>().Instance,
			ServiceLocator.Instance.GetService<ISettingsManager>().Instance,
			ServiceLocator.Instance.GetService<ICanGuardFragment>().Instance)
		{
			var sl = ServiceLocator.Instance;
			using (var l = sl.GetService<ILogging>())
			using (var pm = sl.GetService<IPermissionManager>())
			using (var a = sl.GetService<IAuthorizationService>())
			using (var n = sl.GetService<INotificationsChannel>())
			{
				_permissionManager = pm.Instance;

				_logContext = l.Instance;
				_authorizationService = a.Instance;
				_notificationsChannel = n.Instance;
			}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

			var navMenuItems = new List<NavMenuItem>();

			navMenuItems.Add(new NavMenuItem(typeof(NotificationsFragment), 0, 0, 0, Portable.Resources.Strings.Caption_Notifications,
				Resource.Drawable.ic_notifications, true));
			navMenuItems.Add(NavigationMenuItemExtensions.GetAccountMenuItem(0, 3, 1));
			navMenuItems.Add(new NavMenuItem(typeof(SettingsFragment), 0, 1, 2, FrameworkStrings.Settings,
				Resource.Drawable.material_ic_settings_white, true, true));

			// The list is assigned before base.OnCreate so it is already in place while the base
			// setup runs.
			NavMenuItems = navMenuItems;

			base.OnCreate(savedInstanceState);

			_authorizationService.SignOut += OnSignOut;
			_notificationsChannel.ChannelChanged += OnNotificationsChannelChanged;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_top, menu); // once per menu: Android prepares the menu again each time it is shown
			return base.OnCreateOptionsMenu(menu);
		}

		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// This id marks the bell item, so FindItem can tell whether an earlier preparation of
			// this menu already added it.
			int bellId = 9999; // Bell with notification badge

			// The bell is added only when the channel is non-empty and the bell is not yet in the
			// menu, so preparing the same menu again never adds a second bell.
			if (_notificationsChannel.Count() > 0 && menu.FindItem(bellId) == null)
			{
				var bellMenuItem = MenuItemCompat.GetActionView(menu.Add(0, bellId, 0, FrameworkStrings.SystemNotifications)
					.SetShowAsActionFlags(ShowAsAction.Always)
					.SetActionView(Resource.Layout.toolbar_notification_message));

				SetupBadge((TextView)bellMenuItem.FindViewById(Resource.Id.toolbar_notification_message_count));

				bellMenuItem.Clickable = true;
				// Tapping the bell opens the common NotificationsFragment, not the portable one
				// listed in the navigation menu.
				bellMenuItem.Click += (sender, args) =>
				{
					var notificationsWindow = new MiroNor.Common.Droid.Fragments.NotificationsFragment();
					NavigateTo(notificationsWindow);
				};
			}

			// Returning true lets the menu show whether or not the bell was added.
			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Removing the handlers added in OnCreate keeps a destroyed activity from getting
			// sign-out or channel-change calls.
			_authorizationService.SignOut -= OnSignOut;
			_notificationsChannel.ChannelChanged -= OnNotificationsChannelChanged;
		}

		private void OnNotificationsChannelChanged(object sender, NotificationsChannelEventArgs e)
		{
			RunOnUiThread(() => InvalidateOptionsMenu()); // the bell badge shows the count
		}

		/// <summary>
		/// Stored notifications are cleared first. StopAsync is started without being awaited, and
		/// the static Stop follows right away.
		/// </summary>
		private void OnSignOut()
		{
			_notificationsChannel.RemoveAll();

			_logContext.Event("SignOut called");

			using (var instance = ServiceLocator.Instance.GetService<IBackgroundService>())
			{
				instance.Instance.StopAsync().Touch();
			}

			BackgroundService.Stop();
		}

		/// <summary>
		/// An empty channel hides the badge. Otherwise the badge shows the count capped at 99, so
		/// 150 notifications show "99" and 7 show "7". Visibility is written only when it changes,
		/// and a null view is ignored.
		/// </summary>
		private void SetupBadge(TextView textView)
		{
			if (textView != null)
			{
				if (!_notificationsChannel.GetAll().Any())
				{
					if (textView.Visibility != ViewStates.Gone)
						textView.Visibility = ViewStates.Gone;
				}
				else
				{
					var text = System.Math.Min(_notificationsChannel.GetAll().Count(), 99).ToString().ToCharArray();
					textView.SetText(text, 0, text.Length);

					if (textView.Visibility != ViewStates.Visible)
					{
						textView.Visibility = ViewStates.Visible;
					}
				}
			}
		}
	}
}
