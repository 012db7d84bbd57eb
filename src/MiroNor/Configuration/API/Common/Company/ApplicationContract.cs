/*
 * Describes one application as a data contract: key, name, type, a FromVersion to UntilVersion
 * range, platforms, dependency strings and a released flag. The version bounds are serialized as
 * strings through private members and exposed as System.Version through properties that parse
 * lazily. New copies any IApplication into a contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiroNor.Common.Device;
using MiroNor.Configuration.Common.Model;

namespace MiroNor.Configuration.API.Common.Company
{
    [DataContract(Namespace = "")]
    public class ApplicationContract : IApplication
    {
        private Version _fromVersion;
        private Version _untilVersion;


        /// <summary>
        /// Private but still serialized under the name FromVersion, so the version travels as text
        /// such as "1.2.3".
        /// </summary>
        [DataMember(Name = "FromVersion")]
        private string FromVersionAsString { get; set; }

        [DataMember(Name = "UntilVersion")]
        private string UntilVersionAsString { get; set; }


        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ApplicationType Type { get; set; }

        public Version FromVersion
        {
            get
            {
                // Parses once, on the first read of a non-blank string, and caches the result;
                // blank text reads as null, and malformed text makes Version.Parse throw.
                if (_fromVersion == null && !string.IsNullOrWhiteSpace(FromVersionAsString))
                {
                    _fromVersion = Version.Parse(FromVersionAsString);
                }

                return _fromVersion;
            }

            // Keeps the cache and the string in step: new Version(2, 5) stores "2.5", and null
            // clears both.
            set
            {
                _fromVersion = value;
                FromVersionAsString = value?.ToString();
            }
        }

        public Version UntilVersion
        {
            get
            {
                if (_untilVersion == null && !string.IsNullOrWhiteSpace(UntilVersionAsString))
                {
                    _untilVersion = Version.Parse(UntilVersionAsString);
                }

                return _untilVersion;
            }

            set
            {
                _untilVersion = value;
                UntilVersionAsString = value?.ToString();
            }
        }

        [DataMember]
        public IEnumerable<OperatingSystems> Platforms { get; set; } = Enumerable.Empty<OperatingSystems>();

        [DataMember]
        public IEnumerable<string> Dependencies { get; set; } = Enumerable.Empty<string>();

        [DataMember]
        public bool Released { get; set; }


        /// <summary>
        /// The argument is not null-checked, so null throws; the versions go through the setters,
        /// which fill in their strings too.
        /// </summary>
        public static ApplicationContract New(IApplication application)
        {
            return new ApplicationContract
            {
                Key = application.Key,
                Name = application.Name,
                Type = application.Type,
                FromVersion = application.FromVersion,
                UntilVersion = application.UntilVersion,
                Platforms = application.Platforms,
                Dependencies = application.Dependencies,
                Released = application.Released
            };
        }
    }
}
