/*
 * Signs in with a typed username. Username starts from the stored setting, and SignInCommand runs
 * SignInAsync, which calls the service's sign-in while the loading overlay is shown. It compares
 * the stored UserRef before and after to decide whether a different user signed in, logs that, and
 * raises AfterSignedIn. ClearSignInInfoAsync clears stored sign-in data under the overlay, then
 * reloads Username on the UI thread and shows a snackbar. SignInViewModel is the abstract base
 * holding the two events and the command.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable.Extensions;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;

namespace MiroNor.Authorization.Portable.ViewModels
{
    public sealed class SignInByUsernameViewModel
        : SignInViewModel
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly ISettings _settings;
        private readonly ISnackBarNotifier _snackBarNotifier;
        private readonly IUIThread _uiThread;
        private readonly ILogging _logging;
        private readonly ClearSignInInfo _clearSignInInfo;
        private string _username;

        internal SignInByUsernameViewModel(
            [NotNull] IAuthorizationService authorizationService,
            [NotNull] ISettings settings,
            [NotNull] ISnackBarNotifier snackBarNotifier,
            [NotNull] IUIThread uiThread,
            [NotNull] ILogging logging,
            [NotNull] ClearSignInInfo clearSignInInfo)
        {
            _authorizationService = authorizationService;
            _settings = settings;
            _snackBarNotifier = snackBarNotifier;
            _uiThread = uiThread;
            _logging = logging;
            _clearSignInInfo = clearSignInInfo;
            Username = _settings.Username;

            // The command starts SignInAsync and waits for it inside an async lambda, so the
            // command's own Execute does not wait for the sign-in.
            SignInCommand = new Command(async () => await SignInAsync());
        }

        public override event System.Action BeforeSignedIn;
        public override event SignedInEventHandler AfterSignedIn;

        public string Username
        {
            get => _username;
            set => Set(ref _username, value);
        }

        public Task SignInAsync()
        {
            return LoadingOverlay.Current.ShowFor(Strings.Authenticating, async () =>
            {
                // UserRef is read before and after the service call; if the service stores a
                // different reference, DiffersFrom reports a user change.
                var existingUserRef = _settings.UserRef;

                // A failed sign-in returns quietly: nothing is logged and AfterSignedIn is not
                // raised.
                if(!await _authorizationService.SignInAsync(Username))
                {
                    return;
                }

                var signedInUserRef = _settings.UserRef;
                var userChanged = existingUserRef.DiffersFrom(signedInUserRef);
                var changedFlag = userChanged ? "new" : "same";
                _logging.Event($"Signed-in with {changedFlag} user. Username is `{Username}`, UserRef is `{signedInUserRef}`.");   
                AfterSignedIn?.Invoke(new SignedInEventArgs(userChanged));
            });
        }

        public Task ClearSignInInfoAsync()
        {
            var task = LoadingOverlay.Current
                .ShowFor(Strings.Caption_ClearingSignInInfo, () => _clearSignInInfo.ClearAsync());

            // This continuation does not check the clearing task's status, so the reset and
            // snackbar follow a failed clear as well. The method returns the clearing task, so
            // callers do not wait for them. Reset goes to the UI thread because it changes the
            // bound Username.
            task.ContinueWith(async _ =>
            {
                _uiThread.Run(Reset);
                await _snackBarNotifier.Notify(Strings.Caption_SignInInfoCleared);
            });

            return task;
        }

        public override void Reset()
        {
            // Reloads the name from settings, so after clearing it shows whatever value is now
            // stored.
            Username = _settings.Username;
        }
    }

    /// <summary>
    /// Abstract base exposing the sign-in events and a settable command; subclasses supply the
    /// events, and the command is set from outside or by a subclass.
    /// </summary>
    public abstract class SignInViewModel
    : ViewModelBase
    {
        public abstract event System.Action BeforeSignedIn;
        public abstract event SignedInEventHandler AfterSignedIn;
        public ICommand SignInCommand { get; set; }
    }
}
