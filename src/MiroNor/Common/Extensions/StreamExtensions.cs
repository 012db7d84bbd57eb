/*
 * Helpers that read whole streams into byte arrays, turn a string into a readable stream, wrap a
 * stream without nesting wrappers, and buffer non-seekable streams into memory. GetBytes and
 * GetBytesAsync use the same logic and differ only in making synchronous or asynchronous reads.
 * AsSeekable and AsSeekableAsync are paired the same way.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] GetBytes(this Stream stream)
        {
            if (stream is MemoryStream ms)
            {
                try
                {
                    // When the buffer is exactly full, GetBuffer returns the stream's own array
                    // without copying, so later writes to the stream show through it. The whole
                    // content is returned regardless of Position.
                    return ms.Capacity == ms.Length ? ms.GetBuffer() : ms.ToArray();
                }
                catch (UnauthorizedAccessException) 
                {
                    // GetBuffer throws this when the MemoryStream was built over an array that is
                    // not publicly visible, so a copy is made instead.
                    return ms.ToArray();
                }
            }

            // Reading starts at the current position and needs a stream that reports Length. For
            // Length 10 where reads yield 6 bytes and then 0, the array is cut down to 6.
            var length = stream.Length;
            var bytes = new byte[length];
            var total = 0;
            int read;
            while (total < length && (read = stream.Read(bytes, total, (int) length - total)) > 0)
                total += read;
            if (total < length)
                Array.Resize(ref bytes, total);
            return bytes;
        }

        public static async Task<byte[]> GetBytesAsync(this Stream stream)
        {
            if (stream is MemoryStream ms)
            {
                try
                {
                    return ms.Capacity == ms.Length ? ms.GetBuffer() : ms.ToArray();
                }
                catch (UnauthorizedAccessException) 
                {
                    return ms.ToArray();
                }
            }

            var length = stream.Length;
            var res = new byte[length];
            var total = 0;
            int read;
            while (total < length && (read = await stream.ReadAsync(res, total, (int) length - total)) > 0)
                total += read;
            if (total < length)
                Array.Resize(ref res, total);
            return res;
        }

        public static Stream AsStream(this string s)
        {
            var stream = new MemoryStream();
            // The writer encodes as UTF-8 without a byte order mark and is left undisposed so the
            // stream stays open. Position is reset so readers start at the first byte.
            var wr = new StreamWriter(stream);
            wr.Write(s);
            wr.Flush();
            stream.Position = 0;
            return stream;
        }

        public static Stream? DontDispose(this Stream? source)
        {
            if (source == null)
                return null;
            // Streams that are already wrapped are returned as they are, so wrappers never nest.
            if (source is DontDisposeStream ds)
                return ds;
            return new DontDisposeStream(source);
        }

        public static Task CopyToAsync(this Stream source, Stream destination, CancellationToken cancellationToken = default(CancellationToken))
        {
            // 81920 bytes is the framework's default copy buffer size, which stays below the large
            // object heap threshold.
            return source.CopyToAsync(destination, 81920, cancellationToken);
        }
        
        private static Stream AsSeekable(this Stream request)
        {
            if (request.CanSeek)
                return request;

            // A non-seekable source is copied from its current position into memory and rewound,
            // so callers can seek and read it again.
            var ms = new MemoryStream();
            request.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }

        private static async Task<Stream> AsSeekableAsync(this Stream request, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (request.CanSeek)
                return request;
            
            // This is the same buffering as AsSeekable, with the copy honouring cancellationToken.
            var ms = new MemoryStream();
            await request.CopyToAsync(ms, cancellationToken);
            ms.Position = 0;
            return ms;
        }
        
    }
}
