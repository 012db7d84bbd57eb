namespace MiroNor.Common.Device
{
  /// <summary>
  /// The state of the phone.
  /// </summary>
  public enum CallState
  {
    /// <summary>No call.</summary>
    Idle,

    /// <summary>A call is coming in.</summary>
    Ringing,

    /// <summary>A call is going on.</summary>
    Offhook,
  }
}
