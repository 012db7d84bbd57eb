using System.Security.Cryptography.X509Certificates;

namespace MiroNor.Common.Cryptography
{
    /// <summary>
    /// Represents a configuration of a certificate.
    /// </summary>
    public sealed class CertificateConfig
    {
        /// <summary>
        /// Contains the value which is used as criteria for finding the certificate.
        /// </summary>
        /// <remarks>
        /// By prefixing it with <em>file://</em>, the certificate is loaded from a file.<br />
        /// Appending <em>@password</em> after the file name allows to specify a password.
        /// </remarks>
        public string FindValue { get; set; }

        /// <summary>
        /// Gets or sets the location of the X509 certificate store.
        /// </summary>
        /// <value>Can be <see cref="StoreLocation.LocalMachine" />, the local computer,
        /// or <see cref="StoreLocation.CurrentUser" />, the current user.</value>
        public Maybe<StoreLocation> StoreLocation { get; set; }

        /// <summary>
        /// Gets or sets the name of the X509 certificate store to open.
        /// </summary>
        public Maybe<StoreName> StoreName { get; set; }

        /// <summary>
        /// Gets or sets the search type, such as find by issuer, name, or thumbprint.
        /// </summary>
        public Maybe<X509FindType> X509FindType { get; set; }

        /// <summary>
        /// Falls back to LocalMachine when unset, which matches the parameter default of
        /// X509Utils.FindCertificate, so a config and a direct call behave alike.
        /// </summary>
        internal StoreLocation StoreLocationValue => StoreLocation.OrElse(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);

        /// <summary>
        /// Falls back to the personal store (My), matching the parameter default used by X509Utils.
        /// </summary>
        internal StoreName StoreNameValue => StoreName.OrElse(System.Security.Cryptography.X509Certificates.StoreName.My);

        /// <summary>
        /// Falls back to a search by subject distinguished name, matching the parameter default
        /// used by X509Utils.
        /// </summary>
        internal X509FindType X509FindTypeValue => X509FindType.OrElse(System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName);

        /// <summary>
        /// Creates a new instance of the <see cref="CertificateConfig" /> class.
        /// </summary>
        public CertificateConfig()
        {
        }
    }
}
