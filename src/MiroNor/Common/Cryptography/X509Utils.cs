using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Cryptography
{
    /// <summary>
    /// Contains methods for handling certificates.
    /// </summary>
    public static class X509Utils
    {
        /// <summary>
        /// Finds a <see cref="X509Certificate2"/> using the config.
        /// </summary>
        /// <param name="config">The config to state the search criteria.</param>
        /// <returns>Returns an instance of <see cref="X509Certificate2"/> matching the search criteria.</returns>
        /// <exception cref="InvalidOperationException">Multiple certificates matched the criteria.</exception>
        [CanBeNull]
        public static X509Certificate2 FindCertificate(CertificateConfig config)
        {
            // A null FindValue throws a NullReferenceException in FindCertificates.
            return FindCertificate(config.FindValue, config.X509FindTypeValue, config.StoreNameValue, config.StoreLocationValue, false);
        }

        /// <summary>
        /// Finds a <see cref="X509Certificate2" /> in a certificate store or file.
        /// </summary>
        /// <param name="findByValue">The search criteria.</param>
        /// <param name="findType">The type of the search criteria.</param>
        /// <param name="storeName">Name of the X509 certificate store to open.</param>
        /// <param name="storeLocation">The location of the X509 certificate store.</param>
        /// <param name="allowMultipleResults">if set to <c>true</c>, this methods allows multiple results.</param>
        /// <returns>Returns an instance of <see cref="X509Certificate2" /> matching the search criteria.</returns>
        /// <exception cref="InvalidOperationException">Multiple certificates matched the criteria.</exception>
        [CanBeNull]
        // ReSharper disable once ParameterHidesMember
        public static X509Certificate2 FindCertificate(string findByValue, X509FindType findType = X509FindType.FindBySubjectDistinguishedName,
            StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.LocalMachine, bool allowMultipleResults = false)
        {
            var results = FindCertificates(findByValue, findType, storeName, storeLocation);
            // With more than one match and multiple results not allowed, this throws. Otherwise
            // the first match is returned.
            if (results.Count > 1 && !allowMultipleResults)
                throw new InvalidOperationException($"Multiple certificates matched criteria '{findByValue}' ({findType}, in store {storeName},{storeLocation}) failed!");
            // Returns null when nothing matched. A file source yields at most one certificate, so
            // it never triggers the multiple-match error.
            return results.Count == 0 ? null : results[0];
        }

        /// <summary>
        /// Finds a <see cref="X509Certificate2Collection" /> using the config.
        /// </summary>
        /// <param name="config">The config to state the search criteria.</param>
        /// <returns>Returns an instance of <see cref="X509Certificate2Collection" /> matching the search criteria.</returns>
        [CanBeNull]
        public static X509Certificate2Collection FindCertificates(CertificateConfig config)
        {
            return FindCertificates(config.FindValue, config.X509FindTypeValue, config.StoreNameValue, config.StoreLocationValue);
        }

        /// <summary>
        /// Finds the <see cref="X509Certificate2" /> instances in a certificate store or file.
        /// </summary>
        /// <param name="findByValue">The search criteria.</param>
        /// <param name="findType">The type of the search criteria.</param>
		/// <param name="storeName">Name of the X509 certificate store to open.</param>
        /// <param name="storeLocation">The location of the X509 certificate store.</param>
        /// <returns>Returns an instance of <see cref="X509Certificate2Collection" /> matching the search criteria.</returns>
        /// <exception cref="SecurityException">The certificate file or the certificate store could not be loaded.</exception>
        [CanBeNull]
        // ReSharper disable once ParameterHidesMember
        public static X509Certificate2Collection FindCertificates(string findByValue, X509FindType findType = X509FindType.FindBySubjectDistinguishedName,
            StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            if (findByValue.StartsWith("file://"))
            {
                findByValue = findByValue.Substring(7);
                if (!Path.IsPathRooted(findByValue))
                {
                    // A relative path is resolved against the directory of the executing assembly,
                    // not the working directory.
                    var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (directory != null)
                        findByValue = Path.Combine(directory, findByValue);
                }
                string password = "";
                // The first '@' splits path from password, so the path cannot contain '@' while
                // the password can. The split happens after rooting, and the password is then
                // removed from the combined string.
                var atIndex = findByValue.IndexOf('@');
                if (atIndex >= 0)
                {
                    password = findByValue.Substring(atIndex + 1);
                    findByValue = findByValue.Substring(0, atIndex);
                }
                // A missing file raises SecurityException rather than an I/O exception, so callers
                // handle one exception type.
                if (!File.Exists(findByValue))
                    throw new SecurityException("Loading certificate file (" + findByValue + ") failed, as the file was non-existing");
                try
                {
                    // A blank or whitespace-only password loads the file without a password.
                    return new X509Certificate2Collection(string.IsNullOrWhiteSpace(password) ? new X509Certificate2(findByValue) : new X509Certificate2(findByValue, password));
                }
                catch (Exception ex)
                {
                    // Any load failure, such as a wrong password or a bad format, is wrapped as
                    // SecurityException.
                    throw new SecurityException("Loading certificate (" + findByValue + ") failed", ex);
                }
            }
            var store = new X509Store(storeName, storeLocation);
            try
            {
                // OpenExistingOnly makes a missing store fail here instead of being created.
                store.Open(OpenFlags.OpenExistingOnly);
            }
            catch (Exception ex)
            {
                throw new SecurityException($"Opening cert store ({storeName},{storeLocation}) failed!", ex);
            }
            // validOnly is true, so certificates that fail chain validation (for example expired
            // or untrusted ones) are excluded and the result may be empty.
            return store.Certificates.Find(findType, findByValue, true);
        }
    }
}
