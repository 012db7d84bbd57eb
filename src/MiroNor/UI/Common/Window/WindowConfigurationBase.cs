/*
 * Settable window settings: the requested header, modality, startup placement, state and size,
 * with separate Actual values for state, position and size. Startup placement defaults to
 * CenterOwner.
 */
using System.Drawing;

namespace MiroNor.UI.Common.Window
{
    public class WindowConfigurationBase
    {
        public string Header { get; set; }

        public bool IsModal { get; set; }

        public WindowStartupLocation StartupLocation { get; set; } = WindowStartupLocation.CenterOwner;

        public WindowState StartupState { get; set; }

        public Size? DesiredSize { get; set; }

        public Point TopLeft { get; set; }

        public WindowState ActualState { get; set; }

        public Point ActualTopLeft { get; set; }

        public Size ActualSize { get; set; }
    }
}
