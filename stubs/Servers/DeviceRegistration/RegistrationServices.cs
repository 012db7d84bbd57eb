// Part of the stand-in for the product's servers (not in the repository): 017's device registration contracts over the
// DeviceRegistrationServer's registrations (the device's registration service, the admin's registrations and
// statistics services), with the optional query arguments ([OptArgs]: filter, sorting, paging) each operation declares.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.API.Common.Device;
using MiroNor.DeviceRegistration.API.Common.Registrations;
using MiroNor.DeviceRegistration.Common.Model;
using AddSampleOptionalArguments = MiroNor.DeviceRegistration.API.Common.Statistics.AddSampleOptionalArguments;
using Sample = MiroNor.DeviceRegistration.API.Common.Statistics.StatisticsSample;
using StatisticsContract = MiroNor.DeviceRegistration.API.Common.Statistics.IServiceContract;

namespace MiroNor.Servers.DeviceRegistration
{
    /// <summary>What a device calls: register (its own id; returns the token), then with the token: unregister, settings, logs.</summary>
    public sealed class RegistrationService : IRegistrationServiceContract
    {
        private readonly DeviceRegistrationServer _server;

        public RegistrationService(DeviceRegistrationServer server) => _server = server;

        public Task<RegistrationResponse> RegisterAsync(RegistrationData model) => Task.FromResult(_server.Register(model));

        public Task MarkAsUnregisteredAsync() => Task.FromResult(_server.WithCaller(e => { _server.Unregister(e); return 0; }));

        public Task SendSettingsAsync(IDictionary<string, IDictionary<string, object>> settings) =>
            Task.FromResult(_server.WithCaller(e => e.Settings = settings ?? new Dictionary<string, IDictionary<string, object>>()));

        public async Task UploadLogAsync(string logFileName, Stream logFile)
        {
            var content = new MemoryStream();
            if (logFile != null)
                await logFile.CopyToAsync(content);
            _server.WithCaller(e => e.Logs[logFileName] = content.ToArray());
        }

        public Task<IEnumerable<string>> GetLogsAsync()
        {
            var arguments = Query.Arguments(typeof(IRegistrationServiceContract));
            return Task.FromResult(_server.WithCaller(e => arguments.Apply(e.Logs.Keys)));
        }
    }

    /// <summary>The admin's view of the registrations.</summary>
    public sealed class RegistrationsService : IRegistrationsServiceContract
    {
        private readonly DeviceRegistrationServer _server;

        public RegistrationsService(DeviceRegistrationServer server) => _server = server;

        public Task<IEnumerable<Registration>> GetAsync()
        {
            var arguments = Query.Arguments(typeof(IRegistrationsServiceContract));
            var filter = arguments.Get<RegistrationFilter>();
            return Task.FromResult(arguments.Apply(filter.Filter(_server.All())));
        }

        public Task<Registration> GetByIdAsync(Guid deviceRegistrationId) => Task.FromResult(_server.With(deviceRegistrationId, _server.Snapshot));

        public Task UpdateNameAsync(Guid deviceRegistrationId, string name) => Update(deviceRegistrationId, e => e.Registration.Name = name);

        public Task UpdateStatusAsync(Guid deviceRegistrationId, RegistrationStatus status) => Update(deviceRegistrationId, e => e.Registration.Status = status);

        public Task DeleteAsync(Guid deviceRegistrationId) => Update(deviceRegistrationId, _server.Delete);

        public Task<IDictionary<string, IDictionary<string, object>>> GetSettingsAsync(Guid deviceRegistrationId) =>
            Task.FromResult(_server.With(deviceRegistrationId, e => e.Settings));

        public Task<IEnumerable<RegistrationParameter2>> GetParametersAsync(Guid deviceRegistrationId)
        {
            var arguments = Query.Arguments(typeof(IRegistrationsServiceContract));
            return Task.FromResult(_server.With(deviceRegistrationId, e => arguments.Apply(e.Registration.Parameters)));
        }

        public Task<IEnumerable<string>> GetLogsAsync(Guid deviceRegistrationId)
        {
            var arguments = Query.Arguments(typeof(IRegistrationsServiceContract));
            return Task.FromResult(_server.With(deviceRegistrationId, e => arguments.Apply(e.Logs.Keys)));
        }

        public Task<byte[]> GetLogFileAsync(Guid deviceRegistrationId, string logFileName)
        {
            var content = _server.With(deviceRegistrationId, e => e.Logs.TryGetValue(logFileName, out var bytes) ? bytes
                : throw new MiroNor.Common.Exceptions.WebApiException($"There is no log '{logFileName}'.", System.Net.HttpStatusCode.NotFound));
            HttpRequestContext.Current.ResponseHeaders["Content-Disposition"] = new ContentDispositionHeaderValue("attachment") { FileName = logFileName }.ToString();
            return Task.FromResult(content);
        }

