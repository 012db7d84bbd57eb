/*
 * Turns Android phone-state broadcasts into CallStateChanged events and answers a ringing call on
 * request. The receiver is registered with the context when the first handler is added and
 * unregistered when the last one is removed. Dispose also unregisters it if handlers remain.
 * Answering goes through TelecomManager on API 26 and later, or through a simulated headset-button
 * press on earlier versions. A background task then polls the telephony state until the call is
 * off hook and can optionally switch audio to the speaker.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Telecom;
using Android.Telephony;
using Android.Views;
using AndroidX.Core.Content;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using System;
using System.Threading.Tasks;
using CallState = MiroNor.Common.Device.CallState;

namespace MiroNor.Common.Droid.Device
{
  /// <summary>
  /// Represents a manager for observing phone calls, or answering them programmatically.
  /// </summary>
  public class CallManager : BroadcastReceiver, ICallManager
  {
    #region Fields
    private const string IntentActionPhoneState = "android.intent.action.PHONE_STATE";
    /// <summary>
    /// Also caps the polling in WaitForAnswered. Because the loop checks a post-increment, both
    /// loops run at most six times.
    /// </summary>
    private const int MaxAttemptsToSetSpeakerOn = 5;

    private readonly Context _context;
    private readonly IBackgroundThread _backgroundThread;
    private readonly TelephonyManager _telephonyService;

    private readonly Lazy<IntentFilter> _intentFilter = new(() => new IntentFilter(IntentActionPhoneState));
    #endregion

    #region Events
    private event Action<ICallInfo> _callStateChanged;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="CallManager"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="backgroundThread">The background thread.</param>
    /// <exception cref="ArgumentNullException">context</exception>
    public CallManager([NotNull] Context context, [NotNull] IBackgroundThread backgroundThread)
    {
      _context = context ?? throw new ArgumentNullException(nameof(context));
      _backgroundThread = backgroundThread ?? throw new ArgumentNullException(nameof(backgroundThread));
      _telephonyService = (TelephonyManager) context.GetSystemService(Context.TelephonyService);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Any unrecognised or null state string maps to Idle.
    /// </summary>
    private CallState GetCallState(string state)
    {
      if (string.Equals(state, TelephonyManager.ExtraStateOffhook)) return CallState.Offhook;
      if (string.Equals(state, TelephonyManager.ExtraStateRinging)) return CallState.Ringing;
      return CallState.Idle;
    }

    public async Task<bool> TryAnswerRingingCall(bool onSpeaker)
    {
      if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
      {
        if (!(_context.GetSystemService(Context.TelecomService) is TelecomManager telecomManager)) return false;
        telecomManager.AcceptRingingCall();
      }
      else
      {
        // Both broadcasts are sent with this permission, so only receivers that hold it get the
        // key events.
        string permission = "android.permission.CALL_PRIVILEGED";

#pragma warning disable 618
        Intent downIntent = new Intent(Intent.ActionMediaButton);
        // A down event followed by an up event makes one complete press of the headset hook key.
        downIntent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Down, Keycode.HeadsetHook));
        _context.SendOrderedBroadcast(downIntent, permission);

        Intent upIntent = new Intent(Intent.ActionMediaButton);
        upIntent.PutExtra(Intent.ExtraKeyEvent, new KeyEvent(KeyEventActions.Up, Keycode.HeadsetHook));
        _context.SendOrderedBroadcast(upIntent, permission);
#pragma warning restore 618
      }

      // Runs after the answer request returns without any confirmation that it succeeded, so the
      // result depends on the polled call state.
      return await _backgroundThread.Run(async () =>
      {
        if (!await WaitForAnswered()) return false;
        if (!onSpeaker) return true;
        return await SetSpeakerOn();
      });
    }

    public event Action<ICallInfo> CallStateChanged
    {
      add
      {
        // Registering only for the first handler means the receiver is registered once, however
        // many handlers are attached.
        if (_callStateChanged == null)
        {
          _context.RegisterReceiver(this, _intentFilter.Value);
        }

        _callStateChanged += value;
      }
      remove
      {
        _callStateChanged -= value;

        // Unregisters once the last handler is gone, mirroring the add accessor.
        if (_callStateChanged == null)
        {
          _context.UnregisterReceiver(this);
        }
      }
    }

    public override void OnReceive(Context context, Intent intent)
    {
      string stateString = intent.GetStringExtra(TelephonyManager.ExtraState);
      CallState state = GetCallState(stateString);

      // Without call-log permission the event carries only the state. With the permission, a
      // broadcast that has no incoming number raises no event at all.
      if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ReadCallLog) != global::Android.Content.PM.Permission.Granted)
      {
        _callStateChanged?.Invoke(new CallInfo(state));
        return;
      }

      string phoneNumber = intent.GetStringExtra(TelephonyManager.ExtraIncomingNumber);
      if (string.IsNullOrWhiteSpace(phoneNumber)) return;
      _callStateChanged?.Invoke(new CallInfo(state, phoneNumber));
    }

    public new void Dispose()
    {
      // Attached handlers mean the receiver is still registered. Errors while unregistering are
      // swallowed so the rest of the cleanup still runs.
      if (_callStateChanged != null)
      {
        try { _context?.UnregisterReceiver(this); }
        catch { /* NOOP */ }
      }

      if (_intentFilter.IsValueCreated)
      {
        _intentFilter.Value.Dispose();
      }

      _telephonyService?.Dispose();
      base.Dispose();
    }

    /// <summary>
    /// Checks once per second. Idle means the call ended or was never answered, so it returns
    /// false. Offhook means the call was answered, so it returns true. After six checks with the
    /// phone still ringing it returns true anyway, and the caller goes on to the speaker step.
    /// </summary>
    private async Task<bool> WaitForAnswered()
    {
      int attempts = 0;
      do
      {
        await Task.Delay(TimeSpan.FromSeconds(1));
        if (_telephonyService.CallState == Android.Telephony.CallState.Idle) return false;
        if (_telephonyService.CallState == Android.Telephony.CallState.Offhook) return true;
      }
      while (attempts++ < MaxAttemptsToSetSpeakerOn);
      return true;
    }

    private async Task<bool> SetSpeakerOn()
    {
      int attempts = 0;
      AudioManager audioManager = (AudioManager) _context.GetSystemService(Context.AudioService);
      do
      {
#pragma warning disable 618
        // Sets in-call mode before turning on the speaker and raising voice-call volume to its
        // maximum with the system volume UI shown. The loop retries every second until
        // SpeakerphoneOn reads back true, and returns false after six tries.
        audioManager.Mode = Mode.InCall;
#pragma warning restore 618
        audioManager.SpeakerphoneOn = true;
        audioManager.SetStreamVolume(Stream.VoiceCall, audioManager.GetStreamMaxVolume(Stream.VoiceCall), VolumeNotificationFlags.ShowUi);
        if (audioManager.SpeakerphoneOn) return true;
        await Task.Delay(TimeSpan.FromSeconds(1));
      }
      while (attempts++ < MaxAttemptsToSetSpeakerOn);
      return false;
    }
    #endregion
  }
}
