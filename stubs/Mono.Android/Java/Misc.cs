// Stand-in for java.net and java.io types (Mono.Android): Internet addresses over .NET's IPAddress, File with its
// absolute path, the descriptor of an opened asset, and the exception an asset that is missing raises.
using System.Net;

namespace Java.Net
{
    /// <summary>An Internet address.</summary>
    public abstract class InetAddress : Java.Lang.Object
    {
        protected InetAddress(IPAddress address) => Address = address;

        internal IPAddress Address { get; }

        public string HostAddress => Address.ToString();

        public static InetAddress GetByAddress(byte[] addr) => addr.Length == 4
            ? new Inet4Address(new IPAddress(addr))
            : new Inet6Address(new IPAddress(addr));

        public override string ToString() => "/" + HostAddress;
    }

    public sealed class Inet4Address : InetAddress
    {
        internal Inet4Address(IPAddress address) : base(address) { }
    }

    public sealed class Inet6Address : InetAddress
    {
        internal Inet6Address(IPAddress address) : base(address) { }
    }
}

namespace Java.IO
{
    /// <summary>A path in the file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }

    /// <summary>An open file, as returned inside an asset file descriptor.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) => Path = path;

        internal string Path { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
