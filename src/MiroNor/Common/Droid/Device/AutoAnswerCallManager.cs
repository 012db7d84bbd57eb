/*
 * Keeps a set of phone numbers whose incoming calls are answered automatically, each with its own
 * delay and speaker choice, on top of an ICallManager. TryAdd stores entries and subscribes to the
 * call manager's state events once the set is non-empty. TryRemove unsubscribes when the set
 * becomes empty, so the call manager is listened to only while there is something to answer. On
 * each ringing event, the first participant found in the set is used, with the "*" entry as a
 * fallback, and the call is answered after that entry's delay.
 */
using Android.OS;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MiroNor.Common.Droid.Device
{
  public class AutoAnswerCallManager : IAutoAnswerCallManager
  {
    #region Fields
    /// <summary>
    /// Keyed by phone number exactly as given. The key "*" matches any caller that has no entry of
    /// its own.
    /// </summary>
    private readonly ConcurrentDictionary<string, CallNumberMetadata> _autoAnswerNumbers;
    private readonly ICallManager _callManager;
    #endregion

    #region Properties
    public bool SupportsAutoAnswers => SupportsAutomaticAnswers();
    #endregion

    #region Events
    /// <summary>
    /// Non-null only while subscribed to the call manager. TryAdd and TryRemove both test it, so
    /// the handler is never attached twice and is detached only once.
    /// </summary>
    private event Action<ICallInfo> CallInfoAction;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="AutoAnswerCallManager"/> class.
    /// </summary>
    /// <param name="callManager">The call manager.</param>
    /// <exception cref="ArgumentNullException">callManager</exception>
    public AutoAnswerCallManager([NotNull] ICallManager callManager)
    {
      _callManager = callManager ?? throw new ArgumentNullException(nameof(callManager));
      _autoAnswerNumbers = new ConcurrentDictionary<string, CallNumberMetadata>();
    }
    #endregion

    #region Methods
    public Task<bool> TryAdd([NotNull] IEnumerable<string> phoneNumbers, TimeSpan delay = new TimeSpan(), bool onSpeaker = false)
    {
      if (phoneNumbers == null) return Task.FromException<bool>(new ArgumentNullException(nameof(phoneNumbers)));
      // On unsupported OS versions nothing is stored and the result is false.
      if (!SupportsAutoAnswers) return TaskEx.False;

      foreach (string number in phoneNumbers)
      {
        // Indexer assignment overwrites, so adding a number again replaces its delay and speaker
        // settings.
        _autoAnswerNumbers[number] = new CallNumberMetadata { Number = number, AutoAnswerDelay = delay, AutoAnswerOnSpeaker = onSpeaker };
      }

      if (CallInfoAction == null && _autoAnswerNumbers.Count > 0)
      {
        CallInfoAction = OnCallStateChanged;
        _callManager.CallStateChanged += CallInfoAction;
      }

      return TaskEx.True;
    }

    public Task<bool> TryRemove([NotNull] IEnumerable<string> phoneNumbers)
    {
      if (phoneNumbers == null) return Task.FromException<bool>(new ArgumentNullException(nameof(phoneNumbers)));
      foreach (string number in phoneNumbers)
      {
        _autoAnswerNumbers.TryRemove(number, out _);
      }
      if (_autoAnswerNumbers.Count == 0 && CallInfoAction != null)
      {
        // ReSharper disable once DelegateSubtraction
        _callManager.CallStateChanged -= CallInfoAction;
        // ReSharper disable once DelegateSubtraction
        CallInfoAction -= OnCallStateChanged;
      }
      return TaskEx.True;
    }

    public Task<bool> TryGetAnswerNumbers(out IEnumerable<string> phoneNumbers)
    {
      phoneNumbers = _autoAnswerNumbers.Keys.ToList();
      return TaskEx.True;
    }

    private bool SupportsAutomaticAnswers() => Build.VERSION.SdkInt >= BuildVersionCodes.O || Build.VERSION.SdkInt == BuildVersionCodes.Kitkat;

    private void OnCallStateChanged(ICallInfo callInfo)
    {
      if (callInfo.State != CallState.Ringing) return;

      CallNumberMetadata callNumberMetadata = null;
      // FirstOrDefault is used only for its side effect: TryGetValue writes the out variable for
      // each participant, and the scan stops at the first hit, which leaves that entry in place.
      // If no participant matches, the last lookup leaves it null. With participants ["A","B"] and
      // only "B" stored, the result is B's metadata.
      callInfo.Participants?.FirstOrDefault(p => _autoAnswerNumbers.TryGetValue(p, out callNumberMetadata));
      if (callNumberMetadata == null)
      {
        _autoAnswerNumbers.TryGetValue("*", out callNumberMetadata);
      }

      if (callNumberMetadata != null)
      {
        // Neither the answer task nor its continuation is awaited, so a failed answer is not
        // reported to anyone.
        Task.Delay(callNumberMetadata.AutoAnswerDelay)
            .ContinueWith(tr => { _callManager.TryAnswerRingingCall(callNumberMetadata.AutoAnswerOnSpeaker).ContinueWith(tr2 => { }); });
      }
    }
    #endregion

    #region Nested Types
    private class CallNumberMetadata
    {
      #region Properties
      public string Number { get; set; }
      public TimeSpan AutoAnswerDelay { get; set; }
      public bool AutoAnswerOnSpeaker { get; set; }
      #endregion
    }
    #endregion
  }
}
