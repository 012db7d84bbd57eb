/*
 * Checks the Xsl helper. A stylesheet compiled from a string is cached per text and can turn an
 * XDocument into a string, an XDocument or a stream. Invalid or missing stylesheets are reported
 * by an exception or null.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Xsl;
using MiroNor.Common.Xml;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class XslTests
    {
        private const string Stylesheet =
            "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
            "<xsl:output method='xml' omit-xml-declaration='yes'/>" +
            "<xsl:template match='/users'><names><xsl:for-each select='user'><n><xsl:value-of select='@name'/></n></xsl:for-each></names></xsl:template>" +
            "</xsl:stylesheet>";

        [Fact]
        public void StylesheetTransformsXml()
        {
            var xslt = Xsl.FromString(Stylesheet);
            var users = XDocument.Parse("<users><user name='a'/><user name='b'/></users>");

            // Asking again with the same text returns the same compiled instance.
            Assert.Same(xslt, Xsl.FromString(Stylesheet));
            // Only the ending of the string result is checked, whereas the stream result must
            // match exactly.
            Assert.EndsWith("<names><n>a</n><n>b</n></names>", Xsl.TransformToString(users, xslt));
            Assert.True(XNode.DeepEquals(XElement.Parse("<names><n>a</n><n>b</n></names>"), Xsl.TransformToXml(users, xslt).Root));
            Assert.Equal("<names><n>a</n><n>b</n></names>", new StreamReader(Xsl.TransformToStream(users, xslt)).ReadToEnd());
        }

        [Fact]
        public void InvalidOrMissingStylesheetIsReported()
        {
            // CreateFromString throws XsltException for non-stylesheet XML, while FromResource
            // returns null for a missing resource.
            Assert.ThrowsAny<XsltException>(() => Xsl.CreateFromString("<notAStylesheet/>"));
            Assert.Null(Xsl.FromResource(typeof(Xsl).Assembly, "missing.xsl"));
        }
    }
}
