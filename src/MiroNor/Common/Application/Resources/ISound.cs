namespace MiroNor.Common.Application.Resources
{
    /// <summary>
    /// A sound that an <see cref="Device.IAudioPlayer"/> can play; each platform defines where it comes from.
    /// </summary>
    public interface ISound
    {
    }
}
