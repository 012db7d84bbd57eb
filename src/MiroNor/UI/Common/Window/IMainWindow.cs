namespace MiroNor.UI.Common.Window
{
    /// <summary>
    /// Adds Reset to IWindow and inherits Close, whose default result is DialogResult.Abort.
    /// </summary>
    public interface IMainWindow : IWindow
    {
        /// <summary>
        /// Resets the window to a state like no interaction / configuration has happened.
        /// </summary>
        void Reset();
    }
}
