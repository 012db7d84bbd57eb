/*
 * Base event data with a Handled flag that receivers can set.
 */
using System;

namespace MiroNor.UI.Common.Command
{
    public class CommandEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
