/*
 * Runs DeviceRegistrationServer in an in-process ServerHost and drives it through two clients. The
 * device client registers two devices and uploads a log with its registration token. The admin
 * client then filters registrations by company, renames one, changes its status and reads back its
 * log and statistics samples. The theory checks RegistrationFilter in memory, with one filter
 * field per row, against two registrations that differ in every field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MiroNor.Common;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;
using MiroNor.Common.Parameters;
using MiroNor.DeviceRegistration.API.Common;
using MiroNor.DeviceRegistration.Common.Extensions;
using MiroNor.DeviceRegistration.Common.Model;
using MiroNor.Servers;
using MiroNor.Servers.DeviceRegistration;
using Xunit;
using Statistics = MiroNor.DeviceRegistration.API.Common.Statistics;

namespace MiroNor.Tests.DeviceRegistration
{
    /// <summary>The 017 clients of the admin (registrations, statistics) and the device, against the server.</summary>
    public class AdminClientTests
    {
        [Fact]
        public async Task The_admin_clients_find_change_and_read_what_devices_registered()
        {
            using var host = new ServerHost();
            DeviceRegistrationServer.AddTo(host);
            // Port 0 lets the host take a free port; BaseAddress then carries the real one.
            host.Start(0);
            var api = new Uri(host.BaseAddress, DeviceRegistrationServer.DefaultPath + "/api").AbsoluteUri;
            var device = new MiroNor.DeviceRegistration.API.Runtime.Device.Client(new WebApiClient().WithAddress(api), prependRouteAndVersionPrefix: true);
            var id = Guid.NewGuid();
            // The BatteryLevel parameter sent at registration shows up later as a statistics
            // sample of 0.8.
            var registered = await device.RegisterAsync(Data(id, "acme", new RegistrationParameter("BatteryLevel", ValueTypes.Decimal, "0.8")));
            await device.RegisterAsync(Data(Guid.NewGuid(), "globex"));
            // The token from registration goes into a default header of a second device client, so
            // the log upload is filed under this registration.
            var token = new Dictionary<string, object> { [HttpHeadersExtensions.DeviceRegistrationTokenHeaderName] = registered.Token };
            await new MiroNor.DeviceRegistration.API.Runtime.Device.Client(new WebApiClient().WithAddress(api).WithDefaultHeaders(token), prependRouteAndVersionPrefix: true)
                .UploadLogAsync("log_1.log", new MemoryStream(Encoding.UTF8.GetBytes("text")));

            var admin = new MiroNor.DeviceRegistration.API.Runtime.Client(new WebApiClient().WithAddress(api));
            var byCompany = new OptionalArguments();
            // Filtering on ACME finds only the acme device, so the company match ignores case and
            // leaves out globex.
            byCompany.Set(new RegistrationFilter { CompanyId = "ACME" });
            Assert.Equal(new[] { id }, (await admin.RegistrationsService.GetAsync(byCompany)).Select(r => r.Id));

            await admin.RegistrationsService.UpdateNameAsync(id, "Reception");
            await admin.RegistrationsService.UpdateStatusAsync(id, RegistrationStatus.Registered | RegistrationStatus.Permanent); // a 1.1 operation
            var registration = await admin.RegistrationsService.GetByIdAsync(id);
            Assert.Equal("Reception", registration.Name);
            // The server reports Active as well as the two flags set.
            Assert.Equal(RegistrationStatus.Registered | RegistrationStatus.Permanent | RegistrationStatus.Active, registration.Status);

            var log = await admin.RegistrationsService.GetLogFileAsync(id, "log_1.log");
            Assert.Equal(("log_1.log", "text"), (log.Name, Encoding.UTF8.GetString(log.Content)));

            var battery = (await admin.RegistrationsService.GetStatisticsSamplesAsync(id, StatisticsSampleType.BatteryLevel)).Single();
            Assert.Equal(0.8m, Convert.ToDecimal(battery.Value.Value));

            var keepOne = new OptionalArguments();
            // MaxToKeep = 1 keeps only the newest sample, so the Network sample replaces the
            // battery one and Single succeeds.
            keepOne.Set(new Statistics.AddSampleOptionalArguments { MaxToKeep = 1 });
            var sample = new Statistics.StatisticsSample { Timestamp = DateTime.UtcNow, Values = new[] { new Statistics.StatisticsSampleValue { SampleType = StatisticsSampleType.Network, Value = TypedValue.ForValue("WiFi") } } };
            await admin.StatisticsService.AddSampleAsync(id, sample, keepOne);
            Assert.Equal(StatisticsSampleType.Network, (await admin.StatisticsService.GetSamplesAsync(id)).Single().Values.Single().SampleType);
        }

        [Theory]
        [InlineData(nameof(RegistrationFilter.DomainId), "a")] // the company's domain holds the team's
        [InlineData(nameof(RegistrationFilter.UserId), "a")]
        [InlineData(nameof(RegistrationFilter.CompanyId), "a")]
        [InlineData(nameof(RegistrationFilter.ApplicationKey), "b")]
        [InlineData(nameof(RegistrationFilter.Version), "a")]
        [InlineData(nameof(RegistrationFilter.DeviceId), "b")]
        [InlineData("", "ab")]
        public void RegistrationFilter_keeps_the_registrations_that_match_each_value_given(string field, string expected)
        {
            // acme is a customer Huid; registration a's domain is made under it and b's directly
            // under Customers, which is why the DomainId row keeps only a.
            var acme = new Huid(Huid.Customers, 8, 7);
            var user = Guid.NewGuid();
            var registrations = new[]
            {
                new Registration { Name = "a", DomainId = new Huid(acme, 8, 1), UserId = user, CompanyId = "acme", ApplicationKey = "Notification.Receiver", Version = "2.4.1", DeviceId = "dev-a" },
                new Registration { Name = "b", DomainId = new Huid(Huid.Customers, 8, 9), UserId = Guid.NewGuid(), CompanyId = "globex", ApplicationKey = "Other", Version = "12.4", DeviceId = "dev-b" },
            };
            var filter = new RegistrationFilter();
            // The empty field matches no case, which leaves the filter empty, and both
            // registrations pass as "ab".
            switch (field)
            {
                case nameof(RegistrationFilter.DomainId): filter.DomainId = (Guid)acme; break;
                case nameof(RegistrationFilter.UserId): filter.UserId = user; break;
                case nameof(RegistrationFilter.CompanyId): filter.CompanyId = "ACME"; break;
                // other keeps Other, so string fields compare without regard to case, as the
                // CompanyId and DeviceId rows show too.
                case nameof(RegistrationFilter.ApplicationKey): filter.ApplicationKey = "other"; break;
                // 2.4 keeps 2.4.1 but not 12.4, so the version match is not a plain substring
                // test.
                case nameof(RegistrationFilter.Version): filter.Version = "2.4"; break;
                case nameof(RegistrationFilter.DeviceId): filter.DeviceId = "DEV-B"; break;
            }

            Assert.Equal(expected, string.Concat(filter.Filter(registrations).Select(r => r.Name)));
        }

        /// <summary>
        /// Builds registration data with DeviceId dev-{cid} and the application key and version
        /// used throughout; the given parameters are passed on as they are.
        /// </summary>
        private static RegistrationData Data(Guid id, string cid, params RegistrationParameter[] parameters) => new RegistrationData
        {
            Id = id, DeviceId = "dev-" + cid, CompanyId = cid, ApplicationKey = "Notification.Receiver", Version = "2.4.1",
            Interval = TimeSpan.FromMinutes(5), DeviceName = "Pixel", Parameters = parameters,
        };
    }
}
