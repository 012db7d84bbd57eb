/*
 * Log file bytes paired with a name, in the form GetLogFileAsync returns them to clients.
 */
namespace MiroNor.DeviceRegistration.API.Common.Registrations
{
    public class BinaryFile
    {
        public BinaryFile(byte[] content, string fileName)
        {
            Content = content;
            Name = fileName;
        }

        public byte[] Content { get; }
        public string Name { get; }
    }
}
