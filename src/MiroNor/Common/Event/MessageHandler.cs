/*
 * Internal delegate that handles a message given its header and an XmlReader over the body.
 */
using System.Xml;

namespace MiroNor.Common.Event
{
    internal delegate void MessageHandler(Header header, XmlReader bodyReader);
}
