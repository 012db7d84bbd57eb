/*
 * Adds file selection settings to IDialog. These are the name, extension and filter, the start
 * folder and path checks, and FileNames for results with more than one file.
 */
namespace MiroNor.UI.Common.Dialog
{
    public interface IFileDialog : IDialog
    {
        string FileName { get; set; }

        string[] FileNames { get; }

        bool AddExtension { get; set; }

        bool CheckPathExists { get; set; }

        string DefaultExtension { get; set; }

        string Filter { get; set; }

        int FilterIndex { get; set; }

        string InitialDirectory { get; set; }

        bool ValidateNames { get; set; }
    }
}
