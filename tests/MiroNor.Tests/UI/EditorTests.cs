/*
 * Exercises two editor view models. RegexEditor recomputes its MatchResult text from RegexPattern
 * and MatchText. TemplatedTextEditor substitutes template fields through injected functions and
 * edits a field through a dialog from IDialogFeature. PropertyChanged names are recorded only
 * after setup, so only the changes caused by later steps are checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiroNor.UI.Common.Resources;
using MiroNor.UI.Common.ViewModel;
using Xunit;

namespace MiroNor.Tests.UI
{
    public class EditorTests
    {
        [Fact]
        public void RegexEditorPreviewsAtMost25MatchesAndFlagsBadPatterns()
        {
            var editor = new RegexEditor(@"\d+") { MatchText = "a1 b22" };
            var changed = new List<string>();
            editor.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Each match is listed as "[position] value" with its zero-based index in MatchText:
            // "1" at 1 and "22" at 4 in "a1 b22". Every line ends in a newline.
            Assert.Equal("[1] 1\n[4] 22\n", editor.MatchResult);

            editor.RegexPattern = "(";
            Assert.Equal((false, Strings.EditRegEx_InvalidExpression), (editor.IsValid, editor.MatchResult));
            // A single pattern assignment raises these three notifications, in this order.
            Assert.Equal(new[] { "RegexPattern", "IsValid", "MatchResult" }, changed);

            editor.RegexPattern = "z";
            Assert.Equal(Strings.EditRegEx_NoMatchesFound, editor.MatchResult);

            editor.RegexPattern = "x";
            editor.MatchText = new string('x', 30);
            var lines = editor.MatchResult.Split('\n');
            // There are thirty "x" matches, but only 25 lines, [0] to [24], are shown, followed by
            // "...". The trailing newline makes Split return an empty 27th element.
            Assert.Equal((27, "[24] x", "..."), (lines.Length, lines[24], lines[25]));

            editor.IsReadOnly = true;
            editor.RegexPattern = "y";
            // While IsReadOnly is set, assigning the pattern is ignored.
            Assert.Equal("x", editor.RegexPattern);
        }

        [Fact]
        public async Task TemplatedTextEditorEditsAFieldThroughADialog()
        {
            var fields = new Dictionary<string, object> { ["name"] = "Ann" };
            var dialogs = new FakeDialogFeature { Answer = "Bob" };
            // SetTemplateFieldFunc writes the dialog's answer back into the dictionary, so the
            // next substitution reads "Bob" instead of "Ann".
            var editor = new TemplatedTextEditor
            {
                DialogFeature = dialogs,
                SubstitutionFunc = (template, found) =>
                {
                    // The list receives the fields found in the template. Adding the dictionary
                    // makes "name" the single TemplateField that the test later edits.
                    found.AddRange(fields);
                    return Regex.Replace(template, @"\{(\w+)\}", m => fields[m.Groups[1].Value].ToString());
                },
                SetTemplateFieldFunc = (key, value) => fields[key] = value.Value
            };
            editor.TextTemplate = "Hello {name}";
            Assert.Equal("Hello Ann", editor.SubstitutedText);
            var changed = new List<string>();
            editor.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            await editor.ShowTemplateFieldEditDialog(editor.TemplateFields.Single());

            // The dialog opens with the field's current value as its default response.
            Assert.Equal("Ann", dialogs.LastInput.DefaultResponse);
            Assert.Contains(nameof(TemplatedTextEditor.SubstitutedText), changed);
            Assert.Equal("Hello Bob", editor.SubstitutedText);
        }
    }
}
