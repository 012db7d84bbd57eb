/*
 * Wraps the Android AudioManager for one stream, music by default, and exposes its volume as a
 * fraction from 0 to 1. The constructor registers the instance for volume and ringer mode
 * broadcasts, and OnReceive turns them into VolumeChanged events carrying the current fraction.
 * Dispose unregisters it and drops the context and audio manager.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.OS;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Application.Permissions;
using AudioManager = Android.Media.AudioManager;
using Debug = System.Diagnostics.Debug;
using Stream = Android.Media.Stream;

namespace MiroNor.Common.Droid.Device
{
    public class VolumeManager : BroadcastReceiver, IVolumeManager
    {
        internal const string VolumeChangedAction = "android.media.VOLUME_CHANGED_ACTION";
        internal const string ExtraVolumeStreamType = "android.media.EXTRA_VOLUME_STREAM_TYPE";
        internal const string RingerModeChangedAction = "android.media.RINGER_MODE_CHANGED";

        private Context? _context;
        private readonly IPermissionManager _permissionManager;
        private readonly Stream _audioStream;
        private AudioManager? _audioManager;

        public VolumeManager(Context context, IPermissionManager permissionManager, Stream audioStream = Stream.Music)
        {
            _context = context;
            _permissionManager = permissionManager;
            _audioStream = audioStream;
            _audioManager = (AudioManager?) _context.GetSystemService(Context.AudioService);
            // Computed once, so a later change in whether the volume is fixed is not picked up.
            VolumeCanBeChanged = !IsVolumeFixed();
            var filter = new IntentFilter();
            filter.AddAction(VolumeChangedAction);
            filter.AddAction(RingerModeChangedAction);
            _context.RegisterReceiver(this, filter);
        }

        public event Action<double>? VolumeChanged;

        public bool VolumeCanBeChanged { get; }

        public double GetVolume()
        {
            Debug.Assert(_audioManager != null, nameof(_audioManager) + " != null");
            var maxVolume = _audioManager.GetStreamMaxVolume(_audioStream);
            var volume = _audioManager.GetStreamVolume(_audioStream);
            // The integer division truncates to whole percent before scaling. For example, volume
            // 7 of 15 gives 700 / 15 = 46, so the result is 0.46.
            return volume == 0 || maxVolume == 0 ? 0 : volume * 100 / maxVolume / 100d;
        }

        public void SetVolume(double value)
        {
            Debug.Assert(_audioManager != null, nameof(_audioManager) + " != null");
            var maxVolume = _audioManager.GetStreamMaxVolume(_audioStream);
            // Ceiling maps a fraction read by GetVolume back to the same step: 0.46 of 15 is 6.9,
            // which is set as 7. Flags 0 shows no volume UI.
            _audioManager.SetStreamVolume(_audioStream, (int)Math.Ceiling(maxVolume * value), 0);
        }

        public async Task<bool> TrySetNormalRingerMode(CancellationToken token)
        {
            // Changing the ringer mode needs notification policy access. Without it the method
            // returns false and leaves the mode unchanged.
            if (!await _permissionManager.IsGranted(Permission.AccessNotificationPolicy, token))
                return false;

            Debug.Assert(_audioManager != null, nameof(_audioManager) + " != null");
            if (_audioManager.RingerMode != RingerMode.Normal)
                _audioManager.RingerMode = RingerMode.Normal;

            return true;
        }


        public void Dispose()
        {
            try
            {
                _context?.UnregisterReceiver(this);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
            }

            _audioManager = null;
            _context = null;
        }

        public override void OnReceive(Context? context, Intent? intent)
        {
            // Broadcasts arrive on the main thread; the work runs on the thread pool, so
            // VolumeChanged handlers run off the main thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                var type = intent!.Extras!.GetInt(ExtraVolumeStreamType);
                // A ringer mode change always raises the event; a volume change raises it only for
                // this stream.
                if (!RingerModeChangedAction.Equals(intent.Action) && type != (int)_audioStream)
                    return;

                VolumeChanged?.Invoke(GetVolume());
            });
        }

        private bool IsVolumeFixed()
        {
            Debug.Assert(_audioManager != null, nameof(_audioManager) + " != null");
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                return _audioManager.IsVolumeFixed;

            // Older versions have no fixed-volume query, so the stream is probed. It moves one
            // step up, or to max - 1 when already at max (15 of 15 becomes 14). If the reading is
            // unchanged the volume is fixed; otherwise the old value is restored.
            var max = _audioManager.GetStreamMaxVolume(_audioStream);
            var current = _audioManager.GetStreamVolume(_audioStream);
            _audioManager.SetStreamVolume(_audioStream, (max > current ? current + 1 : max - 1), 0);
            if (current == _audioManager.GetStreamVolume(_audioStream))
                return true; //it is a fixed

            _audioManager.SetStreamVolume(_audioStream, current, 0); //revert
            return false;
        }
    }
}
