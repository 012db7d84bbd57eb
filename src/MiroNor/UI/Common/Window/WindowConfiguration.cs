/*
 * Adds an owner, a closed callback and a Close event, which RaiseClose fires with an optional
 * result.
 */
using System;

namespace MiroNor.UI.Common.Window
{
    public class WindowConfiguration : WindowConfigurationBase
    {
        public IWindow Owner { get; set; }

        public Action OnWindowClosed { get; set; }

        public event Action<bool?> Close;
        public void RaiseClose(bool? result = null)
        {
            Close?.Invoke(result);
        }
    }
}
