using System.IO;
using System.Threading.Tasks;

namespace MiroNor.UI.Common.Dialog
{
    public interface ISaveFileDialog : IFileDialog
    {
        bool ConfirmCreate { get; set; }

        bool ConfirmOverwrite { get; set; }

        /// <summary>
        /// Opens the selected file as <see cref="Stream"/> for read-write access.
        /// </summary>
        /// <returns>A <see cref="Stream"/> with read-write access to the selected file.</returns>
        Stream CreateFile();

        /// <summary>
        /// Has the same name and return type as IOpenFileDialog.ShowAndOpen, but the two are
        /// unrelated members, so an IFileDialog reference reaches neither.
        /// </summary>
        Task<Stream> ShowAndOpen();
    }
}
