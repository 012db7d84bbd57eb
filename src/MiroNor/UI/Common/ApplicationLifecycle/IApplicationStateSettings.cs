/*
 * Storage for the application-state XML: it reads the stored root, which may be null, and persists
 * a new non-null root.
 */
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Dependencies;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public interface IApplicationStateSettings
    {
        [CanBeNull]
        XElement? GetApplicationStates();

        void PersistApplicationStates([NotNull] XElement applicationStates);
    }
}
