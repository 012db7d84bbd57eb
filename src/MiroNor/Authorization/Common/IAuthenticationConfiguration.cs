namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// Exposes settings uses for Authentication Management
    /// </summary>
    public interface IAuthenticationConfiguration : ITokenLifetimeConfiguration
    {
        /// <summary>
        /// Gets the fully-qualified name of the Authentication Management class to use.
        /// Should be compatible with the <see cref="IAuthenticationManager"/> interface.
        /// </summary>
        string AuthenticationManager { get; }

        /// <summary>
        /// Gets the authorization endpoint where all authentication and authorization requests will be resolved.
        /// <example>
        /// <code>
        /// <![CDATA[
        ///    <oauth>
        ///    <endpoint default="http://localhost:9100/oauth/">
        ///      <services>
        ///        <service id="login" address="login" />
        ///        <service id="signoff" address="signoff" />
        ///      </services>
        ///    </endpoint>
        ///    </oauth>
        /// ]]>
        /// </code>
        /// </example>
        /// </summary>
        string AuthorizationEndpoint { get; }


        /// <summary>
        /// Gets a <see cref="string"/> value of password hash algorithm.
        /// </summary>
        string PasswordHashAlgorithm { get; }
    }
}
