using System;

namespace MiroNor.Common.Configuration {
  [Flags]
  public enum SettingsType {
    /// <summary>
    /// Starts at 1 rather than 0, so HasFlag(Unauthenticated) is not always true.
    /// </summary>
    Unauthenticated = 0b0001,
    Authenticated = 0b0010,

    Client = 0b0100,
    Backend = 0b1000,

    /// <summary>
    /// Each combination is one audience bit plus one side bit, e.g. 0b0010 | 0b0100.
    /// </summary>
    AuthenticatedClient = 0b0110,
    UnauthenticatedClient = 0b0101,

    AuthenticatedBackend = 0b1010,
    UnauthenticatedBackend = 0b1001,

    // The audiences the settings classes name: where each is loaded, in the flags above.
    Application = UnauthenticatedBackend | Authenticated,
    Authentication = UnauthenticatedClient | Authenticated,
    Logics = AuthenticatedClient,
    ApplicationSettings = AuthenticatedClient
  }
}
