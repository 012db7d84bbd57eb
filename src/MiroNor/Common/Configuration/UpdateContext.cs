/*
 * Batches property changes for one settings type: Set and Reset record them by property name and
 * return the same context for chaining, and Persist hands the batch to the store.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Configuration {
  public sealed class UpdateContext<TAppSettings> {
    private readonly IMutableSettingsStore _settingsStore;
    private readonly ISettingsPersistor _settingsPersistor;
    /// <summary>
    /// Keyed by property name, so setting one property twice keeps only the last value.
    /// </summary>
    private readonly Dictionary<string, object> _updatedValues = new Dictionary<string, object>();

    public UpdateContext(IMutableSettingsStore settingsStore) {
      _settingsStore = settingsStore;
      _settingsPersistor = settingsStore as ISettingsPersistor;
    }

    public UpdateContext<TAppSettings> Set<TVal>(
      Expression<Func<TAppSettings, TVal>> propertyChain,
      TVal newValue) {
      // Only a lambda whose body is a member access, like s => s.Cid, is accepted; a method call
      // or a boxing conversion throws.
      if (!(propertyChain.Body is MemberExpression mbx))
        throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
      var propertyName = mbx.Member.Name;
      _updatedValues[propertyName] = newValue;

      return this;
    }

    public UpdateContext<TAppSettings> Reset<TVal>(
      Expression<Func<TAppSettings, TVal>> propertyChain) {
      if (!(propertyChain.Body is MemberExpression mbx))
        throw new InvalidOperationException("Only direct MemberAcces expressions are supported!");
      var propertyName = mbx.Member.Name;
      // A reset is recorded as a null value for the property.
      _updatedValues[propertyName] = null;

      return this;
    }

    public async Task Persist(CancellationToken cancellation = default) {
      // Update runs before the clear, so the store sees every recorded change and the context then
      // starts an empty batch.
      _settingsStore.Update(typeof(TAppSettings), _updatedValues);

      _updatedValues.Clear();

      // A store that does not also implement ISettingsPersistor only gets the in-memory update.
      if (null == _settingsPersistor)
        return;

      await _settingsPersistor.Persist(typeof(TAppSettings), cancellation);
    }
  }
}
