/*
 * View model for a text template whose substitution is delegated. SubstitutionFunc receives the
 * template and an empty list; whatever the delegate adds to that list becomes TemplateFields.
 * Reading SubstitutedText recomputes both the text and TemplateFields. Editing a field opens an
 * input dialog and writes the answer through SetTemplateFieldFunc. It then recomputes on the
 * dispatcher so bindings pick up the new text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.UI.Common.Dialog;
using MiroNor.UI.Common.Resources;
using MiroNor.Common.Parameters;
using System.Runtime.CompilerServices;

namespace MiroNor.UI.Common.ViewModel
{
    public class TemplatedTextEditor : System.ComponentModel.INotifyPropertyChanged
    {
        private string _textTemplate;
        private bool _isReadOnly;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public IDialogFeature DialogFeature { get; set; }

        /// <summary>
        /// Receives the template and a fresh list; entries it adds are exposed as TemplateFields
        /// once substitution ends.
        /// </summary>
        public Func<string, List<KeyValuePair<string, object>>, string> SubstitutionFunc { get; set; }

        /// <summary>
        /// When null, field edits are dropped without error.
        /// </summary>
        public Action<string, ITypedValue> SetTemplateFieldFunc { get; set; }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        public string TextTemplate
        {
            get
            {
                return _textTemplate;
            }
            set
            {
                if (IsReadOnly)
                {
                    return;
                }

                if (_textTemplate == value)
                {
                    return;
                }

                _textTemplate = value;
                OnPropertyChanged();
                // SubstitutedText is raised first; a listener that reads it synchronously rebuilds
                // TemplateFields before the TemplateFields notification follows.
                OnPropertyChanged(nameof(SubstitutedText));
                OnPropertyChanged(nameof(TemplateFields));
            }
        }

        /// <summary>
        /// This getter has side effects: each read replaces TemplateFields and raises its
        /// notification.
        /// </summary>
        public string SubstitutedText
        {
            get
            {
                return GetSubstitutedTextAndUpdateTemplateFields();
            }
        }

        /// <summary>
        /// Null until SubstitutedText is first read.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> TemplateFields { get; private set; }

        public async virtual Task ShowTemplateFieldEditDialog(KeyValuePair<string, object> field)
        {
            if (IsReadOnly) { return; }

            // Needs DialogFeature set to a feature whose NewInput result is an IDialogWithInput,
            // and a non-null field value, because ToString is called on it.
            var instance = (IDialogWithInput)DialogFeature.NewInput(Strings.TemplatedTextBox_EditTemplateFieldHeader, Strings.TemplatedTextBox_ProvideValueFor + " " + field.Key, null, field.Value.ToString());
            var answer = await instance.Show();

            // A null answer, or text equal to the current value, leaves the field untouched.
            if (answer == null || field.Value.ToString() == answer)
            {
                return;
            }

            SetTemplateField(field.Key, MiroNor.Common.Parameters.TypedValue.ForValue(answer));

            // The recomputed text is discarded here, but the call refreshes TemplateFields; the
            // SubstitutedText notification then makes bindings read it again.
            await DialogFeature.RunOnDispatcher(async () =>
            {
                GetSubstitutedTextAndUpdateTemplateFields();
                OnPropertyChanged(nameof(SubstitutedText));
            });
        }

        protected virtual string GetSubstitutedText(List<KeyValuePair<string, object>> templateFields)
        {
            // Without a delegate this gives an empty string, unlike a blank template, which yields
            // null.
            return SubstitutionFunc == null ? "" : SubstitutionFunc(TextTemplate, templateFields);
        }

        protected virtual void SetTemplateField(string key, ITypedValue value)
        {
            SetTemplateFieldFunc?.Invoke(key, value);
        }

        private string GetSubstitutedTextAndUpdateTemplateFields()
        {
            // A blank or whitespace template skips the delegate entirely, clears the fields and
            // gives null text.
            if (string.IsNullOrWhiteSpace(TextTemplate))
            {
                TemplateFields = new List<KeyValuePair<string, object>>();
                OnPropertyChanged(nameof(TemplateFields));
                return null;
            }

            var templateFields = new List<KeyValuePair<string, object>>();
            var text = GetSubstitutedText(templateFields);

            TemplateFields = templateFields;
            OnPropertyChanged(nameof(TemplateFields));
            return text;
        }
    }
}
