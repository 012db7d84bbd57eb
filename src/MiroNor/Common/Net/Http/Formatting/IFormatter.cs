/*
 * Serializes an object to a stream and reads a stream back into a requested target type.
 */
namespace MiroNor.Common.Net.Http.Formatting
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public interface IFormatter
    {
        Task<Stream> SerializeAsync(object data);

        Task<object> DeserializeAsync(Stream data, Type targetType);
    }
}
