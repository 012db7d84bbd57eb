using System;

namespace MiroNor.Common.Device
{
  /// <summary>
  /// A setting that allows or forbids an action, and whether the user may change it.
  /// </summary>
  [Flags]
  public enum ActionPreference
  {
    /// <summary>The action is allowed.</summary>
    On = 1,

    /// <summary>The action is not allowed.</summary>
    Off = 2,

    /// <summary>The value was chosen by the user.</summary>
    UserPreference = 4,

    /// <summary>The value cannot be changed.</summary>
    Disabled = 8,

    /// <summary>Always allowed.</summary>
    OnDisabled = On | Disabled,

    /// <summary>Never allowed.</summary>
    Deny = Off | Disabled,
  }
}
