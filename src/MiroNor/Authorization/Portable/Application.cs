/*
 * Defines the authorization module, keyed "Auth", and the set-up object that the host reaches
 * through the static Setup property. AppSetup lists the services it expects from the host and the
 * INotifier it demands. RegisterServices registers factories for the module's services and view
 * models, and it must run before Initialize, which resolves those registrations. Initialize
 * attaches authentication to the shared web API client and hooks up the clearing of user data.
 * That clearing happens when sign-in info is cleared and when a different user signs in. Shutdown
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Runtime.Domains;
using MiroNor.Authorization.Client;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Extensions;
using MiroNor.Authorization.Portable.Extensions;
using MiroNor.Authorization.Portable.Guard;
using MiroNor.Authorization.Portable.Resources;
using MiroNor.Authorization.Portable.Services;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Text;
using MiroNor.Common.Timing;

namespace MiroNor.Authorization.Portable
{
    /// <summary>
    /// Holds the module's key and a single static set-up object, which is built over a new instance
    /// of this class.
    /// </summary>
    public class Application : IAppDefinition
    {
        /// <summary>
        /// Gets the set-up instance.
        /// </summary>
        public static IAppSetup Setup { get; } = new AppSetup(new Application());

        /// <inheritdoc />
        public string ApplicationKey => "Auth";

        /// <summary>
        /// Represents the set-up object for the application defined by enclosing type.
        /// </summary>
        private class AppSetup : IAppSetup
        {
            /// <summary>
            /// Initializes a new app set-up instance.
            /// </summary>
            /// <param name="appDefinition">
            /// The enclosing application definition type.
            /// </param>
            public AppSetup(IAppDefinition appDefinition)
            {
                // Setup passes a fresh Application here, and it is exposed unchanged through
                // Definition.
                Definition = appDefinition;
            }

            /// <summary>
            /// Gets set of types of services required by setting-up the application.
            /// </summary>
            public IEnumerable<Type> RequiredServices { get; } = new[]
            {
                typeof(IClock),
                typeof(IBackgroundThread),

                typeof(IWebApiClient),

                typeof(IBaseSettings),
                typeof(ISettingsManager),
                typeof(ISettingsStore),

                typeof(IPolicyManager),

                typeof(ILogging),

                typeof(ISnackBarNotifier),

                typeof(IUIThread),

                typeof(ITermsAndConditionsDialog),

                typeof(ClearSignInInfo)
            };

            /// <summary>
            /// Gets set of types of services being demanded by setting-up the application.
            /// </summary>
            public IEnumerable<Type> DemandedServices { get; } = new[]
            {
                typeof(INotifier)
            };

            /// <summary>
            /// Gets the enclosing application definition type.
            /// </summary>
            public IAppDefinition Definition { get; }

            /// <summary>
            /// Registers services of the application when starting up.
            /// </summary>
            public Task RegisterServices(IServiceContainerBuilder builder)
            {
                // Registered under its concrete type because Initialize and
                // SignInByUsernameViewModel resolve ClearSignInInfo itself rather than the
                // interface.
                builder.RegisterService(locator =>
                    new ClearSignInInfo(
                        locator.GetService<IBackgroundThread>().Instance,
                        locator.GetService<ILogging>().Instance)
                );
                // The interface registration does not construct anything; it forwards to the
                // ClearSignInInfo registration above, so both lookups go through that one factory.
                builder.RegisterService<IClearSignInInfo>(locator => locator.GetService<ClearSignInInfo>().Instance);

                // Module settings are built over the host's ISettingsStore, which is one of the
                // required services.
                builder.RegisterService<ISettings>(
                    locator => new Settings(locator.GetService<ISettingsStore>().Instance)
                );

                // AuthorizationService needs INotifier, which is the service this set-up declares
                // in DemandedServices, as well as the host's clock, threads, settings manager and
                // policy manager.
                builder.RegisterService(locator =>
                    new AuthorizationService(
                        locator.GetService<IWebApiClient>().Instance,
                        locator.GetService<ISettings>().Instance,
                        locator.GetService<ISettingsManager>().Instance,
                        locator.GetService<IBackgroundThread>().Instance,
                        locator.GetService<IUIThread>().Instance,
                        locator.GetService<IClock>().Instance,
                        locator.GetService<INotifier>().Instance,
                        locator.GetService<IPolicyManager>().Instance,
                        locator.GetPoliciesSettings
                    )
                );
                // Like the interface registration below, this resolves the AuthorizationService
                // registration instead of creating a new service.
                builder.RegisterService<IAuthenticationClient>(locator =>
                    locator.GetService<AuthorizationService>().Instance
                );

                // View models receive the authorization service through this interface rather than
                // through the concrete type.
                builder.RegisterService<IAuthorizationService>(locator =>
                    locator.GetService<AuthorizationService>().Instance
                );

                // AccountViewModel combines the authorization service with both the module
                // settings and the host's base settings.
                builder.RegisterService(locator =>
                    new AccountViewModel(
                        locator.GetService<IAuthorizationService>().Instance,
                        locator.GetService<ISettings>().Instance,
                        locator.GetService<IBaseSettings>().Instance,
                        locator.GetService<IBackgroundThread>().Instance
                    )
                );

                // This view model receives the concrete ClearSignInInfo, so it can trigger a clear
                // of the stored sign-in data.
                builder.RegisterService(locator =>
                    new SignInByUsernameViewModel(
                        locator.GetService<IAuthorizationService>().Instance,
                        locator.GetService<ISettings>().Instance,
                        locator.GetService<ISnackBarNotifier>().Instance,
                        locator.GetService<IUIThread>().Instance,
                        locator.GetService<ILogging>().Instance,
                        locator.GetService<ClearSignInInfo>().Instance
                    )
                );

                // The PIN guard reads the host's base settings and reports through the snack bar
                // notifier.
                builder.RegisterService<IPinCodeGuard>(locator =>
                    new PinCodeGuard(
                        locator.GetService<IBaseSettings>().Instance,
                        locator.GetService<ISnackBarNotifier>().Instance
                    )
                );

                // Feedback is kept only as log events; see LogBasedFeedback.
                builder.RegisterService<IFeedbackStorage>(locator =>
                    new LogBasedFeedback(
                        locator.GetService<ILogging>().Instance
                    )
                );

                // The dependencies are resolved when the view model itself is requested, not when
                // this factory is registered.
                builder.RegisterService(locator =>
                    new DataDiagnosticViewModel(
                        locator.GetService<ISettingsUploader>().Instance,
                        locator.GetService<ILogsUploader>().Instance,
                        locator.GetService<INotificationsChannel>().Instance,
                        locator.GetService<IBackgroundThread>().Instance,
                        locator.GetService<IAppVersion>().Instance
                    )
                );

                // The domains client reuses the web API client, but its address is given as a
                // delegate. DomainsUri is therefore read from settings whenever that delegate is
                // invoked, not fixed at registration.
                builder.RegisterService<IDomainsService>(locator => new API.Runtime.Domains.Client(
                        locator.GetService<IWebApiClient>().Instance.WithAddress(() => locator.GetService<ISettings>().Instance.DomainsUri)
                ));

                // Registration is entirely synchronous, so an already completed task is returned.
                return TaskEx.Completed;
            }

            /// <summary>
            /// Performs initialization of the application, when all services required by the
            /// application have been registered. Initialization is ought to be done on resuming
            /// the application instance as well, when previously been paused or after recreated,
            /// after it has been terminated (been put to background while resources are scarce).
            /// </summary>
            public Task Initialize(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                // Lookups return disposable handles; each Instance is used only inside its using
                // block, and the handle is disposed afterwards.
                using (var authService = serviceLocator.GetService<IAuthorizationService>())
                using (var apiClient = serviceLocator.GetService<IWebApiClient>())
                {
                    var service = authService.Instance;

                    // Use current API client with authorization boilerplate code. Make sure before continuing.
                    apiClient.Instance.WithAuthentication(service);
                }

                // Both configuration steps receive the logger so that failures during later
                // view-model resets can be logged.
                using (var loggingService = serviceLocator.GetService<ILogging>())
                {
                    ConfigureClearSignInInfo(serviceLocator, loggingService.Instance);
                    ConfigureCleanupOfUserData(serviceLocator, loggingService.Instance);
                }

                return TaskEx.Completed;
            }

            /// <summary>
            /// Performs shutdown of the application. Shutdown might happen when going to background while
            /// no resources are scarce (the application might later resume), or when going to terminate.
            /// </summary>
            public Task Shutdown(IServiceLocator serviceLocator, CancellationToken cancellation = default)
            {
                // Nothing is released on shutdown; the registrations and event subscriptions stay
                // in place.
                return TaskEx.Completed;
            }

            /// <summary>
            /// Registers one clear action on ClearSignInInfo. The action captures the settings
            /// manager instance and the locator, and it runs later on the background thread when
            /// ClearAsync executes its clear phase.
            /// </summary>
            private static void ConfigureClearSignInInfo(IServiceLocator serviceLocator, ILogging logging)
            {
                using (var settingsManagerService = serviceLocator.GetService<ISettingsManager>())
                using (var clearInstance = serviceLocator.GetService<ClearSignInInfo>())
                {
                    var settingsManager = settingsManagerService.Instance;
                    clearInstance.Instance.AddClearAction(async () =>
                    {
                        // The deletes are awaited one after another. If one throws, the remaining
                        // deletes and the view-model reset are skipped, and ClearSignInInfo logs
                        // the fault and moves on to its next action.
                        await settingsManager.DeleteSignInAttemptUsernameAsync().ConfigureAwait(continueOnCapturedContext: false);
                        await settingsManager.DeleteCurrentSignedInUsernameSignedInThroughAdalAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // Delete terms and contions cache
                        await settingsManager.DeleteAcceptedGenericTermsAndConditionsAsync().ConfigureAwait(continueOnCapturedContext: false);
                        await settingsManager.DeleteAcceptedCustomerTermsAndConditionsAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // Remove any other settings that are specific to user
                        await settingsManager.ResetAsync<Settings>().ConfigureAwait(continueOnCapturedContext: false);
                        // Reset view models that are aware of the using being switched away from.
                        ResetViewModels(serviceLocator, logging);
                    });
                }
            }

            private static void ConfigureCleanupOfUserData(IServiceLocator serviceLocator, ILogging logging)
            {
                // Every SignInViewModel the locator returns gets the handler, and each handle is
                // disposed at the end of its iteration.
                foreach (var signInViewModelService in serviceLocator.GetServicesOfType<SignInViewModel>())
                using (signInViewModelService)
                {
                    // Make sure user's data is cleared, when a different user gets recognized to be signed-in.
                    signInViewModelService.Instance.AfterSignedIn -= HandleUserChanged;
                    signInViewModelService.Instance.AfterSignedIn += HandleUserChanged;
                    // The local function below is only a declaration, so the loop body ends at
                    // this continue.
                    continue;

                    void HandleUserChanged(SignedInEventArgs args)
                    {
                        // A sign-in by the same user keeps view-model state; only a change of user
                        // resets it.
                        if (!args.UserChanged)
                        {
                            return;
                        }

                        ResetViewModels(serviceLocator, logging);
                    }
                }
            }

            /// <summary>
            /// Calls Reset on every ViewModelBase the locator returns. Each exception is logged per
            /// view model, so one failing reset does not stop the others.
            /// </summary>
            private static void ResetViewModels(IServiceLocator serviceLocator, ILogging logging)
            {
                foreach (var viewModelService in serviceLocator.GetServicesOfType<ViewModelBase>())
                using (viewModelService)
                {
                    try
                    {
                        viewModelService.Instance.Reset();
                    }
                    catch (Exception e)
                    {
                        logging.Error(e);
                    }
                }
            }

            /// <summary>
            /// Result of the returned task: false when nothing needs to be shown, true after the
            /// user accepts and acceptance is stored, and canceled on decline or when storing
            /// fails.
            /// </summary>
            private static Task ShowTermsAndConditionsIfNeedAsync(ITermsAndConditionsDialog termsAndConditionsDialog, IAuthorizationService authorizationService, ISettingsManager settingsManager, ISettings settings)
            {
                // The task completes only through TrySetResult or TrySetCanceled, either below or
                // in the dialog callbacks.
                var taskCompletionSource = TcsEx<bool>.Asynchronous;

                var acceptedtermsAndConditionsGeneric = settingsManager.GetAcceptedGenericTermsAndConditions();
                var acceptedTermsAndConditionsCustomer = settingsManager.GetAcceptedCustomerTermsAndConditions();

                var termsAndConditionsGeneric = settings.GenericTermsAndConditions;
                var termsAndConditionsCustomer = settings.CustomerTermsAndConditions;

                // string.Join treats a null text as empty. With only a generic text "A", the
                // result is "A\n\n". With neither document present, it is "\n\n", which
                // IsNullOrWhiteSpace treats as blank.
                var termsAndConditions = string.Join("\n\n", termsAndConditionsGeneric?.Text, termsAndConditionsCustomer?.Text);

                // The dialog is skipped when there is no text, or when every document present
                // equals the accepted copy. For example, if there is no generic document and the
                // customer document equals the accepted one, nothing is shown. If a generic
                // document differs from the accepted one, the dialog is shown.
                if (string.IsNullOrWhiteSpace(termsAndConditions) // No terms and conditions available
                    || (termsAndConditionsGeneric == default && Equals(termsAndConditionsCustomer, acceptedTermsAndConditionsCustomer)) // Customer accepted
                    || (Equals(termsAndConditionsGeneric, acceptedtermsAndConditionsGeneric) && termsAndConditionsCustomer == default) // Generic accepted
                    || (Equals(termsAndConditionsGeneric, acceptedtermsAndConditionsGeneric) && Equals(termsAndConditionsCustomer, acceptedTermsAndConditionsCustomer)) // Both accepted
                    )
                {
                    // If the terms and conditions do not need to be shown, simply cancel
                    taskCompletionSource.TrySetResult(false);
                    return taskCompletionSource.Task;
                }

                // On accept, both current documents are stored as accepted, null ones included. A
                // later call then compares against them.
                var options = new ConfirmationDialogOptions(Strings.Header_TermsAndConditions, termsAndConditions, Strings.Caption_Accept, () =>
                {
                    try
                    {
                        settingsManager.SetAcceptedGenericTermsAndConditions(termsAndConditionsGeneric);
                        settingsManager.SetAcceptedCustomerTermsAndConditions(termsAndConditionsCustomer);

                        taskCompletionSource.TrySetResult(true);
                    }
                    catch
                    {
                        taskCompletionSource.TrySetCanceled();
                    }

                    return Task.CompletedTask;
                }, Strings.Caption_Decline, () =>
                {
                    // On decline, a failed or canceled authentication check, or a user who is not
                    // signed in, cancels at once. Otherwise the user is signed out, and the task
                    // is canceled whatever the sign-out outcome.
                    return authorizationService.IsAuthenticated()
                        .ContinueWith(t =>
                        {
                            if (t.IsCanceled || t.IsFaulted || !t.Result)
                            {
                                taskCompletionSource.TrySetCanceled();
                                return Task.CompletedTask;
                            }

                            return authorizationService.SignOutAsync().ContinueWith(_ => taskCompletionSource.TrySetCanceled());
                        });
                });

                // Show is not awaited; the returned task completes only through the accept or
                // decline callbacks.
                termsAndConditionsDialog.Show(options);

                return taskCompletionSource.Task;
            }
        }
    }
}
