/*
 * Fills a text template from key/value fields. A List allows the same key more than once.
 * ProcessTemplate reports success as a bool and writes the result through out. Single fields can
 * be set as ITypedValue, and a change event is available.
 */
using System;
using System.Collections.Generic;
using MiroNor.Common.Parameters;

namespace MiroNor.UI.Common.ViewModel
{
    public interface ITemplateSubstitution
    {
        event Action OnTemplateFieldChanged;

        bool ProcessTemplate(string textTemplate, List<KeyValuePair<string, object>> templateFields,
                             out string substitutedText);

        void SetTemplateField(string key, ITypedValue value);
    }
}
