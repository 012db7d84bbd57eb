using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Annotations;
using MiroNor.Common.Configuration;
using MiroNor.Common.Notifiers;

namespace MiroNor.Authorization.Portable.Guard
{
    /// <inheritdoc />
    public class PinCodeGuard : IPinCodeGuard
    {
        private readonly IBaseSettings _settings;
        private readonly ISnackBarNotifier _snackBarNotifier;

        /// <summary>
        ///     Initializes a new instance of a Pin Code Guard.
        /// </summary>
        /// <param name="settings">An implementation of the <see cref="IBaseSettings" /> interface.</param>
        /// <param name="snackBarNotifier">An implementation of the <see cref="ISnackBarNotifier" /> interface.</param>
        public PinCodeGuard([NotNull] IBaseSettings settings, [NotNull] ISnackBarNotifier snackBarNotifier)
        {
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _snackBarNotifier = snackBarNotifier ?? throw new System.ArgumentNullException(nameof(snackBarNotifier));
        }

        /// <inheritdoc />
        public bool CanDeactivate(string pinCode)
        {
            // With no admin PIN configured the guard is inactive, so any PIN, null included, lets
            // the caller through.
            if (!CanActivate())
                return true;

            // Ordinal, case-sensitive match; a null pinCode never equals a configured PIN.
            if (string.Equals(pinCode, _settings.AdminPinCode))
            {
                return true;
            }

            // Only a rejected PIN shows the user an error; success stays silent.
            _snackBarNotifier.Notify(Strings.Error_InvalidPinAuthorization);
            return false;
        }

        /// <inheritdoc />
        public bool CanActivate()
        {
            return !string.IsNullOrWhiteSpace(_settings.AdminPinCode);
        }
    }
}
