using System;
using System.Collections.Generic;
using System.Linq;
using MiroNor.Common.Annotations;
using MiroNor.Common.Configuration.Resources;
using MiroNor.Common.Net.Utility;

namespace MiroNor.Common.Configuration {
  /// <summary>
  /// SettingsUriResolver returns (possible) URI's for downloading settings.
  /// </summary>
  public sealed class SettingsUriResolver : ISettingsUriResolver {
    public const string DiscoverService = "nbdiscover";
    private const string DefaultDomain = "mironor.nl";

    private const string VuiDiscoverSettingsRelativeUri =
      "configuration/api";

    private const string ServiceHostDiscoverSettingsRelativeUri =
      "miroNor/configuration/api";

    public SettingsUriResolver([NotNull] string logonDomain, [CanBeNull] string fixedServer = null) {
      LogonDomain = logonDomain;
      Server = fixedServer;
    }

    [NotNull] public string LogonDomain { get; set; }
    [CanBeNull] public string Server { get; set; }

    /// <summary>
    /// Enumerated in list order, so HTTPS on 443 is tried before the plain HTTP ports.
    /// </summary>
    private readonly IEnumerable<Tuple<string, int, string>> _endpoints =
      new List<Tuple<string, int, string>> {
        Tuple.Create(Uri.UriSchemeHttps, 443, VuiDiscoverSettingsRelativeUri),
        Tuple.Create(Uri.UriSchemeHttps, 443, ServiceHostDiscoverSettingsRelativeUri),
        Tuple.Create(Uri.UriSchemeHttp, 8731, ServiceHostDiscoverSettingsRelativeUri),
        Tuple.Create(Uri.UriSchemeHttp, 80, VuiDiscoverSettingsRelativeUri)
      };

    /// <summary>
    /// GetUris returns all possible URIs which can be used for settings discovery.
    /// </summary>
    /// <returns>Possible URI locations for settings.</returns>
    public IEnumerable<Uri> GetUris() {
      // A fixed server replaces DNS and fallback discovery entirely.
      if (!string.IsNullOrWhiteSpace(Server)) {
        foreach (var uri in GetVariants(Server)) {
          yield return uri;
        }
      }
      else {
        foreach (var uri in GetVariantsForDnsName(LogonDomain)) {
          yield return uri;
        }

        foreach (var uri in GetVariantsForFallback()) {
          yield return uri;
        }
      }
    }

    /// <summary>
    /// GetVariantsForDnsName returns all uri's which can be used for discovery
    /// found in DNS.
    /// </summary>
    public IEnumerable<Uri> GetVariantsForDnsName([NotNull] string dnsName) {
      // Example: "a.b.example.com" yields variants for nbdiscover.a.b.example.com,
      // nbdiscover.b.example.com and nbdiscover.example.com, then stops before a single label. A
      // name without a dot yields nothing.
      var domainPart = dnsName;

      while (domainPart.IndexOf('.') != -1) {
        foreach (var uri in GetVariants(DiscoverService + @"." + domainPart)) {
          yield return uri;
        }

        if (domainPart.IndexOf('.') == domainPart.LastIndexOf('.')) {
          break;
        }

        domainPart = domainPart.Substring(domainPart.IndexOf('.') + 1);
      }
    }

    /// <summary>
    /// GetVariantsForFallback returns the fallback variants for discovery
    /// (based on the default domain).
    /// </summary>
    public IEnumerable<Uri> GetVariantsForFallback() {
      // The same as DiscoverService + "." + DefaultDomain.
      foreach (var uri in GetVariants("nbdiscover.mironor.nl")) {
        yield return uri;
      }
    }

    /// <summary>
    /// GetVariants returns uri variants for an absolute uri.
    ///
    /// Keeping scheme, host and port of uri, it enumerates:
    /// 1: the path of uri itself
    /// 2: the path of uri followed by configuration/api
    /// 3: the path of uri followed by miroNor/configuration/api
    /// </summary>
    private IEnumerable<Uri> GetVariants(Uri uri) {
      // Trailing slashes are removed so all three variants share one base path.
      var path = uri.GetPath().TrimEnd('/');

      Uri BuildUri(string suffix) =>
        new UriBuilder(uri.Scheme, uri.Host, uri.Port, path.PathSafeAppend(suffix)).Uri;

      // The given path as is, before the two suffixed variants.
      yield return BuildUri(string.Empty);

      //enumerate variant
      yield return BuildUri(VuiDiscoverSettingsRelativeUri);

      yield return BuildUri(ServiceHostDiscoverSettingsRelativeUri);
    }

    /// <summary>
    /// GetVariants returns possible url variants for discovery.
    ///
    /// If no scheme (for example host/path) is present build all possible variants.
    /// </summary>
    public IEnumerable<Uri> GetVariants(string server) {
      // Whitespace is not rejected here; GetUris filters it before calling.
      if (string.IsNullOrEmpty(server)) {
        return Enumerable.Empty<Uri>();
      }

      // A string with a scheme keeps its scheme, host and port and gives three variants; anything
      // else goes through the four fixed endpoints.
      if (Uri.TryCreate(server, UriKind.Absolute, out var parsedUri)) {
        return GetVariants(parsedUri);
      }

      // Splits on the first slash only: "srv/app/x" gives host "srv" and path "app/x"; "srv" gives
      // an empty path.
      var debug = server.Split(new[] {'/'}, 2);
      return GetVariants(
        debug[0],
        debug.Length == 2 ? debug[1] : string.Empty);
    }

    /// <summary>
    /// GetVariants returns all potential variations of a uri if no scheme is used.
    /// It will enumerate, with path prepended to the relative part:
    /// 1.     https://hostname:443/configuration/api
    /// 2.     https://hostname:443/miroNor/configuration/api
    /// 3.     http://hostname:8731/miroNor/configuration/api
    /// 4.     http://hostname:80/configuration/api
    /// </summary>
    private IEnumerable<Uri> GetVariants(string hostname, string path) {
      foreach (var debug in _endpoints) {
        yield return new UriBuilder(
          debug.Item1,
          hostname,
          debug.Item2,
          path.PathSafeAppend(debug.Item3)).Uri;
      }
    }
  }
}
