/*
 * Lifetime strategy that creates, checks and destroys WCF channels from one ChannelFactory.
 * CreateNew opens each channel before running the optional onCreate callback; IsValid drops a
 * channel after timeout or communication errors or when its state is no longer usable; Destroy and
 * Dispose hand the channel or the factory to WcfChannel.Destroy. The constructors that take an
 * endpoint configuration name always throw, because CreateChannelFactory throws
 * PlatformNotSupportedException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using MiroNor.Common.Annotations;
using MiroNor.Common.Proxy;

namespace MiroNor.Common.Net
{
  public class WcfChannelLifetime<TServiceContract> : ILifetimeStrategy<TServiceContract>, IDisposable where TServiceContract : class
  {
    private readonly Action<TServiceContract> _onCreate;
    private readonly ChannelFactory<TServiceContract> _channelFactory;

    public WcfChannelLifetime(
      [NotNull] ChannelFactory<TServiceContract> channelFactory,
      [CanBeNull] Action<TServiceContract> onCreate = null)
    {
      _channelFactory = channelFactory ?? throw new ArgumentNullException(nameof(channelFactory));
      _onCreate = onCreate;
    }

    public WcfChannelLifetime(
      [NotNull] string endpointConfigurationName,
      [CanBeNull] Action<TServiceContract> onCreate = null)
      : this(CreateChannelFactory(endpointConfigurationName), onCreate)
    {
    }

    public WcfChannelLifetime(
      [NotNull] string endpointConfigurationName,
      [NotNull] EndpointAddress address,
      [CanBeNull] Action<TServiceContract> onCreate = null)
      : this(CreateChannelFactory(endpointConfigurationName), onCreate)
    {
    }

    public WcfChannelLifetime(
      [NotNull] Binding binding,
      [NotNull] EndpointAddress address,
      [CanBeNull] Action<TServiceContract> onCreate = null)
      : this(new ChannelFactory<TServiceContract>(binding, address), onCreate)
    {
    }

    // ChannelFactory<T>(endpointConfigurationName[, address]) read the endpoint from the application configuration on
    // .NET Framework; WCF on .NET reads no configuration, so a name cannot be resolved there.
    private static ChannelFactory<TServiceContract> CreateChannelFactory(string endpointConfigurationName)
    {
      throw new PlatformNotSupportedException(
        $"WCF on .NET reads no endpoint configuration ('{endpointConfigurationName}'); use a Binding and an EndpointAddress.");
    }

    public TServiceContract CreateNew()
    {
      // The channel is opened synchronously here, so onCreate receives an open channel and an Open
      // failure propagates to the caller.
      var channel = _channelFactory.CreateChannel();
      ((ICommunicationObject) channel).Open();

      if (_onCreate != null)
        _onCreate(channel);

      return channel;
    }

    public bool IsValid(TServiceContract service, Exception exception)
    {
      // Subclasses count too: FaultException derives from CommunicationException, so a service
      // fault also retires the channel.
      if (exception is TimeoutException ||
          exception is CommunicationException)
      {
        return false;
      }

      return WcfChannel.IsValid(service as ICommunicationObject);
    }

    public void Destroy(TServiceContract service)
    {
      WcfChannel.Destroy(service as ICommunicationObject);
    }

    public void Dispose()
    {
      // Closes the factory shared by every channel created from it.
      WcfChannel.Destroy(_channelFactory);
    }
  }
}
