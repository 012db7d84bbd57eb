/*
 * Declares one shortcut with a key, titles, an active state and a settable order, which signals
 * its changes and can be performed.
 */
using System;

namespace MiroNor.Common.Device
{
    public interface IShortcut
    {
        string Key { get; }
        string Title { get; }
        string Subtitle { get; }
        bool Active { get; }
        int Order { get; set; }

        event Action<IShortcut> Updated;

        void SetActive(bool state);
        void Perform();
    }
}
