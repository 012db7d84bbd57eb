/*
 * Reports facts about the Android device: an identifier, the connected network type, a display
 * name and whether the process runs on an emulator. The identifier falls back through several
 * sources depending on the API level, ending with the secure Android ID when nothing else is
 * available. IsEmulator is computed once per process in the static constructor from the build
 * fingerprint.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using System.Globalization;

namespace MiroNor.Common.Droid.Device
{
  public class DeviceManager : IDeviceManager
  {
    #region Fields
    private readonly Context _context;
    #endregion

    #region Properties
    public static bool IsEmulator { get; }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceManager"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    public DeviceManager([NotNull] Context context)
    {
      _context = context;
    }

    static DeviceManager()
    {
      string fingerprint = Build.Fingerprint;
      // True if the fingerprint contains any of the three substrings. A null fingerprint gives
      // false.
      IsEmulator = fingerprint?.Contains("vbox") == true
          || fingerprint?.Contains("generic") == true
          || fingerprint?.Contains("vsemu") == true;
    }
    #endregion

    #region Methods
    public string GetId()
    {
      TelephonyManager telephonyManager = (TelephonyManager) _context.GetSystemService(Context.TelephonyService);

      // As of Android Q Google has removed the ability to access
      // hardware Ids like Imei and Meid
      if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
      {
        return GetId_API_29(telephonyManager);
      }

      // Reached only below API 29. A blank DeviceId moves on to the next source.
      string id = telephonyManager.DeviceId;
      if (!string.IsNullOrWhiteSpace(id)) return id;

      // On API 23 to 28 the chain goes straight from DeviceId to the Android ID.
      if (Build.VERSION.SdkInt < BuildVersionCodes.M) // Earlier than Marshmallow, manual device detection is still possible
      {
        global::Android.Net.Wifi.WifiManager wifiManager = (global::Android.Net.Wifi.WifiManager) _context.GetSystemService(Context.WifiService);
        string macAddress = wifiManager.ConnectionInfo?.MacAddress;
        if (!string.IsNullOrWhiteSpace(macAddress)) return macAddress;
      }
#pragma warning disable 618
      return Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId);
#pragma warning restore 618
    }

    public OperatingSystems Platform => OperatingSystems.Android;

    public NetworkType GetConnectedNetworkType()
    {
      global::Android.Net.ConnectivityManager connManager = (global::Android.Net.ConnectivityManager) _context.GetSystemService(Context.ConnectivityService);
      global::Android.Net.NetworkInfo activeConnection = connManager.ActiveNetworkInfo;

      // A network that exists but is not connected counts as None.
      if (activeConnection == null || !activeConnection.IsConnected)
        return NetworkType.None;

      // Mobile and WiMAX both count as cellular. Types not listed, such as Bluetooth or VPN, give
      // None.
      switch (connManager.ActiveNetworkInfo.Type)
      {
        case global::Android.Net.ConnectivityType.Mobile:
        case global::Android.Net.ConnectivityType.Wimax:
          return NetworkType.Cellular;
        case global::Android.Net.ConnectivityType.Wifi:
          return NetworkType.WiFi;
        case global::Android.Net.ConnectivityType.Ethernet:
          return NetworkType.Ethernet;
        default:
          return NetworkType.None;
      }
    }

    public string Name
    {
      get
      {
        string manufacturer = Build.Manufacturer;
        string model = Build.Model;
        // StartsWith is case-sensitive. With manufacturer "abc", model "abc z10" gives "Abc Z10"
        // and model "Z10" gives "Abc Z10", but model "ABC Z10" gives "Abc ABC Z10".
        if (model.StartsWith(manufacturer))
        {
          return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(model);
        }
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(manufacturer) + " " + model;
      }
    }

    /// <summary>
    /// Any exception from reading IMEI or MEID is swallowed, and blank values fall through as well,
    /// so in both cases the result is the Android ID.
    /// </summary>
    private string GetId_API_29(TelephonyManager telephonyManager)
    {
      try
      {
        string id = telephonyManager.Imei;
        if (!string.IsNullOrWhiteSpace(id)) return id;
        id = telephonyManager.Meid;
        if (!string.IsNullOrWhiteSpace(id)) return id;
      }
      catch { /* NOOP - we will fall back on the AndroidId below */ }
      return Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId);
    }
    #endregion
  }
}
