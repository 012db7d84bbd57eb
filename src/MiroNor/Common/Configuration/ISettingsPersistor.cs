/*
 * Persists settings, either all of them or only one given settings type, and exposes a HasChanges
 * flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration {
  public interface ISettingsPersistor {
    bool HasChanges { get; }
    Task Persist(CancellationToken cancellation = default);
    Task Persist([NotNull] Type type, CancellationToken cancellation = default);
  }
}
