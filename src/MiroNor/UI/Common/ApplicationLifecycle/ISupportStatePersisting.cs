/*
 * A component that exports its state as XML, restores it from XML, and chooses the startup phase
 * in which it is restored.
 */
using System.Xml.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public interface ISupportStatePersisting
    {
        [NotNull]
        XElement GetState();

        bool RestoreBeforeUiIsLoaded { get; }
        bool RestoreState([NotNull] XElement element);
    }
}
