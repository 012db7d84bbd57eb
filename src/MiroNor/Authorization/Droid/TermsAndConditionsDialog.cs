using System;
using MiroNor.Authorization.Portable;
using MiroNor.Common.Annotations;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;

namespace MiroNor.Authorization.Droid
{
	/// <summary>
	/// Shows the terms and conditions as a confirmation dialog (accept or decline).
	/// </summary>
	public sealed class TermsAndConditionsDialog : ITermsAndConditionsDialog
	{
		private readonly IDialogFeature _dialogFeature;

		public TermsAndConditionsDialog([NotNull] IDialogFeature dialogFeature)
		{
			_dialogFeature = dialogFeature ?? throw new ArgumentNullException(nameof(dialogFeature));
		}

		/// <summary>
		/// The accept and decline callbacks travel inside the options. This class only passes them
		/// to the dialog feature.
		/// </summary>
		public void Show(ConfirmationDialogOptions options)
		{
			_dialogFeature.ShowConfirmation(options);
		}
	}
}
