namespace MiroNor.Common.Device
{
  /// <summary>
  /// Marks device services that are created at start-up.
  /// </summary>
  public interface IInstantiateAtStartup
  {
  }
}
