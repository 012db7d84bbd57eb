using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MiroNor.Common.Event
{
    internal sealed partial class RequestChannelClient<TChannel>
    {
        /// <summary>
        /// What ChannelFactory&lt;TChannel&gt;(endpointConfigurationName[, remoteAddress]) did on .NET Framework: read the
        /// endpoint from the application configuration. WCF on .NET reads no configuration, so the name cannot be resolved.
        /// </summary>
        private static ChannelFactory<TChannel> CreateChannelFactory(string endpointConfigurationName, EndpointAddress remoteAddress = null)
        {
            // Both Start overloads that take a configuration name end here, so they always throw.
            throw new PlatformNotSupportedException(
                "WCF on .NET reads no endpoint configuration ('" + endpointConfigurationName + "'); use a Binding and an EndpointAddress.");
        }

        /// <summary>
        /// Starts the request of a message on a channel taken from the pool; the reply is handled in OnRequested,
        /// which also returns the channel. A message past its timeout is dropped.
        /// </summary>
        private void BeginRequest(MessageFactory messageFactory, Usage<TChannel> channel)
        {
            // An expired message is dropped, and disposing the usage gives the channel back.
            if (HasTimedOut(messageFactory))
            {
                channel.Dispose();
                return;
            }

            InvokeOrElseRetrySend(
                () =>
                {
                    // The message version comes from the channel, with the default used when the
                    // channel reports none.
                    var message = messageFactory.Create(channel.Value.GetProperty<MessageVersion>() ?? MessageVersion.Default);
                    AsyncCallback onRequested = result => OnRequested(result, channel, messageFactory);

                    // MaxValue means no per-message timeout, so the binding's own timeout applies.
                    // Otherwise the remaining time is passed: a timeout time of 10:00:05 at
                    // 10:00:02 UTC gives 3 seconds.
                    if (messageFactory.TimeoutTime == DateTime.MaxValue)
                        channel.Value.BeginRequest(message, onRequested, null);
                    else
                        channel.Value.BeginRequest(message, messageFactory.TimeoutTime - DateTime.UtcNow, onRequested, null);
                },
                channel.Dispose,
                messageFactory);
        }
    }
}
