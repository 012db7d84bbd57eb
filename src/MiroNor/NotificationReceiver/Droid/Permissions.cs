/*
 * Builds the Android permission requests for the app by assigning each request property in the
 * constructor. Permissions granted at install get implicit requests. Permissions that need user
 * consent get a request made of a permission list, a check delegate, a Required or Optional
 * demand, and a reason caption from the string resources. Runtime permissions are checked one at a
 * time through the permission manager. Special permissions are read synchronously from the
 * application context.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.NotificationReceiver.Portable;
using MiroNor.NotificationReceiver.Portable.Resources;

namespace MiroNor.NotificationReceiver.Droid
{
    /// <summary>
    /// Реализация разрешений, используемых в приложении
    /// </summary>
    internal class Permissions : PermissionsBase
    {
        #region .Ctor
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="context">Контекст приложения</param>
        /// <param name="permissionManager">Менеджер разрешений</param>
        public Permissions(Context context, IPermissionManager permissionManager)
        {
            #region Методы проверки

            // Asks the manager about each permission in array order and returns false at the first
            // one not granted, so later permissions are never queried; an empty array yields true.
            // Cancellation is checked before every query.
            async Task<bool> Check(IPermission[] permissions, CancellationToken token)
            {
                foreach (var permission in permissions)
                {
                    token.ThrowIfCancellationRequested();

                    var result = await permissionManager.IsGranted(permission, token);

                    if (!result)
                    {
                        return false;
                    }
                }

                return true;
            }

            // The special permission's state is read directly from the context, so the token is
            // ignored and an already completed task is returned; the next three checks follow the
            // same pattern.
            Task<bool> CheckOnSystemAlertWindow(CancellationToken _)
            {
                return Task.FromResult(((SpecialPermission)Permission.SystemAlertWindow).IsGranted(context));
            }

            Task<bool> CheckOnChangeRingMode(CancellationToken _)
            {
                return Task.FromResult(((SpecialPermission)Permission.AccessNotificationPolicy).IsGranted(context));
            }

            Task<bool> CheckIfIgnoreBatteryOptimization(CancellationToken _)
            {
                return Task.FromResult(((SpecialPermission)Permission.IgnoreBatteryOptimizationSettings).IsGranted(context));
            }

            Task<bool> CheckIfWhiteListedForAutoRevokePermissions(CancellationToken _)
            {
                return Task.FromResult(((SpecialPermission)Permission.WhiteListAutoRevokePermission).IsGranted(context));
            }
            #endregion

            #region Разрешения, принимаемые разумом

            // These requests have no check delegate or reason caption, because the permissions are
            // granted at install time.
            CanReceivePns = ImplicitGrantedPermissionRequest.Create(Permission.GcmReceive);
            AccessNetwork = ImplicitGrantedPermissionRequest.Create(Permission.Internet, Permission.AccessNetworkState);
            ShowOverLockScreen = ImplicitGrantedPermissionRequest.Create(Permission.DisableKeyguard);
            ChangeWifiState = ImplicitGrantedPermissionRequest.Create(Permission.AccessWifiState, Permission.ChangeWifiState);
            Vibrate = ImplicitGrantedPermissionRequest.Create(Permission.Vibrate);

            #endregion

            #region Разрешения, требующие подтверждения
            // The system alert window is Required, while the ring mode change below is Optional,
            // so only the former is mandatory for the app.
            ShowSystemAlert = PermissionRequest.Create(new [] { Permission.SystemAlertWindow }, CheckOnSystemAlertWindow, PermissionDemand.Required, Strings.Caption_ReasonForShowSystemAlertPermissionRequest);
            ChangeRingMode = PermissionRequest.Create(new [] { Permission.AccessNotificationPolicy }, CheckOnChangeRingMode, PermissionDemand.Optional, Strings.Caption_ReasonForChangeRingModePermissionRequest);

            var readPhoneState = new IPermission[] { Permission.ReadPhoneState };
            // The lambda captures the same array passed as the request's permission list, so the
            // check covers exactly those permissions.
            ReadPhoneState = PermissionRequest.Create(readPhoneState, token => Check(readPhoneState, token), PermissionDemand.Required, Strings.Caption_ReasonForReadPhoneStatePermissionRequest);

            ReceiveSms = AlwaysDeniedPermissionRequest.Create(); // Этому разрешению не бывать

            var readWriteFileStorage = new IPermission[] { Permission.WriteExternalStorage, Permission.ReadExternalStorage };
            // The request gets a new array with the same two permissions in the same order as the
            // one the check iterates.
            ReadWriteFileStorage = PermissionRequest.Create(new [] { Permission.WriteExternalStorage, Permission.ReadExternalStorage }, token => Check(readWriteFileStorage, token), PermissionDemand.Required, Strings.Caption_ReasonForReadWriteFileStoragePermissionRequest);

            // API level 30 and above only; on older versions these two properties are not assigned
            // by this constructor.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                IgnoreBatteryOptimization = PermissionRequest.Create(new [] { Permission.IgnoreBatteryOptimizationSettings }, CheckIfIgnoreBatteryOptimization, PermissionDemand.Optional, Strings.Caption_ReasonForRequestIgnoreBatteryOptimizations);
                ForbidAutoRevokePermission = PermissionRequest.Create(new [] { Permission.WhiteListAutoRevokePermission }, CheckIfWhiteListedForAutoRevokePermissions, PermissionDemand.Optional, Strings.Caption_ReasonForActionAutoRevokePermissions);
            }

            #endregion
        }
        #endregion
    }
}
