// Part of the stand-in for the product's servers (not in the repository): the configuration server's data, read from
// the settings.json it ships and kept in memory. Served by SettingsService and CompanyService (the 013 contracts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiroNor.Common.Device;
using MiroNor.Configuration.API.Common.Company;
using MiroNor.Configuration.API.Common.Settings;
using MiroNor.Configuration.Common;
using Newtonsoft.Json.Linq;

namespace MiroNor.Servers.Configuration
{
    /// <summary>
    /// Companies, applications and settings sections of the configuration server. Settings for a company's application
    /// are the "base" section, the application's section and those of its dependencies; requests without an
    /// Authorization header get only the sections listed under "unauthenticated". "{server}" (the address the request
    /// came to, e.g. http://localhost:8731) and "{cid}" in values are replaced when served.
    /// </summary>
    public sealed class ConfigurationServer
    {
        /// <summary>Where SettingsUriResolver finds the server on a named host (http://host:8731/miroNor/configuration/api).</summary>
        public const string DefaultPath = "miroNor/configuration/api";

        private readonly object _lock = new object();
        private readonly JObject _data;

        public ConfigurationServer(JObject data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public static string DefaultSettingsFile => Path.Combine(AppContext.BaseDirectory, "Configuration", "settings.json");

        /// <summary>Serves the settings and companies of <paramref name="settingsFile" /> under <paramref name="path" /> (1.0/settings, 1.1/companies).</summary>
        public static ConfigurationServer AddTo(ServerHost host, string settingsFile = null, string path = DefaultPath)
        {
            var server = new ConfigurationServer(JObject.Parse(File.ReadAllText(settingsFile ?? DefaultSettingsFile)));
            host.AddService(path + "/1.0/settings", typeof(ISettingsServiceContract), new SettingsService(server));
            host.AddService(path + "/1.1/companies", typeof(ICompanyServiceContract), new CompanyService(server));
            return server;
        }

        /// <summary>Changes a value of a settings section for every company (the served hash changes with it).</summary>
        public void Set(string section, string key, object value)
        {
            lock (_lock)
            {
                var settings = (JObject)(_data["settings"] ??= new JObject());
                var values = (JObject)(settings[section] ??= new JObject());
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
        }

        public SettingsData GetSettings(string cidOrAlias, string appKey, string version, OperatingSystems platform, bool authenticated, string server, out string hash)
        {
            lock (_lock)
            {
                var company = FindCompany(cidOrAlias);
                if (!company.Applications.Contains(appKey, StringComparer.OrdinalIgnoreCase))
                    throw new KeyNotFoundException($"The company '{company.Cid}' has no application '{appKey}'.");
                var application = FindApplication(appKey, version, platform);

                var open = _data["unauthenticated"]?.Values<string>().ToList() ?? new List<string>();
                var settings = new Dictionary<string, IDictionary<string, object>>();
                foreach (var section in new[] { "base" }.Concat(SectionsOf(application, new HashSet<string>(StringComparer.OrdinalIgnoreCase))))
                {
                    if (!authenticated && !open.Contains(section, StringComparer.OrdinalIgnoreCase) || !(_data["settings"]?[section] is JObject defaults))
                        continue;
                    var values = (JObject)defaults.DeepClone();
                    if (_data["companySettings"]?[company.Cid]?[section] is JObject own)
                        values.Merge(own);
                    var resolved = JObject.Parse(values.ToString().Replace("{server}", server.TrimEnd('/')).Replace("{cid}", company.Cid));
                    settings[section] = resolved.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
                }

                hash = SettingsHelpers.GetSettingsHash(settings);
                return new SettingsData(settings);
            }
        }

        public IEnumerable<CompanyInfoDetailsContract> GetCompanies()
        {
            lock (_lock)
                return Companies().ToList();
        }

        public CompanyInfoDetailsContract GetCompany(string cidOrAlias)
        {
            lock (_lock)
                return FindCompany(cidOrAlias);
        }

        public CompanyApplicationContract GetCompanyApplication(string cidOrAlias, string appKey, string version)
        {
            lock (_lock)
            {
                var company = FindCompany(cidOrAlias);
                if (!company.Applications.Contains(appKey, StringComparer.OrdinalIgnoreCase))
                    throw new KeyNotFoundException($"The company '{company.Cid}' has no application '{appKey}'.");
                return new CompanyApplicationContract
                {
                    Company = CompanyInfoContract.New(company),
                    Application = FindApplication(appKey, version, OperatingSystems.Any)
                };
            }
        }

        private IEnumerable<CompanyInfoDetailsContract> Companies()
            => _data["companies"]?.ToObject<List<CompanyInfoDetailsContract>>() ?? new List<CompanyInfoDetailsContract>();

        private CompanyInfoDetailsContract FindCompany(string cidOrAlias)
        {
            var cid = _data["aliases"]?[cidOrAlias ?? ""]?.Value<string>() ?? cidOrAlias;
            return Companies().FirstOrDefault(c => string.Equals(c.Cid, cid, StringComparison.OrdinalIgnoreCase))
                   ?? throw new KeyNotFoundException($"There is no company '{cidOrAlias}'.");
        }

        /// <summary>The application, if it runs at <paramref name="version" /> on <paramref name="platform" /> (Any: on any).</summary>
        private ApplicationContract FindApplication(string appKey, string version, OperatingSystems platform)
        {
            var application = (_data["applications"]?.ToObject<List<ApplicationContract>>() ?? new List<ApplicationContract>())
                .FirstOrDefault(a => string.Equals(a.Key, appKey, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException($"There is no application '{appKey}'.");

            var runs = platform == OperatingSystems.Any || application.Platforms.Contains(platform) || application.Platforms.Contains(OperatingSystems.Any);
            if (Version.TryParse(version, out var v))
                runs &= (application.FromVersion == null || application.FromVersion <= v) && (application.UntilVersion == null || v < application.UntilVersion);
            return runs ? application : throw new KeyNotFoundException($"The application '{appKey}' has no version {version} for {platform}.");
        }

        /// <summary>The application's key and (once each) those of its dependencies ("key version" entries).</summary>
        private IEnumerable<string> SectionsOf(ApplicationContract application, ISet<string> seen)
        {
            if (!seen.Add(application.Key))
                yield break;
            yield return application.Key;
            foreach (var key in application.Dependencies.Select(d => d.Split(' ')[0]))
                foreach (var section in SectionsOf(FindApplication(key, null, OperatingSystems.Any), seen))
                    yield return section;
        }
    }
}
