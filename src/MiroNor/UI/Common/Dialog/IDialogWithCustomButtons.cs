/*
 * Adds a setter to the inherited Buttons, so callers can replace the whole button list.
 */
using System.Collections.Generic;
using MiroNor.Common.Annotations;
using MiroNor.UI.Common.Command;

namespace MiroNor.UI.Common.Dialog
{
    public interface IDialogWithCustomButtons : IDialogWithButtons
    {
        [NotNull]
        new IEnumerable<IDialogButton> Buttons { get; set; }
    }
}
