namespace MiroNor.Common.Application
{
    /// <summary>
    /// The version of the running application.
    /// </summary>
    public interface IAppVersion
    {
        /// <summary>
        /// The running application's version, as text.
        /// </summary>
        string Version { get; }
    }
}
