namespace MiroNor.Common.Configuration {
  // There is no similar ISettingsReader, because we want to be able to
  // swap out impl later on when redux is introduced.
  public interface ISettingsStore {
    // This way:
    // 1. redux is an impl hidden detail, not part of impl muscle memory usage,
    // 2. least amount of call site change when increasing complexity of impl.

    // Get - polling
    IObservableValue<TAppSettings> Get<TAppSettings>()
      where TAppSettings: class, IAppSettings, new();
  }
}
