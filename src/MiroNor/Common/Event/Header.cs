/*
 * Models the root element of every event message body: the element's name is the action, and its
 * attributes carry the origin id, the last sequence number and an optional correlation number.
 * Outgoing messages are built by wrapping body content inside that element. Incoming bodies are
 * parsed with StartRead, consumed by the caller, then closed with EndRead.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

namespace MiroNor.Common.Event
{
    internal sealed class Header
    {
        private const string OriginName = "origin";
        private const string LastSequenceName = "last";
        private const string CorrelationName = "correlation";

        private readonly string _action;
        private readonly Guid _origin;
        private readonly int _lastSequence;
        private readonly int? _correlation;

        public Header(string action, Guid origin, int lastSequence, int? correlation)
        {
            _action = action;
            _origin = origin;
            _lastSequence = lastSequence;
            _correlation = correlation;
        }

        public Header(string action, Guid origin, int lastSequence)
        {
            _action = action;
            _origin = origin;
            _lastSequence = lastSequence;
        }

        public string Action => _action;
        public Guid Origin => _origin;
        public int LastSequence => _lastSequence;
        public int? Correlation => _correlation;

        /// <summary>
        /// The body writer appends its output as children of the header element, and the whole
        /// element then becomes the message body through an XmlReader.
        /// </summary>
        public Message CreateMessage(MessageVersion version, Action<XmlWriter> bodyWriter)
        {
            XElement header = ToXElement();
            using (XmlWriter writer = header.CreateWriter())
            {
                bodyWriter(writer);
            }
            XmlReader reader = header.CreateReader();
            return Message.CreateMessage(version, Action, reader);
        }

        public Message CreateMessage(MessageVersion version, XElement content = null)
        {
            XElement header = ToXElement();
            // A null content adds nothing and leaves an empty header element.
            header.Add(content);
            XmlReader reader = header.CreateReader();
            return Message.CreateMessage(version, Action, reader);
        }

        public XElement ToXElement()
        {
            // XElement skips null content, so the correlation attribute appears only when it is
            // set: Header("Poll", id, 5) yields <Poll origin="..." last="5" />.
            XAttribute correlation = _correlation == null ? null : new XAttribute(CorrelationName, _correlation);
            return new XElement(Action,
                new XAttribute(OriginName, _origin),
                new XAttribute(LastSequenceName, _lastSequence),
                correlation);
        }

        /// <summary>
        /// Expects the reader on the header's start tag. It reads the attributes, then
        /// ReadStartElement leaves the reader on the first child for the caller to consume.
        /// </summary>
        public static Header StartRead(XmlReader reader)
        {
            string action = reader.Name;
            reader.MoveToAttribute(OriginName);
            Guid origin = Guid.Parse(reader.ReadContentAsString());
            reader.MoveToAttribute(LastSequenceName);
            int lastSequence = reader.ReadContentAsInt();
            int? correlation = null;
            if (reader.MoveToAttribute(CorrelationName))
                correlation = reader.ReadContentAsInt();
            reader.ReadStartElement();
            return new Header(action, origin, lastSequence, correlation);
        }

        public static void EndRead(XmlReader reader)
        {
            reader.ReadEndElement();
        }

        public static bool IsFault(XmlReader reader)
        {
            // Compares the prefixed name literally, so a fault element that uses another prefix is
            // not detected.
            return reader.Name == "s:Fault";
        }

        public static string ReadFault(XmlReader reader)
        {
            return XElement.Load(reader.ReadSubtree()).ToString();
        }
    }
}
