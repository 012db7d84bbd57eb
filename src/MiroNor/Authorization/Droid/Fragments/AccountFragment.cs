/*
 * Shows the signed-in account as "caption: value" lines and lets the user sign out. OnCreateView
 * takes the view model and the UI thread from the service locator, inflates the layout and wires
 * the sign-out button. It then subscribes to the view model's PropertyChanged, fills the six lines
 * once and starts a sync without awaiting it. Every later change redraws all six lines on the UI
 * thread until OnDestroyView unsubscribes.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Android.Widget;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Extensions;
using Fragment = AndroidX.Fragment.App.Fragment;
using ServiceLocator = MiroNor.Common.Device.ServiceLocator;

namespace MiroNor.Authorization.Droid.Fragments
{
	/// <summary>
	/// The account screen: user, domain, company, authorization server and token times (<see cref="AccountViewModel"/>);
	/// signing out returns to the sign-in screen.
	/// </summary>
	public sealed class AccountFragment : Fragment
	{
		private AccountViewModel _viewModel;
		private IUIThread _uiThread;
		private View _view;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = Strings.Account;

			var locator = ServiceLocator.Instance;
			// The locator's handles are disposed at the end of the block, and only their instances
			// are kept in the fields.
			using (var viewModel = locator.GetService<AccountViewModel>())
			using (var uiThread = locator.GetService<IUIThread>())
			{
				_viewModel = viewModel.Instance;
				_uiThread = uiThread.Instance;
			}

			_view = inflater.Inflate(Resource.Layout.fragment_account, container, false);

			var signOut = _view.FindViewById<Button>(Resource.Id.account_sign_out);
			signOut.Text = Strings.SignOut;
			signOut.Click += async (sender, args) =>
			{
				// The app relaunches only when SignOutAsync returns true; a false result leaves
				// the account screen showing.
				if (await _viewModel.SignOutAsync())
				{
					await ((BaseApplication)Activity.Application).TryLaunch();
				}
			};

			// The subscription is made before the sync starts, so values the sync changes are
			// redrawn.
			_viewModel.PropertyChanged += OnViewModelChanged;
			Show();
			// The sync is not awaited, so the view is returned showing the values known so far.
			_viewModel.SyncAsync().Touch();

			return _view;
		}

		public override void OnDestroyView()
		{
			_viewModel.PropertyChanged -= OnViewModelChanged;

			base.OnDestroyView();
		}

		private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
		{
			// Show touches views, so any property change, whichever it is, redraws everything
			// through the UI thread.
			_uiThread.Run(Show);
		}

		private void Show()
		{
			SetText(Resource.Id.account_username, Strings.Username, _viewModel.Username);
			SetText(Resource.Id.account_domain, Strings.Domain, _viewModel.Domain);
			SetText(Resource.Id.account_company, Strings.Company, _viewModel.Company);
			SetText(Resource.Id.account_server, Strings.AuthorizationServer, _viewModel.AuthorizationServer);
			SetText(Resource.Id.account_signed_in, Strings.SignedIn, _viewModel.SignedInAt);
			SetText(Resource.Id.account_token_expires, Strings.TokenExpires, _viewModel.TokenExpiresAt);
		}

		private void SetText(int id, string caption, string value)
		{
			// For example, caption Domain with value x gives "Domain: x", and a null value gives
			// "Domain: ".
			_view.FindViewById<TextView>(id).Text = $"{caption}: {value}";
		}
	}
}
