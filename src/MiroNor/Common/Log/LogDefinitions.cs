/*
 * Holds one module's logging definitions: a module name, an id range, an optional "extends" name
 * and a list of log items (errors, warnings, events and diagnostics). These are read from and
 * written to a "logging" XML element. Parse builds each item from its child element's name and
 * keeps the source element. GetOrCreateXml returns that element until Clear or AddItems drops it;
 * after that it rebuilds XML from the items. TryLoadForModule first looks for an XML file beside
 * the module path. It then looks in embedded "Logging.xml" resources of assemblies named after the
 * module, shortening the name one dotted section at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiroNor.Common.Annotations;
using System.Xml.Linq;
using System.IO;
using MiroNor.Common.Extensions;
using MiroNor.Common.Text;

namespace MiroNor.Common.Log
{
    public sealed class LogDefinitions
    {
        /// <summary>
        /// Item list exposed read-only through Items; only Parse, Clear and AddItems change it.
        /// </summary>
        [NotNull] private readonly List<LogItem> _items = new List<LogItem>();

        /// <summary>
        /// Element this instance was parsed from, returned as-is by GetOrCreateXml. Any change to
        /// the items sets it to null so that stale XML is not returned in place of the new content.
        /// </summary>
        [CanBeNull]
        private XElement _sourceXml;

        public string Module { get; }

        /// <summary>
        /// Parse stores -1 here and in LastId when the attribute is missing.
        /// </summary>
        public int FirstId { get; }

        public int LastId { get; }

        public string Extends { get; }

        public IReadOnlyList<LogItem> Items => _items;

        public LogDefinitions(string module, int firstId, int lastId, string extends)
        {
            Module = module;
            FirstId = firstId;
            LastId = lastId;
            Extends = extends;
        }

        /// <summary>
        /// Drops the cached source XML together with the items, so the next GetOrCreateXml builds
        /// an element holding only the header attributes.
        /// </summary>
        public void Clear()
        {
            _sourceXml = null;
            _items.Clear();
        }

        /// <summary>
        /// Appends without checking ids or duplicates, and invalidates the cached XML so the added
        /// items appear in the next GetOrCreateXml.
        /// </summary>
        public void AddItems(IEnumerable<LogItem> items)
        {
            _sourceXml = null;
            _items.AddRange(items);
        }

        /// <summary>
        /// Returns the parsed source element when one is cached. Otherwise it builds a new element
        /// on every call from the header properties and each item's Serialize output, in list
        /// order; the built element is not stored.
        /// </summary>
        public XElement GetOrCreateXml()
        {
            if (_sourceXml != null)
                return _sourceXml;

            var res = new XElement("logging");
            res.SetAttributeValue("module", Module);
            // A null or whitespace Extends writes no attribute, which Parse reads back as an empty
            // string.
            if (!string.IsNullOrWhiteSpace(Extends))
                res.SetAttributeValue("extends", Extends);
            res.SetAttributeValue("firstId", FirstId);
            res.SetAttributeValue("lastId", LastId);
            foreach (var item in Items)
                res.Add(item.Serialize());
            return res;
        }

        /// <summary>
        /// Reads header attributes with fallbacks: defaultModule for a missing module, -1 for
        /// missing ids and "" for a missing extends. Each recognised child element becomes one
        /// item; the element itself is cached for GetOrCreateXml.
        /// </summary>
        public static LogDefinitions Parse(XElement xml, [CanBeNull] string defaultModule = null)
        {
            string module = xml.GetStringAttribute("module", defaultModule);
            int firstId = xml.GetIntAttribute("firstId", -1);
            int lastId = xml.GetIntAttribute("lastId", -1);
            string extends = xml.GetStringAttribute("extends", "");
            
            LogDefinitions res = new LogDefinitions(module, firstId, lastId, extends);
            // Only the element names error, warning, event and diagnostic create items; any other
            // child, a top-level summary for example, is skipped silently.
            foreach (XElement el in xml.Elements())
            {
                LogItem newItem;
                if (el.Name == "error")
                    newItem = new Error();
                else if (el.Name == "warning")
                    newItem = new Warning();
                else if (el.Name == "event")
                    newItem = new Event();
                else if (el.Name == "diagnostic")
                    newItem = new Diag();
                else
                    continue;
                // The concrete item reads its own attributes and children; an exception here ends
                // the whole Parse call.
                newItem.Parse(el);
                res._items.Add(newItem);
            }
            res._sourceXml = xml;
            return res;
        }

        /// <summary>
        /// Returns null when neither a file nor an embedded resource yields definitions whose
        /// module attribute equals the module's base name.
        /// </summary>
        [CanBeNull]
        public static LogDefinitions TryLoadForModule(string module)
        {
            // try load exact module
            string file;
            // Examples: "bin/Foo.Bar.dll" gives "bin/Foo.Bar.xml"; "Foo.Bar.xml" is used as it is;
            // "Foo.Bar" gives "Foo.Bar.xml".
            var ext = Path.GetExtension(module);
            if (ext == ".xml")
                file = module;
            else if (ext == ".exe" || ext == ".dll")
                file = Path.ChangeExtension(module, ".xml");
            else
                file = module + ".xml";

            // From here on, module is the bare name, such as "Foo.Bar", and both lookups compare
            // the parsed Module against it with ordinal string equality.
            module = Path.GetFileNameWithoutExtension(file);
            if (File.Exists(file))
            {
                try
                {
                    var xDoc = XDocument.Load(file);
                    if (xDoc.Root?.Name.LocalName == "logging")
                    {
                        var ld = Parse(xDoc.Root);
                        // A file that loads but declares another module is ignored, and the search
                        // goes on to assemblies.
                        if (ld.Module == module)
                            return ld;
                    }
                }
                catch
                {
                    // ignore
                }
            }

            // try the module name, then repeatedly strip off the last section until an assembly matches or we can't strip off anymore
            var assemblyName = module;
            // For module "Foo.Bar.Baz" the assemblies tried are "Foo.Bar.Baz", then "Foo.Bar",
            // then "Foo". Each is searched for definitions of the full "Foo.Bar.Baz", and the loop
            // stops at the first match.
            while (true)
            {
                try
                {
                    var a = Assembly.Load(assemblyName);

                    // search through xmls for desired ld
                    foreach (var xDoc in LoadEmbeddedLoggingXml(a))
                    {
                        try
                        {
                            if (xDoc.Root?.Name.LocalName != "logging")
                                continue;

                            var ld = Parse(xDoc.Root);
                            if (ld.Module == module)
                                return ld;
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }

                    // Sends an assembly with no match into the same catch path as a failed
                    // Assembly.Load, so the name is shortened either way.
                    throw new Exception("No matching logdefinitions found in " + assemblyName);
                }
                catch (Exception)
                {
                    // Requiring lastDot > 0 stops the search once no dot remains, and never
                    // shortens the name to an empty string.
                    var lastDot = assemblyName.LastIndexOf('.');
                    if (lastDot > 0)
                        assemblyName = assemblyName.Substring(0, lastDot);
                    else break;
                }
            }
            return null;
        }

        /// <summary>
        /// Lazily yields every manifest resource whose name ends with "Logging.xml", ignoring case;
        /// resources that fail to load as XML are skipped.
        /// </summary>
        private static IEnumerable<XDocument> LoadEmbeddedLoggingXml(Assembly assembly)
        {
            var xResources = from str in assembly.GetManifestResourceNames()
                where str.EndsWith("Logging.xml", StringComparison.InvariantCultureIgnoreCase)
                select str;
            foreach (var resource in xResources)
            {
                XDocument xDoc;
                // The document is loaded into a local first because C# does not allow yield return
                // inside a try block that has a catch clause.
                try
                {
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    {
                        xDoc = XDocument.Load(stream);
                    }
                }
                catch
                {
                    continue;
                }
                yield return xDoc;
            }
        }


        /// <summary>
        /// Common base of all definition entries. Subclasses must call base.Parse and
        /// base.SerializeTo so that id, name and summary round-trip.
        /// </summary>
        public abstract class LogItem
        {
            public int Id { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Parse appends to this Summary's existing lines, so parsing the same item twice
            /// duplicates its summary text.
            /// </summary>
            public Summary Summary = new Summary();

            public abstract XElement Serialize();

            public virtual void Parse(XElement xml)
            {
                Id = xml.GetIntAttribute("id");
                Name = xml.GetStringAttribute("name");
                Summary.Parse(xml);
            }

            protected virtual void SerializeTo(XElement element)
            {
                element.SetAttributeValue("id", Id);
                element.SetAttributeValue("name", Name);
                element.Add(Summary.Serialize());
            }
        }

        public abstract class Message : LogItem
        {
            public MessageType MessageType { get; set; }
            public MultiLingualText Templates { get; set; } = new MultiLingualText("no-template");

            public Dictionary<string, Parameter> Parameters { get; } =
                new Dictionary<string, Parameter>(StringComparer.InvariantCultureIgnoreCase);

            public Dictionary<string, Argument> Arguments { get; } =
                new Dictionary<string, Argument>(StringComparer.InvariantCultureIgnoreCase);



            /// <summary>
            /// Reads the base fields, sets MessageType from the element name, then collects
            /// arguments, parameters and templates from the child elements. Keys ignore case, and a
            /// later element with the same name replaces an earlier one.
            /// </summary>
            public override void Parse(XElement xml)
            {
                base.Parse(xml);
                // Case-insensitive enum parse, so element "error" gives MessageType.Error; an
                // element name with no matching enum member throws.
                MessageType = (MessageType) Enum.Parse(typeof(MessageType), xml.Name.LocalName, true);

                // Template elements are gathered under one wrapper element so that
                // MultiLingualText.FromXml can read them together.
                var xmlElement = new XElement("mlText");
                foreach (XElement el in xml.Elements())
                {
                    if (el.Name == "argument")
                    {
                        var arg = new Argument()
                        {
                            Name = el.GetStringAttribute("name"),
                            Type = el.GetStringAttribute("type", "System.String"),
                            Default = el.GetStringAttribute("default", "null"),
                            Parameter = null,
                        };

                        Arguments[arg.Name] = arg;
                    }

                    else if (el.Name == "argParam")
                    {
                        // An argParam declares both an argument and a parameter of the same name,
                        // linked through Argument.Parameter, and the parameter's path is the name
                        // itself.
                        string name = el.GetStringAttribute("name");
                        var par = new Parameter
                        {
                            Name = name,
                            Type = el.GetStringAttribute("type", "System.String"),
                            Path = name
                        };

                        var arg = new Argument()
                        {
                            Name = name,
                            Type = el.GetStringAttribute("type", "System.String"),
                            Default = el.GetStringAttribute("default", "null"),
                            Parameter = par,
                        };

                        Arguments[arg.Name] = arg;
                        Parameters[par.Name] = par;
                    }

                    else if (el.Name == "parameter")
                    {
                        // A plain parameter has no argument; its path comes from the XML.
                        var par = new Parameter
                        {
                            Name = el.GetStringAttribute("name"),
                            Type = el.GetStringAttribute("type", "System.String"),
                            Path = el.GetStringAttribute("path")
                        };
                        Parameters[par.Name] = par;
                    }

                    else if (el.Name == "template")
                    {
                        // Copied, so that the wrapper does not take the original element out of
                        // the source document.
                        xmlElement.Add(new XElement(el));
                    }
                }
                Templates = MultiLingualText.FromXml(xmlElement);
            }

            /// <summary>
            /// Writes the children in a fixed order: argParam, argument, parameter, template.
            /// Linked argument and parameter pairs come out as one argParam element, so Parse
            /// recreates the pair.
            /// </summary>
            protected override void SerializeTo(XElement element)
            {
                base.SerializeTo(element);

                var argParams = Arguments.Where(arg => arg.Value.Parameter != null).ToDictionary();
                var args = Arguments.Where(arg => arg.Value.Parameter == null).ToDictionary();
                // Parameters already emitted as an argParam are left out. For example, an argParam
                // "user" yields a single argParam element and no separate parameter element.
                var pars = Parameters.WhereNot(par => argParams.ContainsKey(par.Key)).ToDictionary();

                foreach (var arg in argParams)
                    element.Add(new XElement("argParam",
                        new XAttribute("name", arg.Key),
                        new XAttribute("type", arg.Value.Type),
                        new XAttribute("default", arg.Value.Default)));
                foreach (var arg in args)
                    element.Add(new XElement("argument",
                        new XAttribute("name", arg.Key),
                        new XAttribute("type", arg.Value.Type),
                        new XAttribute("default", arg.Value.Default)));
                foreach (var par in pars)
                    element.Add(new XElement("parameter",
                        new XAttribute("name", par.Key),
                        new XAttribute("type", par.Value.Type),
                        new XAttribute("path", par.Value.Path)));

                // A template with a blank language key is written with no lang attribute.
                foreach (var pair in Templates.OfType<KeyValuePair<string, string>>())
                {
                    var template = new XElement("template", pair.Value);
                    if (!string.IsNullOrWhiteSpace(pair.Key))
                        template.SetAttributeValue("lang", pair.Key);
                    element.Add(template);
                }

            }

            /// <summary>
            /// For each translation, adds a linked String argument and parameter for every name
            /// TextFormatter reports that Parameters does not yet hold; existing entries are left
            /// as they are.
            /// </summary>
            protected void ParseArgParams()
            {
                foreach (var template in Templates.Translations)
                {
                    foreach (var paramName in TextFormatter.Build(template).Parameters.Select(p => p.Name))
                    {
                        if (!Parameters.ContainsKey(paramName))
                        {
                            var par = new Parameter
                            {
                                Name = paramName,
                                Path = paramName,
                                Type = "System.String",
                            };
                            
                            // Default is "" here, while Parse uses "null" when the default
                            // attribute is missing.
                            var arg = new Argument()
                            {
                                Name = paramName,
                                Default = "",
                                Type = "System.String",
                                Parameter = par,
                            };

                            Arguments[paramName] = arg;
                            Parameters[paramName] = par;
                        }
                    }
                }
            }

            public override string ToString()
            {
                return $"{MessageType}({Id}) {Name}";
            }
        }

        public sealed class Error : Message
        {
            /// <summary>
            /// Used by LogDefinitions.Parse, which fills in the id and the rest from XML.
            /// </summary>
            internal Error()
            {
                MessageType = MessageType.Error;
            }
            public Error(int id)
                : this()
            {
                Id = id;
            }
            /// <summary>
            /// Templates must be set before ParseArgParams, because that call derives arguments and
            /// parameters from them.
            /// </summary>
            public Error(int id, MultiLingualText templates)
                : this(id)
            {
                Templates = templates;
                ParseArgParams();
            }

            /// <summary>
            /// The element name matches the one LogDefinitions.Parse maps back to Error.
            /// </summary>
            public override XElement Serialize()
            {
                var res = new XElement("error");
                SerializeTo(res);
                return res;
            }
        }

        public sealed class Warning : Message
        {
            internal Warning()
            {
                MessageType = MessageType.Warning;
            }
            public Warning(int id)
                : this()
            {
                Id = id;
            }
            public Warning(int id, MultiLingualText templates)
                : this(id)
            {
                Templates = templates;
                ParseArgParams();
            }

            public override XElement Serialize()
            {
                var res = new XElement("warning");
                SerializeTo(res);
                return res;
            }
        }

        public sealed class Event : Message
        {
            internal Event()
            {
                MessageType = MessageType.Event;
            }
            public Event(int id)
                : this()
            {
                Id = id;
            }
            public Event(int id, MultiLingualText templates)
                : this(id)
            {
                Templates = templates;
                ParseArgParams();
            }

            public override XElement Serialize()
            {
                var res = new XElement("event");
                SerializeTo(res);
                return res;
            }
        }

        public sealed class Diag : LogItem
        {
            /// <summary>
            /// DefaultEnabled and IsDebug are read with a default of false when their attributes
            /// are missing.
            /// </summary>
            public bool DefaultEnabled { get; set; }
            public bool IsDebug { get; set; }

            public override void Parse(XElement xml)
            {
                base.Parse(xml);
                DefaultEnabled = xml.GetBoolAttribute("defaultEnabled", false);
                IsDebug = xml.GetBoolAttribute("isDebug", false);
            }

            public override XElement Serialize()
            {
                var res = new XElement("diagnostic");
                SerializeTo(res);
                res.SetAttributeValue("defaultEnabled", DefaultEnabled);
                res.SetAttributeValue("isDebug", IsDebug);
                return res;
            }

            /// <summary>
            /// Summary lines joined with the platform newline.
            /// </summary>
            public string Description => string.Join(Environment.NewLine, Summary.Lines);

            public override string ToString()
            {
                return $"Diag({Id}) {Name}";
            }
        }

        /// <summary>
        /// Argument with a null Parameter is plain; a non-null one makes it an argParam when
        /// serialized.
        /// </summary>
        public sealed class Argument
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Default { get; set; }
            [CanBeNull]
            public Parameter Parameter { get; set; }
        }

        /// <summary>
        /// Path is the name for argParam and generated entries, and comes from the XML otherwise.
        /// </summary>
        public sealed class Parameter
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Multi-line description text held one trimmed line per entry.
        /// </summary>
        public sealed class Summary
        {
            public List<string> Lines { get; } = new List<string>();

            public void Parse(XElement xParent)
            {
                // A missing summary element leaves Lines unchanged.
                var xSummary = xParent.Element("summary");
                if (xSummary == null)
                    return;
                // Splits on both \n and \r, drops empty pieces and trims each line, so "\n
                // first\r\n  second \n" gives "first" and "second".
                Lines.AddRange(
                    xSummary.GetInnerText().Trim().Split(
                            new[] {"\n", "\r"}, StringSplitOptions.RemoveEmptyEntries)
                        .Select(l => l.Trim()));
            }

            /// <summary>
            /// Lines are joined with "\n". Blank lines were already dropped by Parse, so a round
            /// trip keeps only the non-empty lines.
            /// </summary>
            public XElement Serialize()
            {
                var res = new XElement("summary");
                res.SetValue(string.Join("\n", Lines));
                return res;
            }
        }
    }
}
