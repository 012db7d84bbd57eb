/*
 * Converts sequenced events to and from an Events element that holds one Event child per event.
 * Each child carries a sequence attribute, with the event's data contract members written directly
 * inside it. Writing logs and skips events that fail to serialize. Reading turns each child into a
 * SequencedEvent and keeps deserialization failures as error results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MiroNor.Common.Log;

namespace MiroNor.Common.Event
{
    internal static class SequencedEventCollection
    {
        private const string CollectionName = "Events";
        private const string EventName = "Event";
        private const string SequenceName = "sequence";

        public static XElement ToXElement(this IEnumerable<SequencedEvent> events, ILogContext log)
        {
            return ToXElement(events, null, log);
        }

        public static XElement ToXElement(this IEnumerable<SequencedEvent> events, Action<SequencedEvent> onWrite, ILogContext log)
        {
            var list = new XElement(CollectionName);
            foreach (var sequencedEvent in events)
            {
                // onWrite runs before serialization, so it also sees events that then fail and are
                // left out.
                onWrite?.Invoke(sequencedEvent);
                Write(sequencedEvent, list, log);
            }
            return list;
        }

        private static void Write(SequencedEvent seqEv, XElement list, ILogContext log)
        {
            // The last child is remembered so that, if serialization throws partway, the partly
            // written Event element can be removed and the list stays well formed.
            XNode lastNode = list.LastNode;
            try
            {
                using (XmlWriter writer = list.CreateWriter())
                {
                    Write(seqEv, writer);
                }
            }
            catch (Exception ex)
            {
                Logging.WarnSerializationException(log, ex);
                XNode nowLastNode = list.LastNode;
                if (nowLastNode != lastNode)
                    nowLastNode.Remove();
            }
        }

        private static void Write(SequencedEvent seqEv, XmlWriter writer)
        {
            writer.WriteStartElement(EventName);
            writer.WriteStartAttribute(SequenceName);
            writer.WriteValue(seqEv.Sequence);
            writer.WriteEndAttribute();
            // Only the contract's members are written, with no serializer root, so reading must
            // skip the object name check.
            seqEv.Event.Value.SerializeContent(writer);
            writer.WriteEndElement();
        }

        public static IEnumerable<SequencedEvent> GetSequencedEvents(this XElement content)
        {
            if (content == null)
                return Enumerable.Empty<SequencedEvent>();
            // The result is deferred, so children are parsed again on each enumeration.
            return content.Elements().Select(TryReadSequencedEvent).Where(sequencedEvent => sequencedEvent != null);
        }

        private static SequencedEvent TryReadSequencedEvent(XNode node)
        {
            using (XmlReader reader = node.CreateReader())
            {
                reader.Read();
                reader.MoveToAttribute(SequenceName);
                int sequence = reader.ReadContentAsInt();
                try
                {
                    // verifyObjectName is false because the current element is the Event wrapper
                    // written by Write, not a serializer root. A malformed sequence attribute
                    // still throws, since it is read outside the try.
                    var result = Const.Deserialize<Event>(reader, verifyObjectName: false);
                    return new SequencedEvent(sequence, result);
                }
                catch (Exception ex)
                {
                    return new SequencedEvent(sequence, ex);
                }
            }
        }
    }
}
