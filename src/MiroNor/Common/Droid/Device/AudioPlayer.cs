/*
 * Plays bundled asset sounds through MediaPlayer. When asked to enforce a minimum volume, it also
 * switches the ringer mode to normal and raises the system volume of the chosen stream, then
 * undoes both after playback. PlayAsync saves the starting volume, prepares the player, applies
 * the enforcement steps and then starts playback. A continuation on the caller's
 * TaskCompletionSource restores the saved state and releases the player. The nullable fields carry
 * saved values from the enforce step to the reset step, and every play on the same instance shares
 * them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.OS;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Resources;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Extensions;
using Stream = Android.Media.Stream;

namespace MiroNor.Common.Droid.Device
{
    public sealed class AudioPlayer : Common.Device.AudioPlayer
    {
        private const Stream DefaultStream = Stream.Music;
        private const RingerMode RequiredRingerMode = RingerMode.Normal;
        private readonly AudioAttributes _audioAttributes;
        private readonly Context _context;
        private readonly IVolumeManager _volumeManager;
        private readonly IPermissionManager _permissionManager;

        /// <summary>
        /// Null means nothing to restore: _originalRingerMode is the mode to put back,
        /// _originalVolumeLevel the volume before play, and _minVolumeLevel the volume read back
        /// after raising it.
        /// </summary>
        private RingerMode? _originalRingerMode;
        private float? _originalVolumeLevel;
        private float? _minVolumeLevel;

        private AudioManager AudioManager => (AudioManager)_context.GetSystemService(Context.AudioService);

        public AudioPlayer(Context context, IPermissionManager permissionManager, AudioUsageKind? usage = null, Stream? streamType = null)
        {
            _context = context;
            _permissionManager = permissionManager;

            // The builder is created only when usage or stream type is given; with neither,
            // _audioAttributes stays null and the player keeps its default attributes.
            var lazy = new Lazy<AudioAttributes.Builder>(() => new AudioAttributes.Builder());
            if (usage != null)
                lazy.Value.SetUsage(usage.Value);

            if (streamType != null)
                lazy.Value.SetLegacyStreamType(streamType.Value);

            if (lazy.IsValueCreated)
                _audioAttributes = lazy.Value.Build();

            // Runs after _audioAttributes is set, because the stream lookup reads it; streamType
            // is the fallback when the attributes name no specific stream.
            _volumeManager = new VolumeManager(context, permissionManager, GetStreamFromAttributesOrDefault(streamType));
        }

        public AudioPlayer(Context context, IPermissionManager permissionManager, AudioAttributes audioAttributes)
        {
            _context = context;
            _permissionManager = permissionManager;
            _audioAttributes = audioAttributes;

            // No fallback is passed here, so a Default volume-control stream, or any API level
            // below 26, resolves to Music.
            _volumeManager = new VolumeManager(context, permissionManager, GetStreamFromAttributesOrDefault());
        }

        protected override void Play(ISound sound, PlayOptions options, TaskCompletionSource<bool> taskCompletionSource)
        {
            // The returned task is not awaited here; the caller sees the outcome only through
            // taskCompletionSource.
            PlayAsync(sound, options, taskCompletionSource).Touch();
        }

        private async Task PlayAsync(ISound sound, PlayOptions options, TaskCompletionSource<bool> taskCompletionSource)
        {
            // Only Sound carries an asset path; any other ISound completes with false and nothing
            // plays.
            if (!(sound is Sound soundFile))
            {
                taskCompletionSource.TrySetResult(false);
                return;
            }

            // The Uri text is opened as a path inside the app's assets; a null AssetManager or
            // descriptor ends the play with false.
            using (var asset = Android.App.Application.Context.Assets?.OpenFd(soundFile.Uri.ToString()))
            {
                if (asset == null)
                {
                    taskCompletionSource.TrySetResult(false);
                    return;
                }

                // Saved before anything changes so the reset step can put the volume back; it is
                // cleared later if no raise happens.
                _originalVolumeLevel = (float)_volumeManager.GetVolume();

                //Enforce Sound Logic
                var minSystemVolumeLevel = options.EnforceMinVolumeLevel;
                // Any positive minimum turns enforcement on; 0 or a negative value leaves ringer
                // mode and system volume untouched.
                var enforceSound = minSystemVolumeLevel > 0F;

                var playerVolumeLevel = options.PlayerVolumeLevel;
                var player = new MediaPlayer();
                // Player-level gain, separate from the system stream volume that enforcement
                // changes.
                player.SetVolume(playerVolumeLevel, playerVolumeLevel);
                player.Looping = options.Looping;
                player.SetDataSource(asset.FileDescriptor, asset.StartOffset, asset.Length);

                if (_audioAttributes != null)
                    player.SetAudioAttributes(_audioAttributes);

                // Registered before Start so that, whichever side completes the task (the
                // Completion event or the caller), the saved state is restored and this player is
                // stopped and released.
                taskCompletionSource.Task.ContinueWith(async _ =>
                {
                    //restore system volume after sound finished playback
                    if (enforceSound)
                        await ResetEnforceSoundIfNecessaryAsync();

                    Stop(player);
                }, CancellationToken.None);

                player.Completion += (s, e) =>
                {
                    // Comparing the sender with this play's player ensures that only its own end
                    // completes this task.
                    if (s == player)
                        taskCompletionSource.TrySetResult(true);
                };

                player.Prepare();

                // Runs after Prepare and before Start, so the raised volume and ringer mode are in
                // place when playback begins.
                if (enforceSound)
                {
                    await DisableDNDIfNecessaryAsync();
                    await SetMinimumSystemVolumeIfNecessaryAsync(minSystemVolumeLevel);
                }

                player.Start();
            }
        }

        private void Stop(MediaPlayer player)
        {
            player.Stop();
            player.Release();
            player.Dispose();
        }

        private async Task DisableDNDIfNecessaryAsync()
        {
            // Normal mode needs no change, so nothing is saved; any other mode is switched only
            // with notification-policy access and is otherwise left as it is.
            var originalRingerMode = AudioManager.RingerMode;
            if (originalRingerMode == RingerMode.Normal)
            {
                _originalRingerMode = null;
            }
            else if (await _permissionManager.IsGranted(Permission.AccessNotificationPolicy))
            {
                _originalRingerMode = originalRingerMode;
                AudioManager.RingerMode = RequiredRingerMode;
            }
        }

        private async Task SetMinimumSystemVolumeIfNecessaryAsync(float minSystemVolumeLevel)
        {
            // Example: with volume 0.2 and minimum 0.5 the volume is raised to 0.5, while a volume
            // of 0.6 stays. A raise also needs a changeable stream and audio-settings permission.
            var shouldUpdateAppSystemVolume = _volumeManager.GetVolume() < minSystemVolumeLevel && _volumeManager.VolumeCanBeChanged;
            if (shouldUpdateAppSystemVolume)
            {
                shouldUpdateAppSystemVolume = await SetSystemVolumeIfHasPermissionAsync(minSystemVolumeLevel);
            }

            if (shouldUpdateAppSystemVolume)
            {
                // Reads the volume back instead of storing minSystemVolumeLevel, so the later
                // equality check compares against what the manager actually reports.
                _minVolumeLevel = (float)_volumeManager.GetVolume();
            }
            else
            {
                // Nothing was raised, so clearing both keeps the reset step away from the volume.
                _originalVolumeLevel = null;
                _minVolumeLevel = null;
            }
        }

        private async Task ResetEnforceSoundIfNecessaryAsync()
        {
            //Restore DND levels
            if (_originalRingerMode != null)
            {
                // The mode is put back only if it differs from the saved one and the permission is
                // still granted.
                var ringerMode = AudioManager.RingerMode;
                if (ringerMode != _originalRingerMode)
                {
                    if (await _permissionManager.IsGranted(Permission.AccessNotificationPolicy))
                    {
                        AudioManager.RingerMode = _originalRingerMode.Value;
                        _originalRingerMode = null;
                    }
                }
            }

            //Restore Media Volume
            if (_originalVolumeLevel != null &&
                _minVolumeLevel != null &&
                Math.Abs(_volumeManager.GetVolume() - _minVolumeLevel.Value) < 0.001 &&
                _volumeManager.VolumeCanBeChanged)
            {
                // Runs only while the volume still matches the raised level within 0.001. If the
                // user moved it during playback, say from the raised 0.5 to 0.8, that choice is
                // kept.
                await SetSystemVolumeIfHasPermissionAsync(_originalVolumeLevel.Value);
                _minVolumeLevel = null;
            }
        }

        private async Task<bool> SetSystemVolumeIfHasPermissionAsync(float volumeLevel)
        {
            if (await _permissionManager.IsGranted(Permission.ModifyAudioSettings))
            {
                _volumeManager.SetVolume(volumeLevel);
                return true;
            }

            return false;
        }

        private Stream GetStreamFromAttributesOrDefault(Stream? defaultStreamType = null)
        {
            // VolumeControlStream is read only from API 26 (O); below that, or without attributes,
            // the fallback or Music is used.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && _audioAttributes != null)
            {
                var stream = _audioAttributes.VolumeControlStream;
                return stream == Stream.Default ? defaultStreamType ?? DefaultStream : stream;
            }

            return defaultStreamType ?? DefaultStream;
        }
    }
}