        public Task DeleteLogAsync(Guid deviceRegistrationId, string logFileName) => Update(deviceRegistrationId, e => e.Logs.Remove(logFileName));

        public Task AddOrUpdateParametersAsync(Guid deviceRegistrationId, IEnumerable<RegistrationParameter> parameters) =>
            Update(deviceRegistrationId, e =>
            {
                var updates = parameters.Select(DeviceRegistrationServer.ToStored).ToList();
                e.Registration.Parameters = e.Registration.Parameters.Where(p => updates.All(u => u.Name != p.Name)).Concat(updates).ToList();
            });

        public Task LifeSignAsync(Guid deviceRegistrationId) => Update(deviceRegistrationId, e => e.Registration.LifeSign = _server.Clock.UtcNow);

        public Task<IEnumerable<StatisticsSample>> GetStatisticsSamplesAsync(Guid deviceRegistrationId, StatisticsSampleType sampleType)
        {
            var arguments = Query.Arguments(typeof(IRegistrationsServiceContract));
            return Task.FromResult(_server.With(deviceRegistrationId, e => arguments.Apply(
                from sample in e.Samples
                from value in sample.Values
                where value.SampleType == sampleType
                select new StatisticsSample { Timestamp = sample.Timestamp, ValueTimestamp = value.Timestamp, Value = value.Value })));
        }

        public Task UpdateOwnerAsync(Guid deviceRegistrationId, Guid userId) => Update(deviceRegistrationId, e => e.Registration.UserId = userId);

        private Task Update(Guid id, Action<DeviceRegistrationServer.Entry> change) =>
            Task.FromResult(_server.With(id, e => { change(e); e.Registration.LastUpdate = _server.Clock.UtcNow; return 0; }));
    }

    /// <summary>The admin's statistics samples of a registration (the server adds one at each registration).</summary>
    public sealed class StatisticsService : StatisticsContract
    {
        private readonly DeviceRegistrationServer _server;

        public StatisticsService(DeviceRegistrationServer server) => _server = server;

        public Task<IEnumerable<Sample>> GetSamplesAsync(Guid registrationId)
        {
            var arguments = Query.Arguments(typeof(StatisticsContract));
            return Task.FromResult(_server.With(registrationId, e => arguments.Apply(e.Samples)));
        }

        public Task AddSampleAsync(Guid registrationId, Sample sample)
        {
            var keep = Query.Arguments(typeof(StatisticsContract)).Get<AddSampleOptionalArguments>().MaxToKeepValue;
            return Task.FromResult(_server.With(registrationId, e => { DeviceRegistrationServer.AddSample(e, sample, keep); return 0; }));
        }
    }

    /// <summary>The optional query arguments an operation declares, read from the current request.</summary>
    internal static class Query
    {
        public static OptionalArguments Arguments(Type contract, [CallerMemberName] string operation = null)
        {
            var arguments = new OptionalArguments(contract.GetMethod(operation).GetCustomAttributes<OptArgsAttribute>());
            arguments.Parse(HttpUtility.ParseQueryString(HttpRequestContext.Current.RequestUri.RequestUri.Query));
            return arguments;
        }

        /// <summary>
        /// Filtering (FilterField matched against FilterPattern, * and ? as wildcards), then sorting (OrderBy: a property;
        /// strings by themselves), then paging; the declared ones only.
        /// </summary>
        public static IEnumerable<T> Apply<T>(this OptionalArguments arguments, IEnumerable<T> items)
        {
            if (arguments.TryGet<OptionalArguments.Filtering>(out var filtering) && filtering.FilterField.HasValue && filtering.FilterPattern.HasValue)
            {
                var pattern = new Regex("^" + Regex.Escape(filtering.FilterPattern.Value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                items = items.Where(i => pattern.IsMatch(Convert.ToString(Field(i, filtering.FilterField.Value), CultureInfo.InvariantCulture) ?? ""));
            }
            if (arguments.TryGet<OptionalArguments.Sorting>(out var sorting) && (sorting.OrderBy.HasValue || sorting.OrderDescending.HasValue))
            {
                Func<T, object> key = i => Field(i, sorting.OrderBy.OrElse(""));
                items = sorting.OrderDescending.OrElse(false) ? items.OrderByDescending(key) : items.OrderBy(key);
            }
            if (arguments.TryGet<OptionalArguments.Paging>(out var paging))
                items = items.Skip(paging.Skip.OrElse(0)).Take(paging.Take.OrElse(int.MaxValue));
            return items.ToList();
        }

        private static object Field(object item, string name) =>
            item is string ? item : item?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(item);
    }
}
