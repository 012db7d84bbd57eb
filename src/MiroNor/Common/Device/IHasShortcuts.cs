/*
 * Declares a source that supplies its shortcuts for collection.
 */
using System.Collections.Generic;

namespace MiroNor.Common.Device
{
    public interface IHasShortcuts
    {
        IEnumerable<IShortcut> GetShortcuts();
    }
}
