/*
 * Returns a non-null XML element describing state information.
 */
using System.Xml.Linq;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.ApplicationLifecycle
{
    public interface IDiagnosticStateInfoProvider
    {
        [NotNull]
        XElement GetStateInfo();
    }
}
