/*
 * Describes a company as a data contract: a Guid domain, a Cid, a name and a FromVersion to
 * UntilVersion range. As in ApplicationContract, the version bounds are serialized as private
 * strings and surfaced as System.Version through properties that parse on first read and then
 * cache. New maps any ICompanyInfo onto the contract.
 */
using System;
using System.Runtime.Serialization;
using MiroNor.Configuration.Common.Model;

namespace MiroNor.Configuration.API.Common.Company
{
    [DataContract(Namespace = "")]
    public class CompanyInfoContract : ICompanyInfo
    {
        private Version _fromVersion;
        private Version _untilVersion;


        /// <summary>
        /// Serialized under the public name FromVersion, so the wire holds text such as "3.0"
        /// rather than a Version object.
        /// </summary>
        [DataMember(Name = "FromVersion")]
        private string FromVersionAsString { get; set; }

        [DataMember(Name = "UntilVersion")]
        private string UntilVersionAsString { get; set; }


        [DataMember]
        public Guid Domain { get; set; }

        [DataMember]
        public string Cid { get; set; }

        [DataMember]
        public string Name { get; set; }

        public Version FromVersion
        {
            get
            {
                // Blank or missing text leaves the result null and is checked again on each read;
                // a parsed value is cached and returned without parsing again.
                if (_fromVersion == null && !string.IsNullOrWhiteSpace(FromVersionAsString))
                {
                    _fromVersion = Version.Parse(FromVersionAsString);
                }

                return _fromVersion;
            }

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


        public static CompanyInfoContract New(ICompanyInfo companyInfo)
        {
            // A null source yields null instead of throwing, so callers mapping optional company
            // data just get null back.
            if (companyInfo == null)
            {
                return null;
            }

            return new CompanyInfoContract
            {
                Cid = companyInfo.Cid,
                Domain = companyInfo.Domain,
                Name = companyInfo.Name,
                FromVersion = companyInfo.FromVersion,
                UntilVersion = companyInfo.UntilVersion
            };
        }
    }
}
