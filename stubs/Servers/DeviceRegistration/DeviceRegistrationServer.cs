// Part of the stand-in for the product's servers (not in the repository): the device registration server, 017's
// contracts (registration for the devices, registrations and statistics for the admin clients) over registrations kept
// in memory, served through 011's RequestDispatcher. It also tells the MessageCentre where a device listens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MiroNor.Authorization.Common;
using MiroNor.Common.Exceptions;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Parameters;
using MiroNor.Common.Timing;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Common.Registrations;
using MiroNor.DeviceRegistration.Common.Extensions;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.Servers.MessageCentre;
using Sample = MiroNor.DeviceRegistration.API.Common.Statistics.StatisticsSample;
using SampleValue = MiroNor.DeviceRegistration.API.Common.Statistics.StatisticsSampleValue;
using StatisticsContract = MiroNor.DeviceRegistration.API.Common.Statistics.IServiceContract;

namespace MiroNor.Servers.DeviceRegistration
{
    /// <summary>
    /// Registrations by the id the device chose. A registration gets a token (kept until the device unregisters or an
    /// admin deletes it) that the device sends as the DeviceRegistration header; its calls fail with 417 when the token is
    /// missing or unknown (the device then registers again). Status: Registered|Active until NextRegistration (last
    /// registration + interval) passed, then Late, and Lost one interval later. Each registration also records a
    /// statistics sample from its parameters.
    /// </summary>
    public sealed class DeviceRegistrationServer : IRegistrationLookup
    {
        public const string DefaultPath = "miroNor/deviceRegistration";
        public const int SamplesKept = 100;

        private const RegistrationStatus Liveness = RegistrationStatus.Active | RegistrationStatus.Late | RegistrationStatus.Lost;

        private static readonly Dictionary<string, StatisticsSampleType> SampledParameters = new Dictionary<string, StatisticsSampleType>
        {
            ["OperatingSystemVersion"] = StatisticsSampleType.OperatingSystemVersion, ["Language"] = StatisticsSampleType.Language,
            ["BatteryLevel"] = StatisticsSampleType.BatteryLevel, ["IsChargerConnected"] = StatisticsSampleType.ChargerStatus,
            ["Network"] = StatisticsSampleType.Network, ["RemoteSettingsHash"] = StatisticsSampleType.SettingsHash,
        };

        private readonly object _lock = new object();
        private readonly Dictionary<Guid, Entry> _registrations = new Dictionary<Guid, Entry>();
        private readonly Dictionary<string, Entry> _tokens = new Dictionary<string, Entry>();

        public DeviceRegistrationServer(IClock clock = null)
        {
            Clock = clock ?? MiroNor.Common.Timing.Clock.Default;
        }

        public IClock Clock { get; }

        /// <summary>
        /// Serves the registration, registrations and statistics contracts under {path}/api/{version}/{route} for each
        /// version they declare (the "DR" setting RegistrationUri names {path}/api/1.0/registration).
        /// </summary>
        public static DeviceRegistrationServer AddTo(ServerHost host, string path = DefaultPath, IClock clock = null)
        {
            var server = new DeviceRegistrationServer(clock);
            var services = new Dictionary<Type, object>
            {
                [typeof(IRegistrationServiceContract)] = new RegistrationService(server),
                [typeof(IRegistrationsServiceContract)] = new RegistrationsService(server),
                [typeof(StatisticsContract)] = new StatisticsService(server),
            };
            foreach (var service in services)
                foreach (var version in VersionAttribute.GetValues(service.Key))
                    host.AddService($"{path.Trim('/')}/api/{version.Major}.{version.Minor}/{RouteHintAttribute.GetValue(service.Key)}", service.Key, service.Value);
            return server;
        }

        internal RegistrationResponse Register(RegistrationData model)
        {
            var context = HttpRequestContext.Current;
            var user = PrincipalIdentity.Current;
            lock (_lock)
            {
                var now = Clock.UtcNow;
                var id = model.Id == Guid.Empty ? Guid.NewGuid() : model.Id;
                if (!_registrations.TryGetValue(id, out var entry))
                    _registrations[id] = entry = new Entry { Registration = new Registration { Id = id, InitialRegistration = now, Name = model.DeviceName ?? "" } };

                var r = entry.Registration;
                r.DeviceId = model.DeviceId;
                r.CompanyId = model.CompanyId;
                r.ApplicationKey = model.ApplicationKey;
                r.Version = model.Version;
                r.Interval = model.Interval;
                r.DeviceName = model.DeviceName;
                r.DevicePlatform = model.DevicePlatform;
                r.Parameters = (model.Parameters ?? Enumerable.Empty<RegistrationParameter>()).Select(ToStored).ToList();
                if (user != null)
                {
                    r.UserId = user.Id;
                    r.UserName = user.Name;
                    r.DomainId = user.Domain?.Huid ?? Guid.Empty;
                    r.DomainName = user.Domain?.Name;
                }
                r.LastRegistration = r.LifeSign = r.LastUpdate = now;
                r.NextRegistration = now + model.Interval;
                r.Status = (r.Status & RegistrationStatus.Permanent) | RegistrationStatus.Registered | RegistrationStatus.Active;
                entry.Host = context.Connection?.ClientAddress;
                if (entry.Token == null)
                    _tokens[entry.Token = Guid.NewGuid().ToString("N")] = entry;

                AddSample(entry, new Sample { Timestamp = now, Values = SampleValues(r, now).ToList() }, SamplesKept);
                return new RegistrationResponse(id, entry.Token);
            }
        }

