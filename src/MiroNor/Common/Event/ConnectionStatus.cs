/*
 * Immutable snapshot of a WCF CommunicationState paired with the last error seen. Each change
 * produces a new instance, and value equality lets callers tell whether a status update actually
 * changed anything.
 */
using System;
using System.ServiceModel;

namespace MiroNor.Common.Event
{
    public sealed class ConnectionStatus : IEquatable<ConnectionStatus>
    {
        private readonly CommunicationState _state;
        private readonly Exception _lastError;

        public ConnectionStatus(CommunicationState state, Exception lastError = null)
        {
            // Rejects integers cast to CommunicationState that match no member, such as
            // (CommunicationState)42.
            if (!Enum.IsDefined(typeof(CommunicationState), state))
                throw new ArgumentOutOfRangeException(nameof(state), "state is not a valid CommunicationState");
            _state = state;
            _lastError = lastError;
        }

        public static ConnectionStatus Faulted(Exception lastError)
        {
            if (lastError == null)
                throw new ArgumentNullException(nameof(lastError));
            return new ConnectionStatus(CommunicationState.Faulted, lastError);
        }

        public CommunicationState State => _state;
        public Exception LastError => _lastError;

        /// <summary>
        /// The last error survives state changes, so a Faulted status moved to Opened still carries
        /// its exception. An unchanged state returns this same instance.
        /// </summary>
        public ConnectionStatus ChangeState(CommunicationState state)
        {
            if (state == _state)
                return this;
            return new ConnectionStatus(state, _lastError);
        }

        public override bool Equals(object obj) => Equals(obj as ConnectionStatus);

        public bool Equals(ConnectionStatus other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (ReferenceEquals(other, null)) return false;
            return Equals(other._state, _state) && Equals(other._lastError, _lastError);
        }
    }
}
