/*
 * Tests the policy manager and a permission manager built on PermissionManagerBase. Policies from
 * IPolicies that are listed in IPoliciesSettings are set, and set policies that are not listed are
 * reset. Resets run before sets, and resets run in reverse registration order. A BasePolicy
 * subclass acts only when its metadata key is present, and registering a name again replaces the
 * earlier policy. For permissions, a subclass asks each distinct registered request, lets optional
 * ones fail without blocking, and the portable locator's default manager denies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Policies;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using Xunit;

namespace MiroNor.Tests.Portable
{
    public class PolicyAndPermissionTests
    {
        /// <summary>
        /// Logs "set " or "reset " plus Name and Tag on each change, and every change reports
        /// success; the tests assert this log's order.
        /// </summary>
        private sealed class DevicePolicy : IPolicy
        {
            private readonly List<string> _log;
            /// <summary>
            /// Set from the constructor and reported by IsSet; Kiosk and Lock start set, which is
            /// why they get reset.
            /// </summary>
            private bool _isSet;

            public DevicePolicy(string name, List<string> log, bool isSet = false, string tag = "")
            {
                Name = name;
                _log = log;
                _isSet = isSet;
                Tag = tag;
            }

            public string Name { get; }
            private string Tag { get; }
            /// <summary>
            /// The metadata is ignored; only the log entry and the state change matter.
            /// </summary>
            public Task<bool> TrySet(IReadOnlyDictionary<string, string> metadata, CancellationToken token = default) => Change(true, "set ");
            public Task<bool> TryReset(IReadOnlyDictionary<string, string> metadata, CancellationToken token = default) => Change(false, "reset ");
            public Task<bool> IsSet(IReadOnlyDictionary<string, string> metadata, CancellationToken token = default) => Task.FromResult(_isSet);

            private Task<bool> Change(bool isSet, string what)
            {
                _log.Add(what + Name + Tag);
                _isSet = isSet;
                return Task.FromResult(true);
            }
        }

        /// <summary>A policy that works only with its metadata (like the ADAL pre-authentication) and else stays dormant.</summary>
        private sealed class TenantPolicy : BasePolicy
        {
            private readonly List<string> _log;
            private bool _isSet;

            public TenantPolicy(List<string> log) : base(new NeverSetPolicy("Tenant"), Logging.Null) => _log = log;

            public override string Name => "Tenant";
            /// <summary>
            /// The value under this key in the settings metadata arrives as target, and it appears
            /// in the log line.
            /// </summary>
            protected override string MetadataKey => "tenant";

            protected override Task<bool> TrySet(IReadOnlyDictionary<string, string> all, string target, CancellationToken token = default)
            {
                _log.Add("set Tenant " + target);
                // The assignment inside FromResult sets the flag and yields true in one step.
                return Task.FromResult(_isSet = true);
            }

            protected override Task<bool> TryReset(IReadOnlyDictionary<string, string> all, string target, CancellationToken token = default)
            {
                _log.Add("reset Tenant " + target);
                _isSet = false;
                return Task.FromResult(true);
            }

            protected override Task<bool> IsSet(IReadOnlyDictionary<string, string> all, string target, CancellationToken token = default) => Task.FromResult(_isSet);
        }

        private sealed class Policies : IPolicies
        {
            private readonly IPolicy[] _policies;
            /// <summary>
            /// The params array keeps registration order, which the reverse-order resets follow.
            /// </summary>
            public Policies(params IPolicy[] policies) => _policies = policies;
            public IEnumerator<IPolicy> GetEnumerator() => ((IEnumerable<IPolicy>)_policies).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class PoliciesSettings : IPoliciesSettings
        {
            public string Policies { get; set; }
            public string PoliciesMetadata { get; set; }
        }

        [Fact]
        public async Task ThePolicyManagerSetsTheListedPoliciesAndResetsTheOthersInReverseOrder()
        {
            var log = new List<string>();
            var locator = new SimpleServiceLocator();
            locator.SetupPortable();
            locator.Register<IPolicies>(new Policies(new DevicePolicy("DeviceAdmin", log), new TenantPolicy(log),
                new DevicePolicy("Kiosk", log, isSet: true), new DevicePolicy("Lock", log, isSet: true),
                new ImplicitSetPolicy("Camera"), new NeverSetPolicy("Wipe")));
            // Both settings are JSON strings: a list of policy names, and a list whose single
            // element is itself an escaped JSON object string holding the tenant value.
            var settings = new PoliciesSettings { Policies = "[\"DeviceAdmin\",\"Tenant\",\"Camera\",\"Wipe\"]", PoliciesMetadata = "[\"{\\\"tenant\\\":\\\"acme\\\"}\"]" };
            locator.Register<IPoliciesSettings>(settings);
            // SetupPortable is what makes an IPolicyManager available from the locator.
            var manager = locator.GetService<IPolicyManager>().Instance;

            // as the app joins them: the registered IPolicies (022), then the policies of the settings (004)
            manager.Register(locator.GetServicesOfType<IPolicies>().Select(p => p.Instance));
            await manager.Set(locator.GetPoliciesSettings());
            // Trace: Lock and Kiosk are set but unlisted, so they reset first, Lock before Kiosk;
            // then DeviceAdmin and Tenant are set in registration order. Camera and Wipe add no
            // log lines.
            Assert.Equal(new[] { "reset Lock", "reset Kiosk", "set DeviceAdmin", "set Tenant acme" }, log);

            log.Clear();
            await manager.Reset(locator.GetPoliciesSettings());
            // Reset undoes the listed policies in reverse order, Tenant before DeviceAdmin; Kiosk
            // and Lock log nothing here.
            Assert.Equal(new[] { "reset Tenant acme", "reset DeviceAdmin" }, log);

            log.Clear();
            settings.PoliciesMetadata = null; // without its metadata the tenant policy stays dormant
            await manager.Set(locator.GetPoliciesSettings());
            // Only DeviceAdmin logs: Kiosk and Lock are already reset, and Tenant is skipped
            // without its metadata.
            Assert.Equal(new[] { "set DeviceAdmin" }, log);
        }

        [Fact]
        public async Task ARegisteredAgainPolicyReplacesTheOneOfTheSameName()
        {
            var log = new List<string>();
            var manager = new PolicyManager(Logging.Null);

            manager.Register(new DevicePolicy("DeviceAdmin", log, tag: " (old)"));
            manager.Register(new DevicePolicy("DeviceAdmin", log, tag: " (new)"));
            // Set takes an explicit list of names and an empty metadata dictionary.
            await manager.Set(new[] { "DeviceAdmin" }, new Dictionary<string, string>());

            // Only the newer policy logs, so the replaced one is no longer called.
            Assert.Equal(new[] { "set DeviceAdmin (new)" }, log);
        }

        private sealed class Permission : IPermission
        {
            /// <summary>
            /// Id and Name hold the same string.
            /// </summary>
            public Permission(string id) => Id = Name = id;
            public string Id { get; }
            public string Name { get; }
        }

        /// <summary>A platform permission manager (as 008's derives from PermissionManagerBase) asking each registered request.</summary>
        private sealed class AskingPermissionManager : PermissionManagerBase
        {
            /// <summary>
            /// GrantAll runs TryGrantAll and discards its boolean result.
            /// </summary>
            public override Task GrantAll(CancellationToken token) => TryGrantAll(token);

            public override async Task<bool> TryGrantAll(CancellationToken token)
            {
                // Only requests that can report a result are checked. They are asked one by one,
                // and the first denied request that is not Optional ends the pass with false, so
                // later requests are not asked.
                foreach (var request in GetPermissionRequests().OfType<IPermissionRequestWithResult>())
                    if (!await request.IsGranted(token) && request.Demand != PermissionDemand.Optional)
                        return false;
                return true;
            }

            /// <summary>
            /// The cast requires the request to implement IPermissionRequestWithResult; any other
            /// request throws InvalidCastException.
            /// </summary>
            public override Task<bool> TryGrant(IPermissionRequest request, CancellationToken token) => ((IPermissionRequestWithResult)request).IsGranted(token);
            public override Task<bool> TryGrant(IPermission permission, string reason, CancellationToken token) => Task.FromResult(false);
            public override Task<bool> IsGranted(IPermission permission, CancellationToken token) => Task.FromResult(false);
        }

        [Fact]
        public async Task RegisteredPermissionRequestsAreAskedOnceEachAndThePortableDefaultDenies()
        {
            var token = CancellationToken.None;
            var manager = new AskingPermissionManager();
            var asked = 0;
            // Each ask increments the counter and returns true, so the counter shows how often
            // this request was asked.
            var phone = PermissionRequest.Create(new[] { new Permission("READ_PHONE_STATE") }, _ => Task.FromResult(++asked > 0), PermissionDemand.Required, "calls");
            var denied = PermissionRequest.Create(new[] { new Permission("CAMERA") }, _ => Task.FromResult(false), PermissionDemand.Mandatory);

            manager.Register(ImplicitGrantedPermissionRequest.Create(new Permission("INTERNET")));
            manager.Register(AlwaysDeniedPermissionRequest.Create(new Permission("RECEIVE_SMS"))); // optional: does not block
            manager.Register(phone);
            // The same request is registered twice, yet asked stays 1 after one pass, so the base
            // holds it once.
            manager.Register(phone);
            Assert.True(await manager.TryGrantAll(token));
            Assert.Equal(1, asked);
            manager.Register(denied);
            // A denied Mandatory request makes the whole pass fail.
            Assert.False(await manager.TryGrantAll(token));
            manager.Unregister(denied);
            // After Unregister the denied request is no longer asked, and the pass succeeds again.
            Assert.True(await manager.TryGrantAll(token));

            var portable = new SimpleServiceLocator();
            portable.SetupPortable();
            var nullManager = portable.GetService<IPermissionManager>().Instance;
            // The portable locator's default permission manager denies both a full grant and a
            // single request.
            Assert.False(await nullManager.TryGrantAll(token));
            Assert.False(await nullManager.TryGrant(phone, token));
        }
    }
}