        /// <summary>Runs <paramref name="action" /> on the registration whose token the request carries (417 when there is none).</summary>
        internal T WithCaller<T>(Func<Entry, T> action)
        {
            HttpRequestContext.Current.RequestHeaders.TryGetRegistrationToken(out var token);
            lock (_lock)
            {
                if (token == null || !_tokens.TryGetValue(token, out var entry))
                    throw new WebApiException("The device registration token is missing or unknown: register again.", HttpStatusCode.ExpectationFailed);
                return action(entry);
            }
        }

        /// <summary>Runs <paramref name="action" /> on the registration <paramref name="id" /> (404 when unknown).</summary>
        public T With<T>(Guid id, Func<Entry, T> action)
        {
            lock (_lock)
            {
                if (!_registrations.TryGetValue(id, out var entry))
                    throw new WebApiException($"There is no registration {id}.", HttpStatusCode.NotFound);
                return action(entry);
            }
        }

        internal void Unregister(Entry entry)
        {
            Forget(entry);
            entry.Registration.Status = RegistrationStatus.Deregistered;
            entry.Registration.LastUpdate = Clock.UtcNow;
        }

        internal void Delete(Entry entry)
        {
            Forget(entry);
            _registrations.Remove(entry.Registration.Id);
        }

        public List<Registration> All()
        {
            lock (_lock)
                return _registrations.Values.Select(Snapshot).ToList();
        }

        /// <summary>A copy of the registration with its status as of now.</summary>
        public Registration Snapshot(Entry entry)
        {
            var r = entry.Registration;
            var status = r.Status;
            if (status.HasFlag(RegistrationStatus.Registered))
            {
                var late = Clock.UtcNow - r.NextRegistration;
                status = (status & ~Liveness) | (late <= TimeSpan.Zero ? RegistrationStatus.Active : late <= r.Interval ? RegistrationStatus.Late : RegistrationStatus.Lost);
            }
            return new Registration
            {
                Id = r.Id, DomainId = r.DomainId, DomainName = r.DomainName, DeviceId = r.DeviceId, CompanyId = r.CompanyId,
                ApplicationKey = r.ApplicationKey, Version = r.Version, Interval = r.Interval, DeviceName = r.DeviceName,
                DevicePlatform = r.DevicePlatform, UserId = r.UserId, UserName = r.UserName, Name = r.Name, Status = status,
                Parameters = r.Parameters.ToList(), InitialRegistration = r.InitialRegistration, LifeSign = r.LifeSign,
                NextRegistration = r.NextRegistration, LastRegistration = r.LastRegistration, LastUpdate = r.LastUpdate, InstanceId = r.InstanceId,
            };
        }

        internal static void AddSample(Entry entry, Sample sample, int keep)
        {
            entry.Samples.Add(sample);
            entry.Samples.RemoveRange(0, Math.Max(0, entry.Samples.Count - keep));
        }

        internal static RegistrationParameter2 ToStored(RegistrationParameter p) =>
            new RegistrationParameter2 { Name = p.Name, ValueType = p.ValueType, ParameterValue = TypedValue.Parse(p.ValueType, p.StringValue) };

        public IEnumerable<RegisteredDevice> Find(string cid, string appKey, Guid? userId)
        {
            lock (_lock)
                return _registrations.Values
                    .Where(e => e.Registration.Status.HasFlag(RegistrationStatus.Registered)
                                && string.Equals(e.Registration.CompanyId, cid, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(e.Registration.ApplicationKey, appKey, StringComparison.OrdinalIgnoreCase)
                                && (userId == null || e.Registration.UserId == userId))
                    .Select(ToDevice).ToList();
        }

        public RegisteredDevice Get(Guid registrationId)
        {
            lock (_lock)
                return _registrations.TryGetValue(registrationId, out var entry) ? ToDevice(entry) : null;
        }

        /// <summary>The registration as the MessageCentre sees it; the port only while the device says it is available.</summary>
        private static RegisteredDevice ToDevice(Entry entry)
        {
            var r = entry.Registration;
            string Parameter(string name) => r.Parameters.FirstOrDefault(p => p.Name == name)?.ParameterValue?.Value?.ToString();
            var available = !bool.TryParse(Parameter("mc.IsCommunicationPortAvailable"), out var isAvailable) || isAvailable;
            return new RegisteredDevice
            {
                RegistrationId = r.Id, CompanyId = r.CompanyId, ApplicationKey = r.ApplicationKey, UserId = r.UserId, UserName = r.UserName,
                Host = entry.Host,
                CommunicationPort = available && r.Status.HasFlag(RegistrationStatus.Registered) && int.TryParse(Parameter("mc.CommunicationPort"), out var port) ? port : (int?)null,
            };
        }

        private IEnumerable<SampleValue> SampleValues(Registration r, DateTime now)
        {
            yield return new SampleValue { Timestamp = now, SampleType = StatisticsSampleType.RegistrationStatus, Value = TypedValue.ForValue(r.Status.ToString()) };
            yield return new SampleValue { Timestamp = now, SampleType = StatisticsSampleType.ApplicationVersion, Value = TypedValue.ForValue(r.Version ?? "") };
            foreach (var p in r.Parameters.Where(p => SampledParameters.ContainsKey(p.Name)))
                yield return new SampleValue { Timestamp = now, SampleType = SampledParameters[p.Name], Value = p.ParameterValue };
        }

        private void Forget(Entry entry)
        {
            if (entry.Token != null)
                _tokens.Remove(entry.Token);
            entry.Token = null;
        }

        /// <summary>A registration and what the device sent with it.</summary>
        public sealed class Entry
        {
            public Registration Registration;
            public string Token;
            public string Host;
            public IDictionary<string, IDictionary<string, object>> Settings = new Dictionary<string, IDictionary<string, object>>();
            public readonly SortedDictionary<string, byte[]> Logs = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            public readonly List<Sample> Samples = new List<Sample>();
        }
    }
}
