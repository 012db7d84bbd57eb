/*
 * Defines two message identities for logging. Message is a value pairing a message type with an id
 * and compares by both. DiagnosticMessage carries the formatted text and id of a diagnostic and
 * always reports the Diagnostic type. Both are data contracts, so they can be serialized.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MiroNor.Common.Annotations;
using System.Runtime.Serialization;

namespace MiroNor.Common.Log
{
    /// <summary>
    /// An empty namespace keeps the serialized element names free of a contract namespace.
    /// </summary>
    [DataContract(Namespace = "")]
    public struct Message : IMessage, IEquatable<Message>
    {
        [DataMember] private readonly MessageType _type;
        [DataMember] private readonly int _id;

        public Message(MessageType type, int id)
        {
            _type = type;
            _id = id;
        }

        public int Id => _id;

        public MessageType Type => _type;

        // factory methods for commonly used messages
        public static Message Error(int id) => new Message(MessageType.Error, id);
        public static Message Event(int id) => new Message(MessageType.Event, id);
        public static Message Warning(int id) => new Message(MessageType.Warning, id);

        public static bool operator ==(Message c1, Message c2) => c1.Equals(c2);

        public static bool operator !=(Message c1, Message c2) => !c1.Equals(c2);
        /// <summary>
        /// Equal only when both type and id match; Error(5) and Warning(5) differ.
        /// </summary>
        public bool Equals(Message other) => _type == other._type && _id == other._id;

        /// <summary>
        /// Returns false for null and for any boxed value that is not a Message.
        /// </summary>
        public override bool Equals(object obj) => obj is Message ? Equals((Message) obj) : false;

        /// <summary>
        /// Mixes the type hash with the id, so the same id under different types usually hashes
        /// differently.
        /// </summary>
        public override int GetHashCode() => (_type.GetHashCode() * 397) ^ _id;

        public override string ToString()
        {
            return $"{Type}({Id})";
        }
    }



    [DataContract(Namespace = "")]
    public class DiagnosticMessage : IMessage
    {
        [DataMember]
        public string FormattedMessage { get; set; }

        [DataMember]
        public int Id { get; set; }

        public MessageType Type => MessageType.Diagnostic;
    }
}
