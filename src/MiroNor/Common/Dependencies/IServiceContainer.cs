namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// A service locator that services can be registered with.
    /// </summary>
    public interface IServiceContainer : IServiceLocator, IServiceContainerBuilder
    {
    }
}
