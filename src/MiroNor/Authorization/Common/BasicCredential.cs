namespace MiroNor.Authorization.Common
{
    /// <summary>
    /// Basic user authentication credential.
    /// </summary>
    public sealed class BasicCredential
    {
        /// <summary>
        /// The user's login username.
        /// </summary>
        /// Can't make this a 'NotNull' without a custom deserializer, we'd
        /// also need protection against merged values from multiple property
        /// sources, i.e. null coming from one property source, and overriden
        /// by an empty value from another.
        public string Username { get; set; }

        /// <summary>
        /// The user's login password.
        /// </summary>
        public string Password { get; set; }
    }
}
