namespace MiroNor.Common.Application
{
    /// <summary>
    /// Defines an application or module.
    /// </summary>
    public interface IAppDefinition
    {
        /// <summary>
        /// Gets the key that identifies the application (e.g. towards the configuration server).
        /// </summary>
        string ApplicationKey { get; }
    }
}
