/*
 * Builds the app's notification settings screen from an XML preference hierarchy, fills each entry
 * from the stored settings, and writes user changes back. OnCreatePreferences resolves the
 * logging, thread, settings and settings-manager services into fields before any handler can run,
 * then wires one block per alert category (critical, high, normal, low priority and connection
 * lost). Every save goes through UpdateSettings, which shows a loading overlay and persists on the
 * background thread. Handlers that update widgets after a save hop back through the UI thread. The
 * ringtone choices are the file names found in the application's sound asset folder.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Android.Content.Res;
using Android.OS;
using Android.Views;

using AndroidX.Preference;

using Android.Widget;

using MiroNor.Authorization.Portable.Guard;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Overlays;
using MiroNor.NotificationReceiver.Droid.Preferences;
using MiroNor.NotificationReceiver.Portable.Settings;

using static MiroNor.NotificationReceiver.Portable.Resources.Strings;

namespace MiroNor.NotificationReceiver.Droid.Fragments
{
	[UseGuard( GuardType.Authorized )]
	public sealed class SettingsFragment : PreferenceFragmentCompat
	{
		/// <summary>
		/// These service fields are assigned only in OnCreatePreferences, and OnResume and every
		/// change handler read them, so nothing here may use them before the preference hierarchy
		/// has been created.
		/// </summary>
		private ILogging _logContext;
		private IBackgroundThread _backgroundThread;
		private IUIThread _uiThread;
		private MiroNor.NotificationReceiver.Portable.Settings.ISettings _settings;
		private Common.Configuration.ISettingsManager _settingsManager;
		private NotificationReceiverApplication _application;
		/// <summary>
		/// Asset file names from the application's sound folder; the same array supplies ringtone
		/// labels, ringtone values and the volume preview sound.
		/// </summary>
		private string[] _ringtoneList;

		public override Android.Views.View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
		{
            // The activity title is set here because this fragment shows the settings screen
            // inside a shared activity.
            Activity.Title = Common.Resources.FrameworkStrings.Settings;

            var view = base.OnCreateView( inflater, container, savedInstanceState );
            // ListView is only touched after base.OnCreateView has built the view hierarchy, so
            // this padding reset must stay below that call.
            ListView.SetPadding( 0, 0, 0, 0 );

			return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // AndroidX calls OnCreatePreferences while the fragment is being created, before it
            // resumes, so _logContext is already set when this runs.
            _logContext.Diagnostic( "SettingsFragment resumed" );
        }

        /// <summary> Called to display a new preference hierarchy. </summary>
        public override void OnCreatePreferences( Bundle savedInstanceState, string rootKey )
		{
			// The application object supplies the sound folder, PlaySound and Vibrate that the
			// previews below rely on.
			_application = (NotificationReceiverApplication)Activity.Application;

			var serviceLocator = ServiceLocator.Instance;

			// Each service wrapper is disposed when these using blocks end, so only the Instance
			// values copied into fields are kept for later use by the handlers.
			using( var logContext = serviceLocator.GetService<ILogging>() )
			using( var backgroundThread = serviceLocator.GetService<IBackgroundThread>() )
			using( var uiThread = serviceLocator.GetService<IUIThread>() )
			using( var settings = serviceLocator.GetService<MiroNor.NotificationReceiver.Portable.Settings.ISettings>() )
			using( var settingsManager = serviceLocator.GetService<Common.Configuration.ISettingsManager>() )
			{
				_logContext = logContext.Instance;
				_backgroundThread = backgroundThread.Instance;
				_uiThread = uiThread.Instance;
				_settings = settings.Instance;
				_settingsManager = settingsManager.Instance;
            }
            
#pragma warning disable 618,0612
            // Every key looked up with FindPreference below must exist in this resource with the
            // type it is cast to; otherwise the cast throws or the later property access fails on
            // null.
            AddPreferencesFromResource( NotificationReceiver.Resource.Xml.prefs_activity );
#pragma warning restore 618,0612

            // Listed once here and shared by all five ringtone lists, so a file added to the
            // folder appears in every category.
            _ringtoneList = Activity.Assets.List( _application.SoundFolder ); //only rintones

            #region Notification Volume Control

            var notificationVolume = (PreferenceCategory)FindPreference( "notification_volume_category" );
			notificationVolume.Title = Header_VolumeOnThePhone;

            // The seek bar works in whole percent while the setting stores a fraction, so 0.35
            // shows as 35; the int cast truncates, so a stored 0.355 gives 35.5 and shows 35.
            var seekBarPreference = (SeekBarPreferenceCompat)FindPreference( "notification_volume_control" );
			seekBarPreference.Title = Header_VolumeOnThePhone;
			seekBarPreference.Summary = Caption_AdjustNotificationVolume;
			seekBarPreference.CurrentValue = (int)( _settings.VolumeLevelInActiveCall * 100 );

			seekBarPreference.PreferenceChange += ( sender, e ) =>
			{
				// Converts back from percent to a fraction: moving the slider to 70 stores 0.7.
				var valueInPerCents = (double)e.NewValue / 100;

                // Save the setting to database
                UpdateSettings( p => p.VolumeLevelInActiveCall, valueInPerCents )
				.ContinueWith( t =>
				{
					// This continuation runs only after the save task ends, so the logged value
					// and the preview match what UpdateSettings was asked to store.
					_logContext.Diagnostic( "VolumeLevelInActiveCall call changed to: " + valueInPerCents );

					// Play default notification sound for sample
					_application.PlaySound( _ringtoneList[0], (float)valueInPerCents, false );
				} );
			};

            #endregion

            #region Critical priority

            var priorityCriticalTitle  = (PreferenceCategory)FindPreference( "priority_critical_category" );
			priorityCriticalTitle.Title = Header_CriticalPriority;

            // Enabled follows the setting's disabled state and Checked follows its allowed state,
            // so a setting can be shown switched off yet still be changeable, or locked entirely.
            var priorityCriticalShowNotifications = (SwitchPreferenceCompat)FindPreference( "priority_critical_show_notifications" );
			priorityCriticalShowNotifications.Title = Caption_ShowNotifications;
			priorityCriticalShowNotifications.Summary = Caption_EnableDisablePopupsReceiving;
			priorityCriticalShowNotifications.Enabled = !_settings.PriorityCriticalShowNotifications.IsDisabled();

            var priorityCriticalVibrate = (SwitchPreferenceCompat)FindPreference( "priority_critical_vibrate" );
			priorityCriticalVibrate.Title = Caption_Vibration;
			priorityCriticalVibrate.Summary = Caption_EnableDisableVibration;
			priorityCriticalVibrate.Enabled = !_settings.PriorityCriticalVibrate.IsDisabled();

            var priorityCriticalRingtone = (ListPreference)FindPreference( "priority_critical_ringtone" );
			InitRingTonePreference( priorityCriticalRingtone, _ringtoneList, _settings.PriorityCriticalSoundFilePath );

			// The vibrate and ringtone rows are shown only while notifications for this priority
			// are on; the change handler keeps that link after each toggle.
			priorityCriticalShowNotifications.Checked = _settings.PriorityCriticalShowNotifications.IsAllowed();
			priorityCriticalVibrate.Visible = priorityCriticalShowNotifications.Checked;
			priorityCriticalRingtone.Visible = priorityCriticalShowNotifications.Checked;

			#region Preference change listeners

			// The value saved is the toggled stored setting, not e.NewValue; e.NewValue only
			// drives the widgets. The widgets change after the save finishes, and the ContinueWith
			// continuation is not tied to the UI thread, so the update is sent through _uiThread.
			priorityCriticalShowNotifications.PreferenceChange += ( sender, e ) =>
			{
				var value = (bool)e.NewValue;

				// Save the setting to database
				UpdateSettings( p => p.PriorityCriticalShowNotifications, _settings.PriorityCriticalShowNotifications.GetToggled() )
				.ContinueWith( t =>
				{
					// Update all persistent preferences
					_uiThread.Run( () =>
					{
						priorityCriticalShowNotifications.Checked = value;
						priorityCriticalVibrate.Visible = value;
						priorityCriticalRingtone.Visible = value;
					} );
				} );
			};

			// A second handler on the same event only logs; it does not wait for the save started
			// by the first handler.
			priorityCriticalShowNotifications.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " Critical Notifications" );

			priorityCriticalVibrate.Checked = _settings.PriorityCriticalVibrate.IsAllowed();

			priorityCriticalVibrate.PreferenceChange += ( sender, e ) =>
			{
				// A locked vibration setting is never saved from here, even if a change event
				// arrives while the switch is disabled.
				if( _settings.PriorityCriticalVibrate.IsDisabled() )
				{
					return;
				}

				var value = (bool)e.NewValue;

				// Saves only when the switch disagrees with storage: if storage allows vibration
				// and the user turns it off, value is false, the two differ, and the toggled (off)
				// state is persisted before the switch is set.
				if( _settings.PriorityCriticalVibrate.IsAllowed() != value )
				{
					// Save the setting to database
					UpdateSettings( p => p.PriorityCriticalVibrate, _settings.PriorityCriticalVibrate.GetToggled() )
					.ContinueWith( t => _uiThread.Run( () => priorityCriticalVibrate.Checked = value ) );
				}
				else
				{
					// Storage already matches the requested state, so the switch is just brought
					// in line without a save or overlay.
					_uiThread.Run( () => priorityCriticalVibrate.Checked = value );
				}
			};

			priorityCriticalVibrate.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " vibration for Critical Notifications" );
			// Runs for every vibrate switch in this screen and gives a sample vibration only when
			// it is switched on.
			priorityCriticalVibrate.PreferenceChange += VibrationOnPreferenceChanged;

			// The chosen asset file name is stored as the sound path, and Summary and Value are
			// updated on the UI thread once the save finishes.
			priorityCriticalRingtone.PreferenceChange += ( sender, e ) =>
			{
				// Update all persistent preferences
				var value = e.NewValue.ToString();

				// Save the setting to database
				UpdateSettings( p => p.PriorityCriticalSoundFilePath, value )
					.ContinueWith( t => _uiThread.Run( () =>
					{
						priorityCriticalRingtone.Summary = value;
						priorityCriticalRingtone.Value = value;
					} ) );
			};

			priorityCriticalRingtone.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( "Changed ringtone of Critical Notifications to: '" + e.NewValue + "'" );
			// Plays the chosen file straight away on the change event, without waiting for the
			// save above.
			priorityCriticalRingtone.PreferenceChange += RingtoneOnPreferenceChanged;

            #endregion

            #endregion

            #region High priority

            // The high-priority block repeats the critical block's setup and handlers, using the
            // high-priority keys and settings.
            var priorityHighTitle = (PreferenceCategory)FindPreference( "priority_high_category" );
			priorityHighTitle.Title = Header_HighPriority;

            var priorityHighShowNotifications = (SwitchPreferenceCompat)FindPreference( "priority_high_show_notifications" );
			priorityHighShowNotifications.Title = Caption_ShowNotifications;
			priorityHighShowNotifications.Summary = Caption_EnableDisablePopupsReceiving;
			priorityHighShowNotifications.Enabled = !_settings.PriorityHighShowNotifications.IsDisabled();

            var priorityHighVibrate = (SwitchPreferenceCompat)FindPreference( "priority_high_vibrate" );
			priorityHighVibrate.Title = Caption_Vibration;
			priorityHighVibrate.Summary = Caption_EnableDisableVibration;
			priorityHighVibrate.Enabled = !_settings.PriorityHighVibrate.IsDisabled();

            var priorityHighRingtone = (ListPreference)FindPreference( "priority_high_ringtone" );
			InitRingTonePreference( priorityHighRingtone, _ringtoneList, _settings.PriorityHighSoundFilePath );

			priorityHighShowNotifications.Checked = _settings.PriorityHighShowNotifications.IsAllowed();
			priorityHighVibrate.Visible = priorityHighShowNotifications.Checked;
			priorityHighRingtone.Visible = priorityHighShowNotifications.Checked;

			#region Preference change listeners

			priorityHighShowNotifications.PreferenceChange += ( sender, e ) =>
			{
				var value = (bool)e.NewValue;

				// Save the setting to database
				UpdateSettings( p => p.PriorityHighShowNotifications, _settings.PriorityHighShowNotifications.GetToggled() )
                    .ContinueWith( t =>
                    {
					    // Update all persistent preferences
					    _uiThread.Run( () =>
					    {
						    priorityHighShowNotifications.Checked = value;
						    priorityHighVibrate.Visible = value;
						    priorityHighRingtone.Visible = value;
					    } );
				    } );
			};

			priorityHighShowNotifications.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " High priority Notifications" );

			priorityHighVibrate.Checked = _settings.PriorityHighVibrate.IsAllowed();

			priorityHighVibrate.PreferenceChange += ( sender, e ) =>
			{
				if( _settings.PriorityHighVibrate.IsDisabled() )
				{
					return;
				}
				
				var value = (bool)e.NewValue;

				// Same check as in the critical block: a save happens only when the requested
				// state differs from the stored one.
				if( _settings.PriorityHighVibrate.IsAllowed() != value )
				{
					UpdateSettings( p => p.PriorityHighVibrate, _settings.PriorityHighVibrate.GetToggled() )
					.ContinueWith( t => _uiThread.Run( () => priorityHighVibrate.Checked = value ) );
				}
				else
				{
					_uiThread.Run( () => priorityHighVibrate.Checked = value );
				}
			};
				
			priorityHighVibrate.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " vibration for High priority Notifications" );
			priorityHighVibrate.PreferenceChange += VibrationOnPreferenceChanged;

			priorityHighRingtone.PreferenceChange += ( sender, e ) =>
			{
				var value = e.NewValue.ToString();

				// Save the setting to database
				UpdateSettings( p => p.PriorityHighSoundFilePath, value )
					.ContinueWith( t => _uiThread.Run( () =>
					{
						priorityHighRingtone.Summary = value;
						priorityHighRingtone.Value = value;
					} ) );
			};

			priorityHighRingtone.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( "Changed ringtone of High priority Notifications to: '" + e.NewValue + "'" );
			priorityHighRingtone.PreferenceChange += RingtoneOnPreferenceChanged;

            #endregion

            #endregion

            #region Normal priority

            // The normal-priority block repeats the same setup and handlers, using the
            // normal-priority keys and settings.
            var priorityNormalTitle = (PreferenceCategory)FindPreference( "priority_normal_category" );
			priorityNormalTitle.Title = Header_NormalPriority;

            var priorityNormalShowNotifications = (SwitchPreferenceCompat)FindPreference( "priority_normal_show_notifications" );
			priorityNormalShowNotifications.Title = Caption_ShowNotifications;
			priorityNormalShowNotifications.Summary = Caption_EnableDisablePopupsReceiving;
			priorityNormalShowNotifications.Enabled = !_settings.PriorityNormalShowNotifications.IsDisabled();

            var priorityNormalVibrate = (SwitchPreferenceCompat)FindPreference( "priority_normal_vibrate" );
			priorityNormalVibrate.Title = Caption_Vibration;
			priorityNormalVibrate.Summary = Caption_EnableDisableVibration;
			priorityNormalVibrate.Enabled = !_settings.PriorityNormalVibrate.IsDisabled();

            var priorityNormalRingtone = (ListPreference)FindPreference( "priority_normal_ringtone" );
			InitRingTonePreference( priorityNormalRingtone, _ringtoneList, _settings.PriorityNormalSoundFilePath );

			priorityNormalShowNotifications.Checked = _settings.PriorityNormalShowNotifications.IsAllowed();
			priorityNormalVibrate.Visible = priorityNormalShowNotifications.Checked;
			priorityNormalRingtone.Visible = priorityNormalShowNotifications.Checked;

			#region Preference change listeners

			priorityNormalShowNotifications.PreferenceChange += ( sender, e ) =>
			{
				var value = (bool)e.NewValue;

				// Save the setting to database
				UpdateSettings( p => p.PriorityNormalShowNotifications, _settings.PriorityNormalShowNotifications.GetToggled() )
					.ContinueWith( t =>
					{
						// Update all persistent preferences
						_uiThread.Run( () =>
						{
							priorityNormalShowNotifications.Checked = value;
							priorityNormalVibrate.Visible = value;
							priorityNormalRingtone.Visible = value;
						} );
					} );
			};

			priorityNormalShowNotifications.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " Normal priority Notifications" );

			priorityNormalVibrate.Checked = _settings.PriorityNormalVibrate.IsAllowed();

			priorityNormalVibrate.PreferenceChange += ( sender, e ) =>
			{
				if( _settings.PriorityNormalVibrate.IsDisabled() )
				{
					return;
				}
				
				var value = (bool)e.NewValue;

				// As above, an unchanged state skips the save and only updates the switch.
				if( _settings.PriorityNormalVibrate.IsAllowed() != value )
				{
					UpdateSettings( p => p.PriorityNormalVibrate, _settings.PriorityNormalVibrate.GetToggled() )
					.ContinueWith( t => _uiThread.Run( () => priorityNormalVibrate.Checked = value ) );
				}
				else
				{
					_uiThread.Run( () => priorityNormalVibrate.Checked = value );
				}
			};

			priorityNormalVibrate.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " vibration for Normal priority Notifications" );
			priorityNormalVibrate.PreferenceChange += VibrationOnPreferenceChanged;

			priorityNormalRingtone.PreferenceChange += ( sender, e ) =>
			{
				var value = e.NewValue.ToString();

				// Save the setting to database
				UpdateSettings( p => p.PriorityNormalSoundFilePath, value )
					.ContinueWith( t => _uiThread.Run( () =>
					{
						priorityNormalRingtone.Summary = value;
						priorityNormalRingtone.Value = value;
					} ) );
			};

			priorityNormalRingtone.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( "Changed ringtone of Normal priority Notifications to: '" + e.NewValue + "'" );
			priorityNormalRingtone.PreferenceChange += RingtoneOnPreferenceChanged;

            #endregion

            #endregion

            #region Low priority

            // The low-priority block repeats the same setup and handlers, using the low-priority
            // keys and settings.
            var priorityLowTitle = (PreferenceCategory)FindPreference( "priority_low_category" );
			priorityLowTitle.Title = Header_LowPriority;

            var priorityLowShowNotifications = (SwitchPreferenceCompat)FindPreference( "priority_low_show_notifications" );
			priorityLowShowNotifications.Title = Caption_ShowNotifications;
			priorityLowShowNotifications.Summary = Caption_EnableDisablePopupsReceiving;
			priorityLowShowNotifications.Enabled = !_settings.PriorityLowShowNotifications.IsDisabled();

            var priorityLowVibrate = (SwitchPreferenceCompat)FindPreference( "priority_low_vibrate" );
			priorityLowVibrate.Title = Caption_Vibration;
			priorityLowVibrate.Summary = Caption_EnableDisableVibration;
			priorityLowVibrate.Enabled = !_settings.PriorityLowVibrate.IsDisabled();
            
            var priorityLowRingtone = (ListPreference)FindPreference( "priority_low_ringtone" );
			InitRingTonePreference( priorityLowRingtone, _ringtoneList, _settings.PriorityLowSoundFilePath );

			priorityLowShowNotifications.Checked = _settings.PriorityLowShowNotifications.IsAllowed();
			priorityLowVibrate.Visible = priorityLowShowNotifications.Checked;
			priorityLowRingtone.Visible = priorityLowShowNotifications.Checked;

			#region Preference change listeners

			priorityLowShowNotifications.PreferenceChange += ( sender, e ) =>
			{
				var value = (bool)e.NewValue;

				// Save the setting to database
				UpdateSettings( p => p.PriorityLowShowNotifications, _settings.PriorityLowShowNotifications.GetToggled() )
					.ContinueWith( t =>
					{
						// Update all persistent preferences
						_uiThread.Run( () =>
						{
							priorityLowShowNotifications.Checked = value;
							priorityLowVibrate.Visible = value;
							priorityLowRingtone.Visible = value;
						} );
					} );
			};

			priorityLowShowNotifications.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " Low priority Notifications" );

			priorityLowVibrate.Checked = _settings.PriorityLowVibrate.IsAllowed();

			priorityLowVibrate.PreferenceChange += ( sender, e ) =>
			{
				if( _settings.PriorityLowVibrate.IsDisabled() )
				{
					return;
				}
				
				var value = (bool)e.NewValue;

				// A save happens only when storage and the requested state differ; otherwise only
				// the switch is set.
				if( _settings.PriorityLowVibrate.IsAllowed() != value )
				{
					UpdateSettings( p => p.PriorityLowVibrate, _settings.PriorityLowVibrate.GetToggled() )
					.ContinueWith( t => _uiThread.Run( () => priorityLowVibrate.Checked = value ) );
				}
				else
				{
					_uiThread.Run( () => priorityLowVibrate.Checked = value );
				}
			};

			priorityLowVibrate.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " vibration for Low priority Notifications" );
			priorityLowVibrate.PreferenceChange += VibrationOnPreferenceChanged;

			priorityLowRingtone.PreferenceChange += ( sender, e ) =>
			{
				var value = e.NewValue.ToString();

				// Save the setting to database
				UpdateSettings( p => p.PriorityLowSoundFilePath, value )
					.ContinueWith( t => _uiThread.Run( () =>
					{
						priorityLowRingtone.Summary = value;
						priorityLowRingtone.Value = value;
					} ) );
			};

			priorityLowRingtone.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( "Changed ringtone of Low priority Notifications to: '" + e.NewValue + "'" );
			priorityLowRingtone.PreferenceChange += RingtoneOnPreferenceChanged;

            #endregion

            #endregion

            #region Connection lost

            // This category has no show-notifications switch, so its vibrate and ringtone rows are
            // never hidden.
            var connectionLostTitle = (PreferenceCategory)FindPreference( "connection_lost_warning_category" );
			connectionLostTitle.Title = Header_RegistrationOrWiFiLostWarning;

            var connectionLostVibrate = (SwitchPreferenceCompat)FindPreference( "connection_lost_warning_vibrate" );
			connectionLostVibrate.Title = Caption_Vibration;
			connectionLostVibrate.Summary = Caption_EnableDisableVibration;
			// Unlike the priority blocks, the only use of the disabled state here is to lock the
			// switch.
			connectionLostVibrate.Enabled = !_settings.ConnectionLostVibrate.IsDisabled();

            var connectionLostRingtone = (ListPreference)FindPreference( "connection_lost_warning_ringtone" );
			InitRingTonePreference( connectionLostRingtone, _ringtoneList, _settings.ConnectionLostSoundFilePath );

			connectionLostVibrate.Checked = _settings.ConnectionLostVibrate.IsAllowed();

			#region Preference change listeners

			connectionLostVibrate.PreferenceChange += ( sender, e ) =>
			{
				// This handler has neither the disabled check nor the equality check used by the
				// priority blocks, so every change event saves the toggled stored value.
				var value = (bool)e.NewValue;

				UpdateSettings( p => p.ConnectionLostVibrate, _settings.ConnectionLostVibrate.GetToggled() )
				.ContinueWith( t => _uiThread.Run( () => connectionLostVibrate.Checked = value ) );
			};

			connectionLostVibrate.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( ((bool)e.NewValue ? "Enable" : "Disable") + " vibration for Connection lost" );
			connectionLostVibrate.PreferenceChange += VibrationOnPreferenceChanged;

			connectionLostRingtone.PreferenceChange += ( sender, e ) =>
			{
				// Same flow as the priority ringtones: store the file name, then mirror it into
				// Summary and Value on the UI thread.
				var value = e.NewValue.ToString();

				// Save the setting to database
				UpdateSettings( p => p.ConnectionLostSoundFilePath, value )
					.ContinueWith( t => _uiThread.Run( () =>
					{
						connectionLostRingtone.Summary = value;
						connectionLostRingtone.Value = value;
					} ) );
			};

			connectionLostRingtone.PreferenceChange += ( sender, e ) => _logContext.Diagnostic( "Changed ringtone of Connection lost to: '" + e.NewValue + "'" );
			// The shared preview handlers are attached here too, so this category plays a sample
			// sound and vibration like the others.
			connectionLostRingtone.PreferenceChange += RingtoneOnPreferenceChanged;

            #endregion

            #endregion
        }

        /// <summary>
        /// Entries and values are the same array, so the label the user picks is exactly the file
        /// name passed to PlaySound and stored as the sound path.
        /// </summary>
        private static void InitRingTonePreference( ListPreference priorityRingTone, string[] ringTones, string ringTone )
		{
			priorityRingTone.Title = Caption_Ringtone;
            priorityRingTone.SetEntries( ringTones );
            priorityRingTone.SetEntryValues( ringTones );

            // The summary shows the stored path as is, so the current choice is visible without
            // opening the list.
            priorityRingTone.Summary = ringTone;
			priorityRingTone.Value = ringTone;
		}

        private void RingtoneOnPreferenceChanged( object sender, Preference.PreferenceChangeEventArgs e )
        {
			// Previews at full volume (1.0) rather than at the stored notification volume.
			_application.PlaySound( e.NewValue.ToString(), 1.0f, false );
        }

        private void VibrationOnPreferenceChanged( object sender, Preference.PreferenceChangeEventArgs e )
        {
			// Switching vibration off gives no feedback; only turning it on produces a sample
			// vibration.
			var enabled = (bool)e.NewValue;

			if( enabled )
			{
				// Play default vibration for sample
				_application.Vibrate( false );
			}
        }

		/// <summary>
		/// The expression names the settings property to write, and newValue must match its type.
		/// The returned task completes only after the overlay has closed around the persisted
		/// write, which is why callers chain their widget updates on it.
		/// </summary>
		private async Task UpdateSettings<TValue>( Expression<Func<Portable.Settings.Settings, TValue>> propertyChain, TValue newValue )
		{
			// The overlay stays up for the whole background save, which blocks further input while
			// the value is written.
			await LoadingOverlay.Current.ShowFor( async () =>
			{
				await _backgroundThread.Run( async () =>
				{
					// A new update context is taken for each call, so every change is set and
					// persisted on its own.
					var updateContext = _settingsManager.GetUpdateContext<NotificationReceiver.Portable.Settings.Settings>();

					// Set only records the new value on the context; Persist is what writes it to
					// storage.
					await updateContext.Set( propertyChain, newValue ).Persist();
				} );
			} );
		}
    }
}
