/*
 * Runs the sign-in screen. OnCreate takes the view model, the authorization service and the UI
 * thread from the service locator, fills the username box from the view model and wires the
 * sign-in and clear buttons. A sign-in click starts SignInAsync without awaiting it. The outcome
 * comes back through events: AfterSignedIn relaunches the app, SignInFailed shows a message, and a
 * Username change rewrites the box. OnDestroy removes the three handlers that OnCreate added.
 */
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Extensions;
using ServiceLocator = MiroNor.Common.Device.ServiceLocator;

namespace MiroNor.Authorization.Droid
{
	/// <summary>
	/// The sign-in screen: the user name (user@cid=>host) is signed in through <see cref="SignInByUsernameViewModel"/>;
	/// failures are shown as messages; once signed in, the app launches again (main screen).
	/// </summary>
	[Activity(Theme = "@style/MainTheme")]
	public class SignInActivity : AppCompatActivity
	{
		private SignInByUsernameViewModel _viewModel;
		private IAuthorizationService _authorizationService;
		private IUIThread _uiThread;
		private EditText _username;
		private TextView _message;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_sign_in);
			Title = Strings.SignIn;

			var locator = ServiceLocator.Instance;
			using (var viewModel = locator.GetService<SignInByUsernameViewModel>())
			using (var authorizationService = locator.GetService<IAuthorizationService>())
			using (var uiThread = locator.GetService<IUIThread>())
			{
				_viewModel = viewModel.Instance;
				_authorizationService = authorizationService.Instance;
				_uiThread = uiThread.Instance;
			}

			_username = FindViewById<EditText>(Resource.Id.sign_in_username);
			_username.Hint = Strings.Username;
			_username.Text = _viewModel.Username;
			_message = FindViewById<TextView>(Resource.Id.sign_in_message);

			var signIn = FindViewById<Button>(Resource.Id.sign_in_button);
			signIn.Text = Strings.SignIn;
			signIn.Click += (sender, args) =>
			{
				// The old message is hidden first, so text from an earlier failure does not stay
				// visible during a new attempt.
				_message.Visibility = ViewStates.Gone;
				// The typed text is copied into the view model before signing in, because the view
				// model signs in with its own Username.
				_viewModel.Username = _username.Text;
				_viewModel.SignInAsync().Touch();
			};

			var clear = FindViewById<Button>(Resource.Id.sign_in_clear);
			clear.Text = Strings.Caption_ClearSignInInfo;
			// If clearing changes Username, the new value reaches the box through
			// OnViewModelChanged.
			clear.Click += (sender, args) => _viewModel.ClearSignInInfoAsync().Touch();

			_viewModel.PropertyChanged += OnViewModelChanged;
			_viewModel.AfterSignedIn += OnSignedIn;
			_authorizationService.SignInFailed += OnSignInFailed;
		}

		protected override void OnDestroy()
		{
			_viewModel.PropertyChanged -= OnViewModelChanged;
			_viewModel.AfterSignedIn -= OnSignedIn;
			_authorizationService.SignInFailed -= OnSignInFailed;

			base.OnDestroy();
		}

		private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Username is mirrored into the box; all other property changes are ignored here.
			if (e.PropertyName == nameof(SignInByUsernameViewModel.Username))
			{
				// The event may come from any thread, so the box is written through the UI thread.
				_uiThread.Run(() => _username.Text = _viewModel.Username);
			}
		}

		private void OnSignedIn(SignedInEventArgs e)
		{
			((BaseApplication)Application).TryLaunch().Touch();
		}

		private void OnSignInFailed(string message)
		{
			_uiThread.Run(() =>
			{
				// A null, empty or whitespace message falls back to the generic unknown-reason
				// text.
				_message.Text = string.IsNullOrWhiteSpace(message) ? Strings.AuthorizationFailedForUnknownReason : message;
				_message.Visibility = ViewStates.Visible;
			});
		}
	}
}
