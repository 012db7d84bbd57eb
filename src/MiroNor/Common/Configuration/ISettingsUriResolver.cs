/*
 * Supplies a logon domain, an optional server and candidate URIs for settings discovery.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration {
  public interface ISettingsUriResolver {
    [NotNull] string LogonDomain { get; }
    [CanBeNull] string Server { get; }
    IEnumerable<Uri> GetUris();
  }
}
