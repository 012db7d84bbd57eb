/*
 * Ties device registration to the sign-in lifecycle of an authorization service. WithRegistration
 * either hooks registration into a service that supports behaviours, or wraps any other service in
 * a decorator. The decorator registers after sign-in or authorization and unregisters on sign-out.
 * On the hook path a failed registration or unregistration becomes an exception. The decorator
 * instead reports a failed sign-in registration through SignInFailed and a false result.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Portable.Services;
using Xamarin.Essentials;
using MiroNor.DeviceRegistration.Portable.Resources;

namespace MiroNor.DeviceRegistration.Portable.Extensions
{
    public static class AuthorizationServiceExtensions
    {
        public static IAuthorizationService WithRegistration(this IAuthorizationService authorizationService,
            IDeviceRegistrar registrar)
        {
            // Behaviour path: the same instance is returned with registration run before sign-in
            // or authorization finishes, and unregistration run before sign-out. A false result
            // from the registrar throws, so the surrounding operation sees the failure as an
            // exception.
            if (authorizationService is IAuthorizationServiceWithBehaviours service)
            {
                service.AddOnBeforeFinishSignInBehaviour(async () =>
                {
                    if (!(await registrar.TryRegisterAsync()))
                        throw new Exception(Strings.Error_RegistrationFailed);
                });

                service.AddOnBeforeFinishAuthorizeBehaviour(async () =>
                {
                    if (!(await registrar.TryRegisterAsync()))
                        throw new Exception(Strings.Error_RegistrationFailed);
                });

                service.AddOnBeforeSignOutBehaviour(async () =>
                {
                    if (!(await registrar.Unregister()))
                        throw new Exception(Strings.Error_UnregisteringFailed);
                });

                return service;
            }

            // An already wrapped service is returned as is, so calling WithRegistration twice does
            // not add a second registration per sign-in.
            if (authorizationService is AuthorizationWithRegistration)
            {
                return authorizationService;
            }

            return new AuthorizationWithRegistration(authorizationService, registrar);
        }

        /// <summary>
        /// Decorator that forwards most members to the wrapped service and adds registrar calls
        /// around sign-in, authorization and sign-out.
        /// </summary>
        private class AuthorizationWithRegistration : IAuthorizationService
        {
            private readonly IDeviceRegistrar _registrar;
            private readonly IAuthorizationService _service;
            /// <summary>
            /// Carries this wrapper's registration failures. Every SignInFailed subscriber is added
            /// here and to the inner service at the same time.
            /// </summary>
            private event Action<string> _signInFailed;

            public AuthorizationWithRegistration(IAuthorizationService service,
                IDeviceRegistrar registrar)
            {
                _service = service;
                _registrar = registrar;
            }

            public async Task<bool> SignInAsync(string username)
            {
                if (!(await _service.SignInAsync(username)))
                {
                    return false;
                }

                // Registration runs only after the inner sign-in succeeded. SignInSucceeded is
                // this wrapper's own event, so it fires only when both steps succeed.
                if ((await _registrar.TryRegisterAsync()))
                {
                    SignInSucceeded?.Invoke();
                    return true;
                }
                
                // The inner sign-in is not undone here even though false is returned.
                _signInFailed?.Invoke(Strings.Error_RegistrationFailed);
                return false;
            }

            public Task<bool> RenewAccessTokenAsync(string invalidAccessToken = null)
            {
                return _service.RenewAccessTokenAsync(invalidAccessToken);
            }

            public Task<bool> SignOutAsync()
            {
                // The unregister task is neither awaited nor checked, so sign-out proceeds
                // whatever its result.
                _registrar.Unregister();
                return _service.SignOutAsync();
            }

            public async Task<bool> TryAuthorize()
            {
                if (!(await _service.TryAuthorize()))
                {
                    return false;
                }

                // The registration result is ignored: true is returned whenever the inner
                // authorization succeeds.
                await _registrar.TryRegisterAsync();
                
                return true;
            }

            public Task<bool> IsAuthenticated()
            {
                return _service.IsAuthenticated();
            }

            public Task<string> GetAccessTokenAsync()
            {
                return _service.GetAccessTokenAsync();
            }

            public event Action RenewAccessTokenFailed
            {
                add => _service.RenewAccessTokenFailed += value;
                remove => _service.RenewAccessTokenFailed -= value;
            }

            public event Action<string> SignInFailed
            {
                // A subscriber hears both the inner service's sign-in failures and this wrapper's
                // registration failures.
                add
                {
                    _signInFailed += value;
                    _service.SignInFailed += value;
                }
                remove
                {
                    _signInFailed -= value;
                    _service.SignInFailed -= value;
                }
            }

            /// <summary>
            /// Not forwarded to the inner service, so handlers hear only sign-ins completed through
            /// this wrapper.
            /// </summary>
            public event Action SignInSucceeded;

            public event Action SignOut
            {
                add => _service.SignOut += value;
                remove => _service.SignOut -= value;
            }

            public event Action SignedOut
            {
                add => _service.SignedOut += value;
                remove => _service.SignedOut -= value;
            }
        }
    }
}
