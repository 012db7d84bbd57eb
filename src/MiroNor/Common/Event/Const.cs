/*
 * Holds the action names, limits and timings shared by the event messaging code. It also provides
 * DataContractSerializer helpers that write event bodies and read them back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MiroNor.Common.Event
{
    /// <summary>
    ///     Constants for message paths and actions for two-way events.
    /// </summary>
    internal static class Const
    {
        public const string RegisterAction = "Register";
        public const string DeregisterAction = "Deregister";
        public const string SendEventAction = "SendEvent";
        public const string PollAction = "Poll";
        public const string WelcomeAction = "Welcome";
        public const string OnEventAction = "OnEvent";
        public const string DisconnectAction = "Disconnect";
        public const string NullAction = "Null";
        public const int MaxEventsPerMessage = 20;

        public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan ClientTimeout = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan ChannelFailureRetryTimeout = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Writes only the object's members into the writer's current element, with no wrapping
        /// root element, so the caller must open and close the enclosing element itself.
        /// </summary>
        public static void SerializeContent<T>(this T obj, XmlWriter writer)
        {
            Serializer<T>().WriteObjectContent(writer, obj);
        }

        public static void Serialize<T>(this T obj, XmlWriter writer)
        {
            Serializer<T>().WriteObject(writer, obj);
        }

        public static void Serialize<T>(this T obj, Stream stream)
        {
            Serializer<T>().WriteObject(stream, obj);
        }

        /// <summary>
        /// Pass verifyObjectName false when the current element is a caller-defined wrapper rather
        /// than a root element written by the serializer.
        /// </summary>
        public static T Deserialize<T>(XmlReader reader, bool verifyObjectName = true)
        {
            return (T) Serializer<T>().ReadObject(reader, verifyObjectName);
        }

        public static T Deserialize<T>(Stream reader)
        {
            return (T)Serializer<T>().ReadObject(reader);
        }

        /// <summary>
        /// A new DataContractSerializer is built on every call, so each helper pays the
        /// construction cost per object.
        /// </summary>
        public static XmlObjectSerializer Serializer<T>()
        {
            return new DataContractSerializer(typeof (T));
        }
    }
}
