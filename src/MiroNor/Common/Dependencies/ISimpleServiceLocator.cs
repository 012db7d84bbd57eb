namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// A service locator that is filled by registering instances and factories (see <see cref="SimpleServiceLocator"/>).
    /// </summary>
    public interface ISimpleServiceLocator : IServiceLocator
    {
    }
}
