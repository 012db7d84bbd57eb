/*
 * Requests Android runtime and special permissions by starting a transparent helper activity and
 * waiting on a task that its callbacks complete. A grant call registers a pair of callbacks under
 * a new Guid and starts PermissionActivity with that Guid. The activity finds the manager, runs
 * the first callback to show explanation dialogs or system prompts, and passes each prompt result
 * to the second. When no queued group remains, the second callback may send the user to the app
 * settings page or to special-permission screens before finishing. A persisted preferences store
 * of "never ask again" flags and an in-memory set of accepted explanations decide, across calls,
 * which permissions are asked again and when a Don't ask again button is offered.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.View;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Device;
using MiroNor.Common.Droid.Resources;
using MiroNor.Common.Extensions;
using MiroNor.Common.Resources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Strings = MiroNor.Common.Droid.Resources.Strings;

namespace MiroNor.Common.Droid.Application.Permissions
{
    public class PermissionManager : PermissionManagerBase
    {
        /// <summary>
        /// Pairs a permission with the request that asked for it, so demand and reason travel with
        /// it. Equality and hashing delegate to the wrapped permission, so Contains checks in
        /// GetRequestedPermissions match a wrapper against a plain IPermission.
        /// </summary>
        private class RequestedPermission : IPermission, IEquatable<IPermission>
        {
            public RequestedPermission([NotNull] IPermission permission, [NotNull] IPermissionRequest permissionRequest)
            {
                Permission   = permission;
                Request      = permissionRequest;
            }

            public string Id => Permission?.Id;
            public string Name => Permission?.Name;

            public IPermissionRequest Request { get; }
            public IPermission Permission { get; }

            public override int GetHashCode()
            {
                return Permission?.GetHashCode() ?? 0;
            }

            public bool Equals(IPermission other)
            {
                return Permission.Equals(other);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                return obj is IPermission x && Equals(x);
            }
        }

        /// <summary>
        /// Holds no request logic of its own; it only runs the callback pair that the manager
        /// registered under the Guid passed in the intent extra.
        /// </summary>
        [Activity(Theme = "@style/MainTheme.Transparent",
            Name = "miroNor.Common.Droid.Activities.PermissionActivity",
            ExcludeFromRecents = true)]
        private class PermissionActivity : AppCompatActivity
        {
            /// <summary>
            /// Item1 starts the request sequence once, on create; Item2 receives each prompt's
            /// results as booleans.
            /// </summary>
            private Tuple<Action<PermissionActivity>, Action<PermissionActivity, bool[]>> _permissionsRequest;
            /// <summary>
            /// Subscribed by RequestNeverAskAgainAndSpecialPermission to move on after a settings
            /// or special-permission screen returns.
            /// </summary>
            internal event Action<int, Result, Intent> ActivityResultReceived;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                Title = string.Empty;
                base.OnCreate(savedInstanceState);

                try
                {
                    // A missing, unparsable or empty id means there is no request to serve.
                    if (!Guid.TryParse(Intent.GetStringExtra(ParameterIdName), out var id) ||
                        id == Guid.Empty)
                    {
                        Finish();
                        return;
                    }

                    // The system creates this activity, so the manager instance is looked up
                    // through the service locator instead of being passed in; any other
                    // IPermissionManager implementation also ends the activity.
                    var manager = ServiceLocator.Instance.GetService<IPermissionManager>()?.Instance as PermissionManager;
                    if (manager == null)
                    {
                        Finish();
                        return;
                    }

                    // The entry is missing once the request has completed or been cancelled, since
                    // both paths remove it.
                    if (!manager.TryGetPermissionsRequest(id, out var action))
                    {
                        Finish();
                        return;
                    }

                    _permissionsRequest = action;
                    _permissionsRequest.Item1(this);
                }
                catch
                {
                    // Any exception while starting just closes the activity.
                    Finish();
                }
            }

            public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
            {
                try
                {
                    // The boolean array is index-aligned with the ids passed to
                    // RequestPermissions.
                    _permissionsRequest.Item2(this, grantResults.Select(g => g == global::Android.Content.PM.Permission.Granted).ToArray());
                }
                catch
                {
                    Finish();
                }
            }

            /// <summary>
            /// Not calling base keeps the activity open while a dialog or prompt is still pending.
            /// </summary>
            public override void OnBackPressed()
            {
                // Disable back button
            }

            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Every result goes to the subscribers; the request code is not filtered.
                ActivityResultReceived?.Invoke(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Intent extra key carrying the request Guid as a string.
        /// </summary>
        private const string ParameterIdName = "Id";

        /// <summary>
        /// Per-app preferences file keyed by permission id, opened on each access. A stored "True"
        /// means the user chose Don't ask again; any stored entry makes the store non-empty, which
        /// RequestAction2 uses to decide on the settings step.
        /// </summary>
        private static ISharedPreferences NeverAskAgainPermission => Android.App.Application.Context.GetSharedPreferences(typeof(PermissionManager).FullName + ".NeverAskAgainPermission", FileCreationMode.Private);

        private readonly Context _context;

        /// <summary>
        /// Pending requests by Guid, looked up by PermissionActivity.OnCreate; entries are removed
        /// when a request ends or is cancelled.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Tuple<Action<PermissionActivity>, Action<PermissionActivity, bool[]>>> _permissionRequests =
            new ConcurrentDictionary<Guid, Tuple<Action<PermissionActivity>, Action<PermissionActivity, bool[]>>>();

        /// <summary>
        /// Before Android 6.0 (API 23) permissions are granted at install, so each public operation
        /// short-circuits to success.
        /// </summary>
        private readonly bool _grantedByDefault = Build.VERSION.SdkInt < BuildVersionCodes.M;

        /// <summary>
        /// Case-insensitive ids of permissions whose explanation dialog the user confirmed with OK
        /// while this manager existed; a non-mandatory dialog only offers Don't ask again when at
        /// least one of its permissions is in here.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _permissionRequestsMarkedAsAccepted =
            new ConcurrentDictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

        public PermissionManager([NotNull] Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Repeats whole rounds, each starting the helper activity again, until every collected
        /// permission is granted or may no longer be asked; cancellation is checked before each
        /// round.
        /// </summary>
        public override async Task GrantAll([NotNull] CancellationToken token)
        {
            if (_grantedByDefault) return;

            var permissionsToRequest = GetRequestedPermissions();

            do
            {
                token.ThrowIfCancellationRequested();
                await TryGrant(permissionsToRequest, static () => false, token);
            } while (!MustNotAskAgainOrGranted(permissionsToRequest));
        }

        public override async Task<bool> TryGrantAll([NotNull] CancellationToken token)
        {
            if (_grantedByDefault) return true;

            var permissionsToRequest = GetRequestedPermissions();

            // A false round result is rechecked, so permissions now marked as never ask again
            // still count as success.
            if (await TryGrant(permissionsToRequest, static () => false, token)) return true;

            return MustNotAskAgainOrGranted(permissionsToRequest);
        }

        public override Task<bool> TryGrant([NotNull] IPermissionRequest permissionRequest, [NotNull] CancellationToken token)
        {
            if (_grantedByDefault) return Task.FromResult(true);

            Register(permissionRequest);

            // A request without permissions gives an empty array, which MustNotAskAgainOrGranted
            // treats as satisfied, so no activity is started and the result is true.
            var requestedPermissions = permissionRequest.Permissions?.Select(p => new RequestedPermission(p, permissionRequest)).ToArray() ?? Array.Empty<RequestedPermission>();

            return TryGrant(requestedPermissions, static () => false, token);
        }

        public override Task<bool> TryGrant([NotNull] IPermission permission, [CanBeNull] string reason, [NotNull] CancellationToken token)
        {
            if (_grantedByDefault) return Task.FromResult(true);

            // Wrapping it in a mandatory request means it is always asked again and its dialogs
            // never show Don't ask again.
            var requestedPermission = new[]
            {
                new RequestedPermission(
                    permission,
                    PermissionRequest.Create(new[] { permission }, PermissionDemand.Mandatory, reason))
            };

            return TryGrant(requestedPermission, static () => false, token);
        }

        public override Task<bool> IsGranted([NotNull] IPermission permission, [NotNull] CancellationToken token)
        {
            if (_grantedByDefault) return Task.FromResult(true);

            return Task.FromResult(IsGranted(permission));
        }

        private bool TryGetPermissionsRequest(Guid id, out Tuple<Action<PermissionActivity>, Action<PermissionActivity, bool[]>> action)
        {
            return _permissionRequests.TryGetValue(id, out action);
        }

        /// <summary>
        /// Builds one multicast delegate that runs the actions in order; an exception stops the
        /// remaining actions and is swallowed, so a failing request call also skips MarkAsAccepted
        /// chained after it.
        /// </summary>
        private Action ChainActions(params Action[] actions)
        {
            var chainedAction =
                actions.Aggregate((Action)null, (current, action) => current += action);

            return () =>
            {
                try
                {
                    chainedAction();
                }
#pragma warning disable CC022
                catch (Exception e)
                {
                    // Nothing to do
                }
#pragma warning restore CC022
            };
        }

        /// <summary>
        /// GetOrAdd keeps the first value, so marking the same id twice changes nothing.
        /// </summary>
        private void MarkAsAccepted(params RequestedPermission[] permissions)
        {
            foreach (var permission in permissions)
            {
                _permissionRequestsMarkedAsAccepted.GetOrAdd(permission.Id, static _ => true);
            }
        }

        private bool IsMarkedAsAccepted(RequestedPermission permission)
        {
            return _permissionRequestsMarkedAsAccepted.TryGetValue(permission.Id, out var value) && value;
        }

        /// <summary>
        /// A wrapper is unwrapped first; special permissions check themselves against the context,
        /// and anything else is treated as a runtime permission checked by id with
        /// CheckSelfPermission.
        /// </summary>
        private bool IsGranted(IPermission permission)
        {
            switch (permission)
            {
                case RequestedPermission requestedPermission:
                    return IsGranted(requestedPermission.Permission);
                case SpecialPermission specialPermission:
                    return specialPermission.IsGranted(_context);
            }

            return _context.CheckSelfPermission(permission.Id) == global::Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// Only a stored value that parses as a true boolean counts; other stored entries leave the
        /// permission askable.
        /// </summary>
        private bool IsMarkedAsNeverAskAgain(RequestedPermission permission)
        {
            return NeverAskAgainPermission.Contains(permission.Id) &&
                   bool.TryParse(NeverAskAgainPermission.GetString(permission.Id, null), out var value) &&
                   value;
        }

        /// <summary>
        /// Mandatory permissions are asked again regardless of any stored flag.
        /// </summary>
        private bool MustAskAgain(RequestedPermission permission)
        {
            return permission.Request.Demand == PermissionDemand.Mandatory || !IsMarkedAsNeverAskAgain(permission);
        }

        /// <summary>
        /// Returns the handler for the dialog's Don't ask again button, or null to hide it: hidden
        /// if any permission is mandatory or none was accepted before. Example: two Required
        /// permissions, one confirmed earlier, show the button; pressing it stores "True" for each
        /// still-askable one and completes the given task with false.
        /// </summary>
        [CanBeNull]
        private Action GetNeverAskAgainCallbackIfNeed(TaskCompletionSource<bool> tcs, params RequestedPermission[] permissions)
        {
            if (permissions.Any(p => p.Request.Demand == PermissionDemand.Mandatory))
            {
                return null;
            }

            if (permissions.All(p => !IsMarkedAsAccepted(p)))
            {
                return null;
            }

            return () =>
            {
                foreach (var permission in permissions)
                {
                    if (MustAskAgain(permission))
                    {
                        NeverAskAgainPermission
                            .Edit()
                            .PutString(permission.Id, bool.TrueString)
                            .Commit();
                    }
                }

                tcs.TrySetResult(false);
            };
        }

        /// <summary>
        /// True when every permission is granted or may not be asked again, so an empty list gives
        /// true. Granted permissions also lose their stored flag, so a later revoke makes them
        /// askable again.
        /// </summary>
        private bool MustNotAskAgainOrGranted(IEnumerable<RequestedPermission> permissions)
        {
            foreach (var permission in permissions)
            {
                if (IsGranted(permission))
                {
                    RemoveMarkedNeverAskAgainPermission(permission.Id);
                    continue;
                }

                if (MustAskAgain(permission))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns at once when nothing is to be asked. Otherwise registers the two callbacks,
        /// starts the helper activity and awaits a task completed by the final result step, a Don't
        /// ask again handler or cancellation.
        /// </summary>
        private async Task<bool> TryGrant([NotNull] RequestedPermission[] requestedPermission, Func<bool> needTryAgain, [NotNull] CancellationToken token)
        {
            if (MustNotAskAgainOrGranted(requestedPermission))
            {
                return true;
            }

            var id = Guid.NewGuid();

            var tcs = TcsEx<bool>.Asynchronous;
            // Shared by the local functions across separate activity callbacks; a null queue means
            // grouping has not run yet for this round.
            Queue<IGrouping<IPermissionRequest, RequestedPermission>> queue = null;
            RequestedPermission[] permissions = null;
            // Incremented for each system prompt; results are handled in order and their code is
            // not compared.
            var requestCode = 0;
            PermissionActivity currentActivity = null;

            // On the first call, grouping splits permissions into a direct batch and queued groups
            // that need an explanation; each later call takes the next queued group.
            void RequestAction(PermissionActivity activity)
            {
                if (token.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                }

                currentActivity = activity;
                permissions = null;

                IPermissionRequest permissionRequest = null;
                var hasAlert = false;

                if (queue == null)
                {
                    queue = ProcessPermissions(activity, requestedPermission, out permissions);
                }

                // Queued groups are only taken when the direct batch is empty. Example: with no
                // direct batch and two queued groups, the first is dequeued here and the second
                // waits until RequestAction2 calls back.
                while ((permissions == null || permissions.IsEmpty()) && !queue.IsEmpty())
                {
                    if (queue.TryDequeue(out var group))
                    {
                        permissionRequest = group.Key;
                        permissions       = group.Select(p => p).ToArray();
                        hasAlert          = true;
                    }

                }

                // Nothing left to ask, so go straight to the result step with an empty result set.
                if (permissions == null || permissions.IsEmpty())
                {
                    RequestAction2(activity, new bool[] { });
                    return;
                }

                // With a reason, OK on the dialog starts the system prompt and then records
                // acceptance; a queued group without a reason is requested directly below.
                if (hasAlert && !string.IsNullOrWhiteSpace(permissionRequest?.Reason))
                {
                    ShowAlert(
                        activity,
                        GetNotificationBody(permissions, permissionRequest.Reason),
                        ChainActions(() =>
                        {
                            // The system answers through OnRequestPermissionsResult, which calls
                            // RequestAction2.
                            ActivityCompat.RequestPermissions(activity, permissions.Select(p => p.Id).ToArray(), ++requestCode);
                        }, () => { MarkAsAccepted(permissions); }),
                        GetNeverAskAgainCallbackIfNeed(tcs, permissions));

                    return;
                }

                ActivityCompat.RequestPermissions(activity, permissions.Select(p => p.Id).ToArray(), ++requestCode);
            }

            // Result step: refreshes stored flags for the batch just asked, continues with the
            // next queued group, and when none remain may offer settings or special screens before
            // finishing.
            void RequestAction2(PermissionActivity activity, bool[] grantResults)
            {
                if (token.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                }

                // The batch can be empty here, in which case nothing is synced.
                SyncNeverAskAgainPermission(activity, permissions);

                if (!queue.IsEmpty())
                {
                    RequestAction(activity);
                    return;
                }

                // The check covers the whole store, not only this request's permissions.
                if (NeverAskAgainPermission.All.IsEmpty())
                {
                    NextActions();
                    return;
                }

                // Only permissions that are still askable and not granted reach the settings and
                // special-permission step; its outcome is mapped onto this request's task.
                RequestNeverAskAgainAndSpecialPermission(activity, requestedPermission.Where(r => MustAskAgain(r) && !IsGranted(r)), token).ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                        return;
                    }

                    if (t.IsFaulted && t.Exception != null)
                    {
                        tcs.TrySetException(t.Exception);
                        return;
                    }

                    NextActions();
                });

                // needTryAgain lets a caller restart grouping in the same activity; every caller
                // in this class passes a function returning false.
                void NextActions()
                {
                    if (needTryAgain?.Invoke() ?? false)
                    {
                        queue = null;
                        RequestAction(activity);
                        return;
                    }

                    activity.Finish();
                    // The result is recomputed from the current state rather than from the prompt
                    // results.
                    tcs.TrySetResult(MustNotAskAgainOrGranted(requestedPermission));
                }
            }

            // Registered before the activity starts because OnCreate looks the entry up by id.
            _permissionRequests[id] = new Tuple<Action<PermissionActivity>, Action<PermissionActivity, bool[]>>(RequestAction, RequestAction2);

            var intentFlags = ActivityFlags.PreviousIsTop | ActivityFlags.ReorderToFront;

            // NewTask lets the activity be started from a context that may not be an activity.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                intentFlags = intentFlags | ActivityFlags.NewTask;
            }

            Intent newIntent = new Intent(_context, typeof(PermissionActivity));

            var bundle = new Bundle();
            bundle.PutString(ParameterIdName, id.ToString());
            newIntent.PutExtras(bundle);

            newIntent.AddFlags(intentFlags);
            // Cancellation completes the task and drops the entry, so an OnCreate arriving later
            // finishes straight away.
            token.Register(() =>
            {
                tcs.TrySetCanceled();
                _permissionRequests.TryRemove(id, out _);
            });
            _context.StartActivity(newIntent);

            try
            {
                return await tcs.Task;
            }
            finally
            {
                // Runs for success, failure and cancellation alike, removing the entry and closing
                // the last activity used.
                _permissionRequests.TryRemove(id, out _);
                currentActivity?.Finish();
            }
        }

        private void RemoveMarkedNeverAskAgainPermission(string permissionId)
        {
            _ = NeverAskAgainPermission.Edit().Remove(permissionId).Commit();
        }

        /// <summary>
        /// A granted permission loses its flag. A denied one for which the system no longer shows a
        /// rationale, and which has no entry yet, gets one; its value does not count as never ask
        /// again, but the non-empty store sends RequestAction2 to the settings step.
        /// </summary>
        private void SyncNeverAskAgainPermission(Activity activity, IEnumerable<IPermission> permissionList)
        {
            foreach (var permission in permissionList)
            {
                if (IsGranted(permission))
                {
                    RemoveMarkedNeverAskAgainPermission(permission.Id);
                }
                else if (!ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission.Id) &&
                         !NeverAskAgainPermission.Contains(permission.Id))
                {
                    NeverAskAgainPermission.Edit().PutString(permission.Id, string.Empty).Commit();
                }
            }
        }

        /// <summary>
        /// Groups by request. A group where the system would show a rationale is queued for an
        /// explanation if it is mandatory or only some members have one, and skipped this round
        /// otherwise. Groups with no rationale at all go into the direct batch. Example: a Required
        /// group of two with one rationale gives 1 &lt; 2 and is queued; with two rationales it is
        /// skipped.
        /// </summary>
        private static Queue<IGrouping<IPermissionRequest, RequestedPermission>> ProcessPermissions(
            Activity activity,
            RequestedPermission[] requestedPermission,
            out RequestedPermission[] permissions)
        {
            var queue = new Queue<IGrouping<IPermissionRequest, RequestedPermission>>();
            var permissionList = new List<RequestedPermission>();

            foreach (var group in requestedPermission.GroupBy(p => p.Request))
            {
                if (group.IsEmpty())
                {
                    continue;
                }

                var count = group.Count(p => ActivityCompat.ShouldShowRequestPermissionRationale(activity, p.Id));

                if (count > 0)
                {
                    if (group.Key.Demand == PermissionDemand.Mandatory ||
                        count < group.Count())
                    {
                        queue.Enqueue(group);
                    }

                    continue;
                }

                permissionList.AddRange(group.Select(p => p));
            }

            permissions = permissionList.ToArray();
            return queue;
        }

        /// <summary>
        /// Handles what the system prompt cannot grant: denied dangerous permissions get one dialog
        /// leading to the app details settings page, then special permissions are shown one at a
        /// time through their own intents. The task ends true when the chain finishes, false
        /// through Don't ask again, or cancelled by the token.
        /// </summary>
        private Task RequestNeverAskAgainAndSpecialPermission(PermissionActivity activity, IEnumerable<RequestedPermission> requestedPermissions, CancellationToken token)
        {
            var tcs = TcsEx<bool>.Asynchronous;

            token.Register(() => tcs.TrySetCanceled());

            var permissions = new List<RequestedPermission>();
            var specialPermissions = new Queue<RequestedPermission>();

            foreach (var permission in requestedPermissions)
            {
                // Permissions of any other kind are left out of this step.
                switch (permission.Permission)
                {
                    case DangerousPermission _:
                        permissions.Add(permission);
                        break;
                    case SpecialPermission _:
                        specialPermissions.Enqueue(permission);
                        break;
                }
            }


            if (!permissions.IsEmpty())
            {
                void OpenApplicationDetailsSettings()
                {
                    // Opens this app's details page in system settings; its return continues with
                    // the special-permission queue.
                    var intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
                    intent.SetFlags(ActivityFlags.NoHistory);
                    var intentUri = Android.Net.Uri.FromParts("package", _context.PackageName, null);
                    intent.SetData(intentUri);

                    StartForResult(intent);
                }


                ShowAlert(activity,
                          Strings.ExplanationForRedirectingToPermissionPage,
                          ChainActions(OpenApplicationDetailsSettings,
                                       () => MarkAsAccepted(permissions.ToArray())),
                          GetNeverAskAgainCallbackIfNeed(tcs, permissions.ToArray()));
            }
            else if (!specialPermissions.IsEmpty())
            {
                RequestSpecialPermissionIfNeed();
            }
            else
            {
                tcs.TrySetResult(true);
            }

            return tcs.Task;

            // Unsubscribes first so each launched screen triggers exactly one step, then moves to
            // the next special permission.
            void ActivityResultReceived(int resultRequestCode, Result resultCode, Intent data)
            {
                activity.ActivityResultReceived -= ActivityResultReceived;
                RequestSpecialPermissionIfNeed();
            }

            void StartForResult(Intent intent)
            {
                activity.ActivityResultReceived += ActivityResultReceived;

                // Request code 1 is fixed; the handler does not check it.
                activity.StartActivityForResult(intent, 1);
            }

            void RequestSpecialPermissionIfNeed()
            {
                // An empty queue ends the chain successfully.
                if (!specialPermissions.TryDequeue(out var permission))
                {
                    tcs.TrySetResult(true);
                    return;
                }

                var specialPermission = (SpecialPermission)permission.Permission;

                void Act()
                {
                    StartForResult(specialPermission.GetIntent(_context));
                }

                // Without a reason the screen opens directly, so no Don't ask again choice is
                // offered for it.
                if (string.IsNullOrWhiteSpace(permission.Request.Reason))
                {
                    Act();
                    return;
                }

                ShowAlert(
                    activity,
                    GetNotificationBody(permission.Request.Demand, permission, permission.Request.Reason),
                    ChainActions(Act, () => MarkAsAccepted(permission)),
                    GetNeverAskAgainCallbackIfNeed(tcs, permission));
            }
        }

        /// <summary>
        /// Shows a non-cancelable dialog whose message is HTML (bold names, line breaks); OK always
        /// runs okCallback, and the negative button appears only when a never-ask handler is given.
        /// </summary>
        private void ShowAlert([NotNull] Activity activity, [NotNull] string message, [NotNull] Action okCallback, [CanBeNull] Action neverAskAgainCallback)
        {
            ISpanned Html(string html)
            {
                return Build.VERSION.SdkInt >= BuildVersionCodes.N
                           ? Android.Text.Html.FromHtml(html, FromHtmlOptions.ModeLegacy)
                           : Android.Text.Html.FromHtml(message);
            }

            AlertDialog.Builder builder = new AlertDialog.Builder(new ContextThemeWrapper(activity, Resource.Style.MainTheme_Dialog));
            builder.SetCancelable(false);
            builder.SetTitle(Strings.MissingRequirements);
            builder.SetMessage(Html(message));
            AlertDialog alert = null;

            void OkAction(object sender, DialogClickEventArgs args)
            {
                // alert is assigned before Show, so the handlers always see the created dialog.
                alert?.Dispose();
                okCallback();
            }

            builder.SetPositiveButton(FrameworkStrings.Ok, OkAction);

            void NeverAskAction(object sender, DialogClickEventArgs args)
            {
                alert?.Dispose();
                neverAskAgainCallback();
            }

            if (neverAskAgainCallback != null)
            {
                builder.SetNegativeButton(FrameworkStrings.DontAskAgain, NeverAskAction);
            }

            alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Collects permissions from non-optional requests in descending Demand order; a permission
        /// listed in several requests keeps the first request in that order. A null request list
        /// gives an empty array.
        /// </summary>
        private RequestedPermission[] GetRequestedPermissions()
        {
            var permissionsToRequest = new List<RequestedPermission>();
            var requests = GetPermissionRequests();

            if (requests == null)
            {
                return permissionsToRequest.ToArray();
            }

            requests
                .Where(r => r.Demand != PermissionDemand.Optional)
                .OrderByDescending(r => r.Demand)
                .ForEach(r => r.Permissions?.ForEach(
                                 p =>
                                 {
                                     if (permissionsToRequest.Contains<IPermission>(p))
                                     {
                                         return;
                                     }

                                     permissionsToRequest.Add(new RequestedPermission(p, r));
                                 }));

            return permissionsToRequest.ToArray();
        }

        /// <summary>
        /// Chooses a template by demand, inserts the bold permission name, then appends the reason
        /// line.
        /// </summary>
        private string GetNotificationBody(PermissionDemand permissionDemand, IPermission permission, string reason)
        {
            var template = permissionDemand switch
            {
                PermissionDemand.Optional => Strings.ThePermissionIsOptional_Template,
                PermissionDemand.Mandatory => Strings.ThePermissionIsMandatory_Template,
                PermissionDemand.Required => Strings.ThePermissionIsRequired_Template,
                _ => Strings.ThePermissionHasUnknownDemand_Template
            };

            return GetNotificationBodyWithReason(
                string.Format(template, GetPermissionNameForNotificationBody(permission)),
                reason);
        }

        private string GetNotificationBodyWithReason(string message, string reason)
        {
            return $"{message}<br/>{string.Format(Strings.ReasonOfPermissionRequest_Template, reason)}";
        }

        private string GetPermissionNameForNotificationBody(IPermission permission)
        {
            return $"<b>{permission.Name}</b>";
        }

        /// <summary>
        /// Example: three permissions A, B, C give "A, B" and "C" to the plural template; seven
        /// give the first five names and the count 2 to the overflow template; an empty list gives
        /// an empty message.
        /// </summary>
        private string GetNotificationBody(IList<RequestedPermission> permissions, string reason)
        {
            const int maxPermissionToShow = 5;

            if (permissions.Count == 0)
            {
                return string.Empty;
            }

            if (permissions.Count == 1)
            {
                var permission = permissions.First();
                return GetNotificationBody(permission.Request.Demand, permission, reason);
            }

            if (permissions.Count <= maxPermissionToShow)
            {
                var permissionNames = string.Join(", ", permissions.Take(permissions.Count - 1).Select(GetPermissionNameForNotificationBody));
                var message = string.Format(Strings.ThePermissionsAreRequired_Template,
                                            permissionNames,
                                            GetPermissionNameForNotificationBody(permissions.Last()));

                return GetNotificationBodyWithReason(message, reason);
            }

            var preMessage = string.Join(", ", permissions.Take(maxPermissionToShow).Select(GetPermissionNameForNotificationBody));
            var postMessage = string.Format(Strings.MorePermissionsAreRequired_Template, preMessage, permissions.Count - maxPermissionToShow);
            return GetNotificationBodyWithReason(postMessage, reason);
        }
    }
}
