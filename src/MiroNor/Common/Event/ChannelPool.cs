/*
 * Creates WCF channels from one ChannelFactory, opens each one asynchronously and hands it to the
 * caller wrapped in a Usage, whose callback returns it to the pool for destruction. A shared
 * ConnectionStatus follows factory and channel state and raises OnConnectionStatusChanged when it
 * changes. The outstanding-channel counter and the disposed flag together decide when the factory
 * is destroyed. That happens only after Dispose, either in Dispose itself or in the Return that
 * brings the count to zero.
 */
using System;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

using MiroNor.Common.Net;

namespace MiroNor.Common.Event {
    internal sealed class ChannelPool<TChannel> : IDisposable {
        public delegate void ChannelAction(Usage<TChannel> channel);

        private readonly ChannelFactory<TChannel> _channelFactory;
        private int _outstandingChannels = 0;
        private readonly Flag _isDisposed = new Flag();

        public event Action OnConnectionStatusChanged = () => { };
        private ConnectionStatus _connStat = new ConnectionStatus(CommunicationState.Created, null);
        public ConnectionStatus ConnectionStatus {
            get { return Volatile.Read(ref _connStat); }
        }

        /// <summary>
        /// Object.Equals compares the two items of the update result, and the event fires only when
        /// they differ, so setting Opened again on each new channel raises nothing.
        /// </summary>
        private void ChangeStatus(Func<ConnectionStatus, ConnectionStatus> change) {
            var result = Volatile.Update(ref _connStat, change);
            if (!Object.Equals(result.Item1, result.Item2)) {
                OnConnectionStatusChanged();
            }
        }

        public ChannelPool() { }

        public ChannelPool(ChannelFactory<TChannel> channelFactory) {
            if (channelFactory == null)
                throw new ArgumentNullException("channelFactory");

            _channelFactory = channelFactory;
        }

        /// <summary>
        /// The status becomes Opening here, and Faulted if BeginOpen throws or if EndOpen or
        /// onFactoryOpened throws in the callback. It becomes Opened only when a channel opens in
        /// Take.
        /// </summary>
        public void OpenFactory(Action onFactoryOpened) {
            ChangeStatus(status => status.ChangeState(CommunicationState.Opening));
            try {
                _channelFactory.BeginOpen(result => {
                    try {
                        _channelFactory.EndOpen(result);
                        if (onFactoryOpened != null) {
                            onFactoryOpened();
                        }
                    } catch (Exception e) {
                        ChangeStatus(_ => ConnectionStatus.Faulted(e));
                    }
                }, null);
            } catch (Exception e) {
                ChangeStatus(_ => ConnectionStatus.Faulted(e));
            }
        }

        public bool CanCreateChannel {
            get {
                return !_isDisposed && WcfChannel.IsValid(_channelFactory);
            }
        }

        /// <summary>
        /// Handed to each Usage as its release callback. The decrement must come before
        /// DestroyChannelFactoryIfComplete so that a disposed pool sees the count reach zero.
        /// </summary>
        private void Return(TChannel channel) {
            WcfChannel.Destroy(channel as IChannel);
            Interlocked.Decrement(ref _outstandingChannels);

            DestroyChannelFactoryIfComplete();
        }

        /// <summary>
        /// noChannelAction runs synchronously when no channel can be created or creation throws, or
        /// from the open callback when opening fails. Otherwise channelAction runs from that
        /// callback, possibly on another thread.
        /// </summary>
        public void Take(ChannelAction channelAction, Action noChannelAction) {
            if (!this.CanCreateChannel) {
                noChannelAction();
                return;
            }

            try {
                var channel = _channelFactory.CreateChannel();

                ((IChannel) channel).BeginOpen(result => {
                    try {
                        ((IChannel) channel).EndOpen(result);
                        ChangeStatus(status => status.ChangeState(CommunicationState.Opened));
                    } catch (Exception e) {
                        noChannelAction();
                        ChangeStatus(b => ConnectionStatus.Faulted(e));
                        return;
                    }

                    // Counted only after a successful open, so a failed open never holds back
                    // destruction of the factory.
                    Interlocked.Increment(ref _outstandingChannels);

                    var usage = new Usage<TChannel>(channel, Return);
                    channelAction(usage);
                }, null);
            } catch (Exception e) {
                noChannelAction();
                ChangeStatus(b => ConnectionStatus.Faulted(e));
            }
        }

        public void Dispose() {
            if (!_isDisposed.TrySet())
                return;

            // If channels are still outstanding, the factory survives this call and the last
            // Return destroys it.
            ChangeStatus(stat => stat.ChangeState(CommunicationState.Closed));
            DestroyChannelFactoryIfComplete();
        }

        private void DestroyChannelFactoryIfComplete() {
            if (_isDisposed && Volatile.Read(ref _outstandingChannels) <= 0) {
                WcfChannel.Destroy(_channelFactory);
            }
        }
    }
}
