/*
 * Lists the kinds of statistic a sample value can report; the numbering starts at 1, so a default
 * zero value matches no named kind.
 */
namespace MiroNor.DeviceRegistration.Common.Model
{
    public enum StatisticsSampleType
    {
        RegistrationStatus = 0x01,
        ApplicationVersion = 0x02,
        OperatingSystemVersion = 0x03,
        Language = 0x04,
        Location = 0x05,
        BatteryLevel = 0x06,
        ChargerStatus = 0x07,
        Network = 0x08,
        SettingsHash = 0x09
    }
}
