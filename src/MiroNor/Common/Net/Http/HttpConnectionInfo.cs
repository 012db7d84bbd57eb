/*
 * Stores the client and server endpoints of one HTTP connection, plus "original" endpoints for
 * when a proxy sits in between. Each original value falls back to the matching direct one until it
 * is set.
 */
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Net.Http
{
    public sealed class HttpConnectionInfo : IHttpConnectionInfo
    {
        public string ClientAddress  { get; set; }
        public int    ClientPort     { get; set; }

        public string ServerAddress { get; set; }
        public int    ServerPort    { get; set; }

        public string OriginalClientAddress
        {
            get => _originalClientAddress ?? ClientAddress;
            set => _originalClientAddress  = value;
        }
        public int OriginalClientPort
        {
            get => _originalClientPort ?? ClientPort;
            set => _originalClientPort = value;
        }

        public string OriginalServerAddress
        {
            get => _originalServerAddress ?? ServerAddress;
            set => _originalServerAddress  = value;
        }
        public int OriginalServerPort
        { 
            get => _originalServerPort ?? ServerPort;
            set => _originalServerPort = value;
        }
        

        /// <summary>
        /// A null backing field means "not set", and the Original* getter then reads the direct
        /// property live, so later changes to ClientAddress and the others still show through.
        /// Setting an address to null restores the fallback. A port, once set, cannot be cleared,
        /// because its setter takes a plain int.
        /// </summary>
        private string _originalClientAddress;
        private int?   _originalClientPort;

        private string _originalServerAddress;
        private int?   _originalServerPort;
    }
}
