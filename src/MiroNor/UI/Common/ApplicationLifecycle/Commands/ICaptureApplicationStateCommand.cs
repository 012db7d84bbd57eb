/*
 * A command whose parameter is a state dictionary keyed by name; States exposes the held snapshot,
 * or null when none is held.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Command;

namespace MiroNor.UI.Common.ApplicationLifecycle.Commands
{
    public interface ICaptureApplicationStateCommand : IAsyncCommand<IReadOnlyDictionary<string, XElement>>
    {
        [CanBeNull]
        IReadOnlyDictionary<string, XElement>? States { get; }
    }
}
