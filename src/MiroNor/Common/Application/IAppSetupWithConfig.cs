namespace MiroNor.Common.Application
{
    /// <summary>
    /// A set-up that takes a configuration.
    /// </summary>
    public interface IAppSetupWithConfig<TConfig> : IAppSetup
    {
        /// <summary>
        /// The configuration this set-up takes.
        /// </summary>
        TConfig Config { get; }

        IAppSetupWithConfig<TConfig> WithConfig(TConfig config);
    }
}
