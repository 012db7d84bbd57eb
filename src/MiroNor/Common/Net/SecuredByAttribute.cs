using System;

namespace MiroNor.Common.Net
{
    /// <summary>
    /// Marks how callers of an exported service or operation are authenticated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method, Inherited = false)]
    public sealed class SecuredByAttribute : ApiMetadataAttribute
    {
        /// <summary>
        /// The ways of authentication.
        /// </summary>
        public enum Types
        {
            /// <summary>The service's default way.</summary>
            Default,

            /// <summary>An API key.</summary>
            ApiKey,

            /// <summary>A bearer (access) token.</summary>
            Bearer
        }

        /// <summary>
        /// New instance secured the default way.
        /// </summary>
        public SecuredByAttribute()
            : this(Types.Default)
        {
        }

        /// <summary>
        /// New instance secured the given way.
        /// </summary>
        public SecuredByAttribute(Types type)
        {
            // The value is kept as given, Default included; what Default means is left to the code
            // that reads the attribute. Inherited is false, so derived services and overrides must
            // declare their own.
            Type = type;
        }

        /// <summary>
        /// The way of authentication.
        /// </summary>
        public Types Type { get; }
    }
}
