/*
 * Resolves a name through DNS and returns the entry's host name, or null when resolution throws.
 */
using MiroNor.Common.Device;
using System.Net;

namespace MiroNor.Common.Droid.Device
{
  public class DnsDiscovery : IDnsDiscovery
  {
    public string GetHostName(string name)
    {
      try
      {
        IPHostEntry hostEntry = Dns.GetHostEntry(name);
        return hostEntry?.HostName;
      }
      catch
      {
        return null;
      }
    }
  }
}
