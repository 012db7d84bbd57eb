using System;
using System.Reflection;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using MiroNor.Authorization.Portable.Guard;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Annotations;
using MiroNor.Common.Droid.Guard;

namespace MiroNor.Authorization.Droid.Guard
{
	/// <summary>
	/// Guards the fragments marked with <see cref="UseGuardAttribute"/>: they are shown behind a PIN entry while an
	/// admin PIN code is set (<see cref="IPinCodeGuard"/>); other fragments are shown as they are.
	/// </summary>
	public sealed class FragmentGuard : ICanGuardFragment
	{
		private readonly IPinCodeGuard _pinCodeGuard;

		public FragmentGuard([NotNull] IPinCodeGuard pinCodeGuard)
		{
			_pinCodeGuard = pinCodeGuard ?? throw new ArgumentNullException(nameof(pinCodeGuard));
		}

		public Fragment GuardIfNeed(string title, Fragment fragment)
		{
			// A null fragment has no attribute and is returned as is, still null.
			var guard = fragment?.GetType().GetCustomAttribute<UseGuardAttribute>();

			return guard == null ? fragment : new PinCodeGuardFragment(title, fragment, _pinCodeGuard);
		}
	}

	/// <summary>
	/// Asks for the admin PIN code and then replaces itself by the guarded fragment; locked again on each
	/// navigation (<see cref="ICanActivateGuard.Activate"/>).
	/// </summary>
	public sealed class PinCodeGuardFragment : Fragment, ICanActivateGuard
	{
		private readonly string _title;
		private readonly Fragment _fragment;
		private readonly IPinCodeGuard _pinCodeGuard;
		private bool _unlocked;

		public PinCodeGuardFragment(string title, [NotNull] Fragment fragment, [NotNull] IPinCodeGuard pinCodeGuard)
		{
			_title = title;
			_fragment = fragment;
			_pinCodeGuard = pinCodeGuard;
		}

		/// <summary>
		/// Clears the unlock, so the next resume of this instance asks for the PIN again.
		/// </summary>
		public void Activate()
		{
			_unlocked = false;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = _title;

			var view = inflater.Inflate(Resource.Layout.fragment_pin_guard, container, false);
			view.FindViewById<TextView>(Resource.Id.pin_guard_title).Text = Strings.Caption_EnterPin;
			var pinCode = view.FindViewById<EditText>(Resource.Id.pin_guard_code);
			pinCode.Hint = Strings.Caption_Pin;
			var submit = view.FindViewById<Button>(Resource.Id.pin_guard_submit);
			submit.Text = Strings.Caption_Submit;
			submit.Click += (sender, args) =>
			{
				// A PIN the guard rejects leaves the entry screen in place.
				if (_pinCodeGuard.CanDeactivate(pinCode.Text))
				{
					ShowGuardedFragment();
				}
			};

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			// The PIN entry is skipped when this instance was already unlocked or when CanActivate
			// is false.
			if (_unlocked || !_pinCodeGuard.CanActivate())
			{
				ShowGuardedFragment();
			}
		}

		private void ShowGuardedFragment()
		{
			// A later resume of this instance skips the PIN until Activate locks it again.
			_unlocked = true;
			// This replaces the container holding this fragment (its Id) with the guarded
			// fragment. No back stack entry is added.
			Activity.SupportFragmentManager.BeginTransaction().Replace(Id, _fragment).Commit();
		}
	}
}
