using System;
using System.Linq;
using Android.Content;
using Android.Util;
using AndroidX.Preference;

namespace MiroNor.NotificationReceiver.Droid.Preferences
{
	/// <summary>
	/// A preference of a value from 0 to 100 (a seek bar): a tap offers the values in steps of 10; the chosen value
	/// goes through PreferenceChange (NewValue: the value) and becomes <see cref="CurrentValue"/>.
	/// </summary>
	public class SeekBarPreferenceCompat : Preference
	{
		public const int MaxValue = 100;
		private const int Step = 10;
		private int _currentValue;

		public SeekBarPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int CurrentValue
		{
			get => _currentValue;
			// The value is clamped to 0..100: 150 becomes 100 and -5 becomes 0.
			set => Set(ref _currentValue, Math.Max(0, Math.Min(MaxValue, value)));
		}

		protected override string State => CurrentValue.ToString();

		protected override void OnClick()
		{
			// Range(0, 11) × 10 gives the 11 choices 0, 10, …, 100.
			var values = Enumerable.Range(0, MaxValue / Step + 1).Select(i => i * Step).ToArray();

			new AndroidX.AppCompat.App.AlertDialog.Builder(Context)
				.SetTitle(Title)
				.SetItems(values.Select(v => v.ToString()).ToArray(), (sender, args) =>
				{
					var value = values[args.Which];
					// The value is applied only when the change listener accepts it.
					if (CallChangeListener(value))
					{
						CurrentValue = value;
					}
				})
				.Create()
				.Show();
		}
	}
}
