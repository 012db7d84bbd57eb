namespace MiroNor.Common.Application
{
    /// <summary>
    /// A set-up that extends another one.
    /// </summary>
    public interface IAppSetupBasedOnAnotherSetup : IAppSetup
    {
        /// <summary>
        /// The set-up that this one extends.
        /// </summary>
        IAppSetup BasedOn { get; }
    }
}
