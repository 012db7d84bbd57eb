// Stand-in for Android.Media (Mono.Android): the audio manager keeps volumes per stream, the ringer and call mode and
// the speakerphone, and broadcasts their changes as Android does; media players play nothing but keep time: a player
// started on a WAV asset "plays" for the length its header gives and then completes, unless it loops; what plays is
// listed for the device screen (AndroidRuntime.SoundsPlaying).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Media
{
    public enum Stream
    {
        Default = int.MinValue,
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    public enum RingerMode
    {
        Silent = 0,
        Vibrate = 1,
        Normal = 2,
    }

    public enum Mode
    {
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3,
    }

    [Flags]
    public enum VolumeNotificationFlags
    {
        ShowUi = 1,
        PlaySound = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        VoiceCommunication = 2,
        Alarm = 4,
        Notification = 5,
        NotificationRingtone = 6,
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    /// <summary>The volumes and modes of the device's audio.</summary>
    public sealed class AudioManager : Java.Lang.Object
    {
        private const string VolumeChangedAction = "android.media.VOLUME_CHANGED_ACTION";
        private const string RingerModeChangedAction = "android.media.RINGER_MODE_CHANGED";

        private static readonly Dictionary<Stream, int> Max = new Dictionary<Stream, int>
        {
            [Stream.VoiceCall] = 5, [Stream.System] = 7, [Stream.Ring] = 7, [Stream.Music] = 15, [Stream.Alarm] = 7, [Stream.Notification] = 7,
        };

        private readonly Dictionary<Stream, int> _volumes = new Dictionary<Stream, int>
        {
            [Stream.VoiceCall] = 4, [Stream.System] = 5, [Stream.Ring] = 5, [Stream.Music] = 11, [Stream.Alarm] = 6, [Stream.Notification] = 5,
        };

        private RingerMode _ringerMode = RingerMode.Normal;

        internal AudioManager() { }

        /// <summary>
        /// Always false here; on Android it depends on the device.
        /// </summary>
        public bool IsVolumeFixed => false;

        public Mode Mode { get; set; }

        public bool SpeakerphoneOn { get; set; }

        public RingerMode RingerMode
        {
            get => _ringerMode;
            set
            {
                if (_ringerMode == value) return;
                _ringerMode = value;
                Application.Context?.SendBroadcast(new Intent(RingerModeChangedAction).PutExtra("android.media.EXTRA_RINGER_MODE", (int)value));
            }
        }

        public int GetStreamMaxVolume(Stream streamType) => Max.TryGetValue(streamType, out var max) ? max : 15;

        public int GetStreamVolume(Stream streamType)
        {
            lock (_volumes) return _volumes.TryGetValue(streamType, out var volume) ? volume : 0;
        }

        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
        {
            index = Math.Clamp(index, 0, GetStreamMaxVolume(streamType));
            lock (_volumes)
            {
                if (_volumes.TryGetValue(streamType, out var old) && old == index) return;
                _volumes[streamType] = index;
            }

            // The flags are ignored: ShowUi shows no panel and PlaySound plays nothing, unlike
            // Android.
            Application.Context?.SendBroadcast(new Intent(VolumeChangedAction)
                .PutExtra("android.media.EXTRA_VOLUME_STREAM_TYPE", (int)streamType)
                .PutExtra("android.media.EXTRA_VOLUME_STREAM_VALUE", index));
        }
    }

    /// <summary>Attributes that describe an audio stream.</summary>
    public sealed class AudioAttributes : Java.Lang.Object
    {
        private AudioAttributes(AudioUsageKind usage, Stream? legacyStream)
        {
            Usage = usage;
            VolumeControlStream = legacyStream ?? usage switch
            {
                AudioUsageKind.Media => Stream.Music,
                AudioUsageKind.VoiceCommunication => Stream.VoiceCall,
                AudioUsageKind.Alarm => Stream.Alarm,
                AudioUsageKind.Notification => Stream.Notification,
                AudioUsageKind.NotificationRingtone => Stream.Ring,
                _ => Stream.Default,
            };
        }

        public AudioUsageKind Usage { get; }

        public Stream VolumeControlStream { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private AudioUsageKind _usage;
            private Stream? _legacyStream;

            public Builder SetUsage(AudioUsageKind usage)
            {
                _usage = usage;
                return this;
            }

            public Builder SetLegacyStreamType(Stream streamType)
            {
                _legacyStream = streamType;
                return this;
            }

            public AudioAttributes Build() => new AudioAttributes(_usage, _legacyStream);
        }
    }

    /// <summary>Access to the ringtones of the device.</summary>
    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse(type switch
        {
            RingtoneType.Alarm => "content://settings/system/alarm_alert",
            RingtoneType.Notification => "content://settings/system/notification_sound",
            _ => "content://settings/system/ringtone",
        });
    }

    /// <summary>Plays an audio file: the stand-in keeps its state and its time only.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private static readonly List<MediaPlayer> Active = new List<MediaPlayer>();

        private readonly Handler _handler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
        private string _source;
        private TimeSpan _duration;
        private System.Threading.Timer _timer;
        private float _volume = 1f;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public bool Looping { get; set; }

        public bool IsPlaying { get; private set; }

        /// <summary>Stops every player (the process is gone).</summary>
        internal static void StopAll()
        {
            MediaPlayer[] players;
            lock (Active) players = Active.ToArray();
            foreach (var player in players) player.Halt();
        }

        internal static string[] Playing()
        {
            lock (Active)
            {
                return Active.Select(p => $"{Path.GetFileName(p._source)}{(p.Looping ? " (looping)" : "")} volume {p._volume:0.##}").ToArray();
            }
        }

        /// <summary>
        /// Both setters do nothing here, so stream type and attributes affect neither the volume
        /// nor the listing in Playing.
        /// </summary>
        public void SetAudioStreamType(Stream streamtype) { }

        public void SetAudioAttributes(AudioAttributes attributes) { }

        public void SetVolume(float leftVolume, float rightVolume) => _volume = Math.Max(leftVolume, rightVolume);

        /// <summary>
        /// The offset and length are ignored and the whole file at the path is measured, where
        /// Android plays only that slice of the descriptor.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            _source = fd.Path;
            _duration = WavDuration(fd.Path);
        }

        public void Prepare()
        {
            if (_source == null) throw new Java.Lang.RuntimeException("setDataSource was not called");
            _handler.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            // Start is accepted in any state, even after Stop or Reset with no new Prepare, where
            // Android's player would go to its error state.
            if (IsPlaying) return;
            IsPlaying = true;
            lock (Active) Active.Add(this);
            _timer = new System.Threading.Timer(_ => _handler.Post(Completed), null, _duration, System.Threading.Timeout.InfiniteTimeSpan);
        }

        public void Stop() => Halt();

        public void Reset()
        {
            Halt();
            _source = null;
        }

        public void Release() => Reset();

        protected override void Dispose(bool disposing)
        {
            Halt();
            base.Dispose(disposing);
        }

        private void Completed()
        {
            if (!IsPlaying) return;
            if (Looping)
            {
                _timer?.Change(_duration > TimeSpan.Zero ? _duration : TimeSpan.FromSeconds(1), System.Threading.Timeout.InfiniteTimeSpan);
                return;
            }

            Halt();
            Completion?.Invoke(this, EventArgs.Empty);
        }

        private void Halt()
        {
            IsPlaying = false;
            _timer?.Dispose();
            _timer = null;
            lock (Active) Active.Remove(this);
        }

        /// <summary>
        /// Durations come only from a WAV header. Any other file, or a read that fails with
        /// IOException, counts as one second, and a data chunk before any fmt chunk gives zero.
        /// </summary>
        private static TimeSpan WavDuration(string path)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                if (new string(reader.ReadChars(4)) != "RIFF") return TimeSpan.FromSeconds(1);
                reader.ReadBytes(8);
                var byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var id = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        var fmt = reader.ReadBytes(size);
                        byteRate = BitConverter.ToInt32(fmt, 8);
                    }
                    else if (id == "data")
                    {
                        // For example, a fmt byte rate of 176400 and a data size of 352800 give 2
                        // seconds.
                        return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : TimeSpan.Zero;
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }
            }
            catch (IOException)
            {
            }

            return TimeSpan.FromSeconds(1);
        }
    }
}
