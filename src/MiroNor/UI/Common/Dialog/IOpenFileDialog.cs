using System.IO;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dialog
{
    public interface IOpenFileDialog : IFileDialog
    {
        bool CheckFileExists { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether allow multiple files to be selected.
        /// </summary>
        bool Multiselect { get; set; }

        /// <summary>
        /// Max file size allowed (in KB, only for WPF so far)
        /// </summary>
        int MaxFileSize { get; set; }

        /// <summary>
        /// Opens the selected file as <see cref="Stream"/> for read-only access.
        /// </summary>
        Stream OpenFile();

        /// <summary>
        /// Multi-file counterpart of OpenFile.
        /// </summary>
        Stream[] OpenFiles();

        /// <summary>
        /// Returns a stream instead of the DialogResult that IDialog.Show yields.
        /// </summary>
        Task<Stream> ShowAndOpen();

        /// <summary>
        /// Array counterpart of ShowAndOpen, for use with Multiselect.
        /// </summary>
        Task<Stream[]> ShowMultiselectAndOpen();
    }
}
