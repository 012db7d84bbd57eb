/*
 * Policy that makes the app an active device administrator and removes it again. TrySet opens a
 * helper activity that shows the system's add-device-admin screen and passes the user's answer
 * back through a static completion source. TryReset removes the admin directly and waits until the
 * receiver's OnDisabled callback completes its own source. The static sources let the nested
 * activity and receiver, which Android creates on its own, reach the waiting call, and they let
 * concurrent calls share one pending operation. IsSet asks the device policy manager whether the
 * receiver is an active admin.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Droid.Resources;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using Java.Lang;
using MiroNor.Common.Application;
using Exception = System.Exception;

namespace MiroNor.Common.Droid.Application.Policies
{
  internal class DeviceAdmin : IPolicy
  {
    /// <summary>
    /// Outcome handed from the activity or receiver to the waiting TrySet or TryReset; Reason is
    /// set only on failure and ends up in the warning log.
    /// </summary>
    private class OperationResult
    {
      private OperationResult()
      {
      }

      public static OperationResult Completed() => new()
      {
        Succeeded = true
      };

      public static OperationResult Failed(string reason) => new()
      {
        Succeeded = false,
        Reason = reason
      };

      public bool Succeeded { get; private set; }

      public string Reason { get; private set; }
    }

    /// <summary>
    /// Pending set operation, or null when none; static because DeviceAdminActivity reads it with
    /// no reference to a DeviceAdmin instance.
    /// </summary>
    private static TaskCompletionSource<OperationResult> _setPolicyTcs;

    /// <summary>
    /// Pending reset operation, completed by DeviceAdminReceiver.OnDisabled.
    /// </summary>
    private static TaskCompletionSource<OperationResult> _resetPolicyTcs;

    private readonly Android.Content.Context _context;

    private readonly ILogging _logging;

    public DeviceAdmin([NotNull] Android.Content.Context context, [NotNull] ILogging logging)
    {
      _context = context ?? throw new ArgumentNullException(nameof(context));
      _logging = logging ?? throw new ArgumentNullException(nameof(logging));
    }

    public string Name { get; } = nameof(DeviceAdmin);

    /// <summary>
    /// Returns true at once when the admin is already active; otherwise starts the flow or joins a
    /// pending one.
    /// </summary>
    public async Task<bool> TrySet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default)
    {
      if (await IsSet(metadata, cancellationToken))
      {
        return true;
      }
      
      var tcs = TcsEx<OperationResult>.Asynchronous;
      // Cancelling the token ends the wait as canceled, which the continuation below turns into
      // false.
      cancellationToken.Register(() => tcs.TrySetCanceled());

      TaskCompletionSource<OperationResult> sourceExist = Interlocked.CompareExchange(ref _setPolicyTcs,
                                                                                      tcs,
                                                                                      null);

      // A concurrent caller waits on the pending operation instead of opening a second screen; it
      // awaits that task directly, so a cancellation or exception there is thrown to it rather
      // than turned into false.
      if (sourceExist is not null)
      {
        return (await sourceExist.Task).Succeeded;
      }

      var intent = new Intent(_context, typeof(DeviceAdminActivity));
      // Starting an activity from a context that need not be an activity requires the NewTask
      // flag.
      intent.SetFlags(ActivityFlags.NewTask);
      _context.StartActivity(intent);

      return await tcs.Task.ContinueWith(task =>
      {
        if (task.IsFaulted)
        {
          _logging.Error(task.Exception);
        }
        else if (task.IsCanceled)
        {
          _logging.Warning($"Set operation for '{Name}' policy has been canceled");
        }
        else if (!task.Result.Succeeded)
        {
          _logging.Warning($"Set operation for '{Name}' policy has been terminated. {task.Result.Reason}");
        }

        // Clearing the field lets the next call start a fresh operation.
        Interlocked.Exchange(ref _setPolicyTcs, null);
        return task.Status == TaskStatus.RanToCompletion && task.Result.Succeeded;
      });
    }

    public async Task<bool> TryReset(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default)
    {
      // Nothing to remove counts as success.
      if (!await IsSet(metadata, cancellationToken))
      {
        return true;
      }

      var tcs = TcsEx<OperationResult>.Asynchronous;
      cancellationToken.Register(() => tcs.TrySetCanceled());

      TaskCompletionSource<OperationResult> sourceExist = Interlocked.CompareExchange(ref _resetPolicyTcs,
                                                                                      tcs,
                                                                                      null);

      if (sourceExist is not null)
      {
        return (await sourceExist.Task).Succeeded;
      }

      // RemoveActiveAdmin does not wait for removal; the wait below ends when
      // DeviceAdminReceiver.OnDisabled completes the source.
      GetDevicePolicyManager(_context).RemoveActiveAdmin(GetDeviceAdminReceiverComponentName(_context));

      return await tcs.Task.ContinueWith(task =>
      {
        if (task.IsFaulted)
        {
          _logging.Error(task.Exception);
        }
        else if (task.IsCanceled)
        {
          _logging.Warning($"Reset operation for '{Name}' policy has been canceled");
        }
        else if (!task.Result.Succeeded)
        {
          _logging.Warning($"Reset operation for '{Name}' policy has been terminated. {task.Result.Reason}");
        }

        Interlocked.Exchange(ref _resetPolicyTcs, null);
        return task.Status == TaskStatus.RanToCompletion && task.Result.Succeeded;
      });
    }

    public Task<bool> IsSet(IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken = default)
    {
      // The metadata and token are not used; the check completes synchronously.
      return Task.FromResult(IsAdminEnabled(_context));
    }

    private static DevicePolicyManager GetDevicePolicyManager(Android.Content.Context context) => (DevicePolicyManager)context.GetSystemService(Context.DevicePolicyService);

    /// <summary>
    /// Builds the component from the Java class name of the nested receiver, the same component its
    /// attributes register.
    /// </summary>
    private static ComponentName GetDeviceAdminReceiverComponentName(Android.Content.Context context) => new ComponentName(context, Class.FromType(typeof(DeviceAdminReceiver)).Name);

    private static bool IsAdminEnabled(Android.Content.Context context) => GetDevicePolicyManager(context).IsAdminActive(GetDeviceAdminReceiverComponentName(context));

    [Activity]
    private class DeviceAdminActivity : AppCompatActivity
    {
      private const int DeviceAdminRequestCode = 1;

      protected override void OnCreate(Bundle savedInstanceState)
      {
        base.OnCreate(savedInstanceState);

        var receiverComponentName = GetDeviceAdminReceiverComponentName(this);

        var intent = new Intent(DevicePolicyManager.ActionAddDeviceAdmin);
        intent.PutExtra(DevicePolicyManager.ExtraDeviceAdmin, receiverComponentName);
        intent.PutExtra(DevicePolicyManager.ExtraAddExplanation, Strings.Policy_DeviceAdmin_Add_Explanation);
        // The system answer comes back through OnActivityResult with this request code.
        StartActivityForResult(intent, DeviceAdminRequestCode);
      }

      protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
      {
        if (requestCode != DeviceAdminRequestCode)
        {
          return;
        }

        // With no pending set operation, for example one already canceled and cleared, the
        // activity just closes.
        if (_setPolicyTcs is null)
        {
          Finish();
          return;
        }

        try
        {
          // A refusal completes the source normally with a failed result, so TrySet logs a warning
          // and returns false instead of throwing.
          if (resultCode != Result.Ok)
          {
            _setPolicyTcs.TrySetResult(OperationResult.Failed("Rejected by user"));

            return;
          }

          // Even an OK result is checked against the policy manager before success is reported.
          if (!IsAdminEnabled(this))
          {
            _setPolicyTcs.TrySetResult(OperationResult.Failed("Wasn't activated"));
            return;
          }

          _setPolicyTcs.TrySetResult(OperationResult.Completed());
        }
        catch (Exception ex)
        {
          _setPolicyTcs.TrySetException(ex);
        }
        finally
        {
          // The activity closes on every path once the result has been handled.
          Finish();
        }
      }
    }

    /// <summary>
    /// Senders must hold the BIND_DEVICE_ADMIN permission; the metadata points to the XML resource
    /// that lists the requested policies.
    /// </summary>
    [BroadcastReceiver(Exported = true, Permission = Android.Manifest.Permission.BindDeviceAdmin)]
    [MetaData("android.app.device_admin", Resource = "@xml/device_admin_policies")]
    [IntentFilter(new[] { DevicePolicyManager.ActionDeviceAdminEnabled, DevicePolicyManager.ActionDeviceAdminDisabled, Intent.ActionMain })]
    private class DeviceAdminReceiver : Android.App.Admin.DeviceAdminReceiver
    {
      public override void OnDisabled(Android.Content.Context context, Intent intent)
      {
        base.OnDisabled(context, intent);

        // Completes a pending reset; when the admin is disabled with no reset pending, nothing is
        // completed.
        _resetPolicyTcs?.TrySetResult(OperationResult.Completed());
      }

      public override void OnEnabled(Android.Content.Context context, Intent intent)
      {
        base.OnEnabled(context, intent);
      }
    }
  }
}
