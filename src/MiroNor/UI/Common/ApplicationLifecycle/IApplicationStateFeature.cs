/*
 * Produces a named state snapshot and restores one, either before or after the UI has loaded.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public interface IApplicationStateFeature
    {
        IDictionary<string, XElement> GenerateApplicationState();
        void RestoreApplicationState(IReadOnlyDictionary<string, XElement>? states, bool uiIsLoaded);
    }
}
