using System.Collections.Generic;
using MiroNor.Common.Annotations;

namespace MiroNor.UI.Common.Dialog
{
    /// <summary>
    /// Dialog with buttons configured by user.
    /// </summary>
    public interface IDialogWithButtons : IDialogWithContent
    {
        /// <summary>
        /// Never null; a dialog without buttons yields an empty sequence.
        /// </summary>
        [NotNull]
        IEnumerable<IDialogButton> Buttons { get; }
    }
}
