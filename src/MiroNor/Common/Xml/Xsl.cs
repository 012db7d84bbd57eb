/*
 * Compiles XSLT stylesheets, from text or from assembly resources, and applies them to LINQ to XML
 * nodes. Compiled transforms are cached by stylesheet text and by resolved resource name, so
 * repeated lookups reuse one instance. The transform helpers differ only in the writer they hand
 * to Transform. Transform disposes that writer to flush the output before the result is returned.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Xml
{
    public static class Xsl
    {
        private static readonly ConcurrentDictionary<string, XslCompiledTransform> ResourceTransforms =
            new ConcurrentDictionary<string, XslCompiledTransform>();

        private static readonly ConcurrentDictionary<string, XslCompiledTransform> StringTransforms =
            new ConcurrentDictionary<string, XslCompiledTransform>();

        /// <summary>
        /// Read when a stylesheet is compiled, so a change affects only later compilations, not
        /// transforms already cached.
        /// </summary>
        public static XsltSettings Settings { get; set; } = new XsltSettings(enableDocumentFunction: false, enableScript: false);

        public static XslCompiledTransform FromString(string xsl)
        {
            return StringTransforms.GetOrAdd(xsl, CreateFromString);
        }

        [CanBeNull]
        public static XslCompiledTransform FromResource(Assembly assembly, string xslResourceFile)
        {
            // A name with exactly one dot, such as report.xsl, resolves to
            // AssemblyName.Resources.report.xsl; a name with more dots, such as Views.report.xsl,
            // resolves to AssemblyName.Views.report.xsl.
            var resource = xslResourceFile.Count(ch => ch == '.') == 1
                ? assembly.GetName().Name + ".Resources." + xslResourceFile
                : assembly.GetName().Name + "." + xslResourceFile;

            return ResourceTransforms.GetOrAdd(resource, filename => CreateFromResource(assembly, xslResourceFile));
        }

        [CanBeNull]
        public static XslCompiledTransform CreateFromResource(Assembly assembly, string filename)
        {
            var resource = filename.Count(ch => ch == '.') == 1
                ? assembly.GetName().Name + ".Resources." + filename
                : assembly.GetName().Name + "." + filename;

            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    // Returns null when the assembly has no resource of that name.
                    return null;
                }
                using (var streamReader = new StreamReader(stream))
                {
                    return CreateFromString(streamReader.ReadToEnd());
                }
            }
        }

        public static XslCompiledTransform CreateFromString(string xsl)
        {
            var xmlReader = XmlReader.Create(new StringReader(xsl));
            var result = new XslCompiledTransform();
            // The resolver is used for any xsl:include or xsl:import in the stylesheet.
            result.Load(xmlReader, Settings, new XmlUrlResolver());
            return result;
        }

        public static string TransformToString(XNode xml, XslCompiledTransform xslt)
        {
            var target = new StringBuilder();
            // Uses default writer settings, not the stylesheet's output settings.
            Transform(xml, xslt, XmlWriter.Create(target));
            return target.ToString();
        }

        public static Stream TransformToStream(XNode xml, XslCompiledTransform xslt)
        {
            var memStream = new MemoryStream();
            // Uses the stylesheet's output settings, so xsl:output options such as encoding apply.
            // The position is rewound so the caller can read from the start, and the caller owns
            // the stream.
            Transform(xml, xslt, XmlWriter.Create(memStream, xslt.OutputSettings));
            memStream.Position = 0;
            return memStream;
        }

        public static XDocument TransformToXml(XNode xml, XslCompiledTransform xslt)
        {
            var result = new XDocument();
            Transform(xml, xslt, result.CreateWriter());
            return result;
        }

        private static void Transform(XNode xml, XslCompiledTransform xslt, XmlWriter writer)
        {
            using (writer)
            {
                xslt.Transform(xml.CreateReader(), @writer);
            }
        }
    }
}
