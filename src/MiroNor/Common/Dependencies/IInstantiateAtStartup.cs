namespace MiroNor.Common.Dependencies
{
    /// <summary>
    /// Marks services that are created at start-up (see <see cref="StartupExtensions.InstantiateDependenciesAtStartup"/>).
    /// </summary>
    public interface IInstantiateAtStartup
    {
    }
}
