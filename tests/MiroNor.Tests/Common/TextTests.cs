/*
 * Checks the text utilities by their outputs: the format-string compiler, the template resolver,
 * the TextExpression builder, multilingual text with its XML and JSON forms, the English inflector
 * and the URI template tokenizer. Format strings are turned into lambdas whose parameters are the
 * named fields. Those lambdas are then compiled into a function over a name-to-value dictionary,
 * which the Format helper does in one step with the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MiroNor.Common.Reflection;
using MiroNor.Common.Text;
using Newtonsoft.Json;
using Xunit;
using LinqExpression = System.Linq.Expressions.Expression;

namespace MiroNor.Tests.Common
{
    public class TextTests
    {
        /// <summary>
        /// Build gives a lambda over the fields; CompileWithNamedParams makes it take a dictionary
        /// keyed by field name.
        /// </summary>
        private static string Format(string format, IDictionary<string, object> values) =>
            ExpressionCompiler.CompileWithNamedParams<string>(TextFormatter.Build(format, CultureInfo.InvariantCulture))(values);

        [Fact]
        public void FormatStringBecomesLambdaOverNamedParameters()
        {
            var lambda = TextFormatter.Build("Hi {name}, {<int>n,4:D3} {{x}}");
            // Parameters follow the fields in order of first appearance, and <int> sets the
            // parameter's type.
            Assert.Equal(new[] { "name", "n" }, lambda.Parameters.Select(p => p.Name));
            Assert.Equal(typeof(int), lambda.Parameters[1].Type);

            // n=7 with D3 gives '007', width 4 right-aligns it to ' 007', and doubled braces give
            // literal braces.
            Assert.Equal("Hi Bob,  007 {x}", Format("Hi {name}, {<int>n,4:D3} {{x}}", new Dictionary<string, object> { { "name", "Bob" }, { "n", 7 } }));
        }

        /// <summary>
        /// '&lt;@&gt;' puts the value in place of @ and 'none' is used for null or whitespace;
        /// $'...' keeps the first regular-expression match, so '[0-9]' over 42 keeps '4'; -4 pads
        /// on the right to width 4.
        /// </summary>
        [Theory]
        [InlineData("{v,'<@>','none'}", "x", "<x>")]
        [InlineData("{v,'<@>','none'}", null, "none")]
        [InlineData("{v,'<@>','none'}", " ", "none")]
        [InlineData("{v,$'[0-9]+'}", "ab123cd", "123")]
        [InlineData("{<int>v,$'[0-9]'}", 42, "4")]
        [InlineData("{v,$'[0-9]+'}", null, "")]
        [InlineData("{v,-4}|", "ab", "ab  |")]
        [InlineData("{<decimal>v:F2}", 1.5, "1.50")]
        [InlineData("no fields", null, "no fields")]
        public void FormatSpecificationRules(string format, object value, string expected)
        {
            // Attribute data cannot hold a decimal, so the double 1.5 is converted to match
            // <decimal>.
            if (value is double d)
                value = (decimal)d;
            Assert.Equal(expected, Format(format, new Dictionary<string, object> { { "v", value } }));
        }

        [Fact]
        public void InvalidFormatIsAFailure()
        {
            // An unmatched opening or closing brace makes parsing fail.
            Assert.False(TextFormatter.TryParse("a { b").IsSuccess);
            Assert.False(TextFormatter.TryParse("a } b").IsSuccess);
            Assert.True(TextFormatter.TryParse("{a}").IsSuccess);
        }

        [Fact]
        public void TemplateResolverSubstitutesRecursivelyAndThroughParent()
        {
            var parent = new TemplateResolver(name => name == "who" ? "world" : null);
            var child = new TemplateResolver(name => name == "greet" ? "Hello {who}" : name == "who" ? "you" : null, parent);
            var used = new List<KeyValuePair<string, object>>();

            // greet resolves to 'Hello {who}', whose field is resolved again; the child's own
            // 'you' wins over the parent, and unknown fields stay as written.
            Assert.Equal("Hello you! {missing}", ((ITemplateResolver)child).SubstituteTemplate("{greet}! {missing}", used));
            Assert.Equal(new[] { "greet", "who" }, used.Select(kv => kv.Key).OrderBy(k => k));
            // With this predicate, who is taken from the parent as 'world' instead of the child's
            // 'you'.
            Assert.Equal("Hello world!", child.SubstituteTemplate("{greet}!", name => name == "who"));
            // A template that does not parse is returned unchanged.
            Assert.Equal("broken { template", child.SubstituteTemplate("broken { template"));
        }

        [Fact]
        public void TextExpressionCompilesWithNamedParameters()
        {
            var n = LinqExpression.Parameter(typeof(int), "n");
            // AppendAligned pads 'ab' with '.' on the right to width 4.
            var build = TextExpression.Literal("n=").AppendFormat(n, "D3").Append(";").AppendAligned("ab", 4, false, '.').Compile(n);

            Assert.Equal("n=007;ab..", build(new Dictionary<string, object> { { "n", 7 } }));
            Assert.Equal("n=000;ab..", build(new Dictionary<string, object>()));

            var flag = LinqExpression.Parameter(typeof(bool), "flag");
            Assert.Equal("flag=True", TextExpression.Literal("flag=").AppendFormat(flag, null).Compile(flag)(new Dictionary<string, object> { { "flag", true } }));

            // a branch that is a plain expression is appended like a text branch; a lambda condition is tested by its body
            var answer = TextExpression.Literal("x=").AppendConditional(flag, LinqExpression.Constant("yes"), TextExpression.Literal("no")).Compile(flag);
            Assert.Equal(("x=yes", "x=no"), (answer(new Dictionary<string, object> { { "flag", true } }), answer(new Dictionary<string, object> { { "flag", false } })));
            // The condition reads n, a parameter expression that is not null here, so the 'no'
            // branch is taken.
            Assert.Equal("x=no", TextExpression.Literal("x=").AppendConditional(() => n == null, TextExpression.Literal("yes"), LinqExpression.Constant("no")).Compile()());
        }

        [Fact]
        public void MultiLingualTextRoundTripsInXmlAndJson()
        {
            var text = new MultiLingualText("Hello");
            text[CultureInfo.GetCultureInfo("de-CH")] = "Grüezi";

            var xml = text.ToXml();
            // Setting de-CH also adds a de entry, so the XML holds the default text plus two
            // languages.
            Assert.Equal(new[] { "", "de", "de-CH" }, xml.Elements("string").Select(e => (string)e.Attribute("lang") ?? ""));
            Assert.True(MultiLingualText.TryParse(xml.ToString(), out var fromXml));
            Assert.Equal(text, fromXml);
            // de-DE has no text of its own and falls back to de; fr-FR falls back to the default.
            Assert.Equal("Grüezi", fromXml[CultureInfo.GetCultureInfo("de-DE")]);
            Assert.Equal("Hello", fromXml[CultureInfo.GetCultureInfo("fr-FR")]);

            var fromJson = JsonConvert.DeserializeObject<MultiLingualText>(JsonConvert.SerializeObject(text));
            Assert.Equal(text, fromJson);
            Assert.Equal("plain", JsonConvert.DeserializeObject<MultiLingualText>("\"plain\"").DefaultText);

            Assert.True(MultiLingualText.TryParse("<mlText><string lang='en'>\n    one  \n    two</string></mlText>", out var indented));
            // Lines are trimmed and the empty first line dropped.
            Assert.Equal("one\ntwo", indented[CultureInfo.GetCultureInfo("en")]);
            // Text that is not XML is kept as the default, but an mlText element with no strings
            // fails.
            Assert.True(MultiLingualText.TryParse("not xml", out var plain));
            Assert.Equal("not xml", plain.DefaultText);
            Assert.False(MultiLingualText.TryParse("<mlText/>", out _));
            // Format applies to every language, so de reads '3 Stück'.
            Assert.Equal("3 Stück", new MultiLingualText("{0} pieces") { [CultureInfo.GetCultureInfo("de")] = "{0} Stück" }
                .Format(3)[CultureInfo.GetCultureInfo("de")]);
        }

        [Theory]
        [InlineData("box", "boxes")]
        [InlineData("city", "cities")]
        [InlineData("knife", "knives")]
        [InlineData("person", "people")]
        [InlineData("analysis", "analyses")]
        [InlineData("octopus", "octopi")]
        [InlineData("quiz", "quizzes")]
        [InlineData("ox", "oxen")]
        [InlineData("sheep", "sheep")]
        [InlineData("car", "cars")]
        public void InflectorPluralizesAndSingularizes(string singular, string plural)
        {
            Assert.Equal(plural, Inflector.Pluralize(singular));
            Assert.Equal(singular, Inflector.Singularize(plural));
        }

        [Fact]
        public void UriTokenizerSplitsUriTemplateIntoParts()
        {
            var tokens = new List<UriTokenizer.INode>();
            // The tokenizer returns a linked list walked through Next.
            for (var node = UriTokenizer.Tokenize("http://host:80/api/{id}?a=1&b={v}#top"); node != null; node = node.Next)
                tokens.Add(node);

            // Braces around id and v are dropped; those tokens are marked as parameters instead.
            Assert.Equal(new[] { "http", ":", "//", "host", ":", "80", "/", "api", "/", "id", "?", "a", "=", "1", "&", "b", "=", "v", "#", "top" },
                tokens.Select(t => t.Value));
            // Indexes refer to the list above: 3 is host, 5 is 80, 9 is id, 11 to 14 are a, =, 1
            // and &, and 17 is v.
            Assert.Equal(UriParts.Hostname, tokens[3].DetectedParts);
            Assert.Equal(UriPartHint.HostnameComplete, tokens[3].Hints);
            Assert.Equal(UriParts.Port, tokens[5].DetectedParts);
            Assert.Equal(NodeType.Parameter, tokens[9].Type);
            Assert.Equal(UriPartHint.PathSegmentEncapsulated, tokens[9].Hints);
            Assert.Equal(UriPartHint.QueryArgsKey, tokens[11].Hints);
            Assert.Equal(UriPartHint.QueryArgsAssignment, tokens[12].Hints);
            Assert.Equal(UriPartHint.QueryArgsValue, tokens[13].Hints);
            Assert.Equal(UriPartHint.QueryArgsSeperator, tokens[14].Hints);
            Assert.Equal(NodeType.Parameter, tokens[17].Type);
            Assert.Equal(UriPartHint.QueryArgsValue, tokens[17].Hints);
        }
    }
}
